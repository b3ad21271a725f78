/*
 * Unity component whose Awake sets the static Registry's platform URL, application ID, HTTP
 * handler factories, JSON serializer, logger, and polling and retry timing, then calls Configure
 * with a game ID and cache path. Afterwards it keeps its GameObject alive across scene changes.
 */
using Selrolor.Belvinia.Logging;
using Selrolor.Belvinia.Protocol;
using Selrolor.Belvinia.Request;
using Selrolor.Belvinia.Services;
using System;
using System.IO;
using UnityEngine;

public class BelviniaSDK : MonoBehaviour
{
    #region Public methods

    public void Awake()
    {
        Debug.Log("ServerUrl: https://platform.example");
        Registry.PlatformURL = new Uri("https://platform.example");
        Registry.ApplicationId = "YOUR_APPLICATION_ID";
        Registry.BelviniaRequestHandlerFactory = new BestHttpRequestHandlerFactory();
        Registry.ExternalRequestHandlerFactory = new UnityWebRequestHandlerFactory();
        Registry.ProtocolSerializer = new JSONProtocolSerializer();
        Registry.Log = new MultiChannelLogger(Debug.logger);
        Registry.MinTimeSecondsBetweenAsyncPools = 0.3f;
        Registry.MaxTimeSecondsBetweenAsyncPools = 0.5f;
        Registry.MinTimeSecondsBetweenRetries = 4;
        Registry.MaxTimeSecondsBetweenRetries = 5;
        Registry.MaxAsyncPoolRequests = 2000;
        // The cache path is passed with a trailing directory separator.
        Registry.Configure("YOUR_GAME_ID", Application.temporaryCachePath + Path.DirectorySeparatorChar, null, false);
        Debug.Log("API Version of SDK: " + Registry.VersionAPI);
        // DontDestroyOnLoad keeps this component's GameObject when a new scene loads.
        DontDestroyOnLoad(transform.gameObject);
        // Muting happens after Configure, so "session" and "http" messages logged during setup are
        // not muted.
        Registry.Log.MuteChannel("session");
        Registry.Log.MuteChannel("http");
    }

    #endregion // Public methods
}
