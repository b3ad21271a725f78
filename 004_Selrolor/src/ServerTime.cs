using System;
using System.Collections;
using Selrolor.Belvinia.Services;
using UnityEngine;

// The server's clock: the offset between the server's time (GET /utils/time) and this device's clock,
// taken once and kept until invalidated (the game invalidates it when it goes to the background).
public static class ServerTime
{
    private const float RETRY_DELAY_SECONDS = 5f;

    private static TimeSpan offset = TimeSpan.Zero;
    private static bool isSynchronizing;

    public static bool IsUpdated { get; private set; }

    public static DateTime UtcNow
    {
        get { return DateTime.UtcNow + offset; }
    }

    public static DateTime Now
    {
        get { return DateTime.Now + offset; }
    }

    // Called every frame: asks the server for its time unless it is known or being asked for
    public static void Update()
    {
        if (IsUpdated || isSynchronizing)
        {
            return;
        }

        isSynchronizing = true;
        Coroutiner.StartCoroutine(Synchronize());
    }

    public static void InvalidateServerTime()
    {
        IsUpdated = false;
    }

    private static IEnumerator Synchronize()
    {
        var request = Registry.UtilsRequestFactory.PrepareGetServerTimeRequest();
        yield return request.Send();

        if (request.IsSuccessful)
        {
            DateTime serverTime = request.Result;
            if (serverTime.Kind == DateTimeKind.Local)
            {
                serverTime = serverTime.ToUniversalTime();
            }

            offset = serverTime - DateTime.UtcNow;
            IsUpdated = true;
        }
        else
        {
            Debug.LogWarning("[ServerTime] Can't get the server time: " + request.Error);
            yield return new WaitForSecondsRealtime(RETRY_DELAY_SECONDS);
        }

        isSynchronizing = false;
    }
}
