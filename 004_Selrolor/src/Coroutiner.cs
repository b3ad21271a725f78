using System;
using System.Collections;
using UnityEngine;

// Runs coroutines and delayed calls for code that is no MonoBehaviour, or whose object may go away meanwhile,
// on one object kept across scene loads.
public static class Coroutiner
{
    private static CoroutinerInstance _runner;

    private static CoroutinerInstance Runner
    {
        get
        {
            if (_runner == null)
            {
                GameObject runnerObject = new GameObject("Coroutiner");
                UnityEngine.Object.DontDestroyOnLoad(runnerObject);
                _runner = runnerObject.AddComponent<CoroutinerInstance>();
            }
            return _runner;
        }
    }

    public static Coroutine StartCoroutine(IEnumerator routine)
    {
        return Runner.StartCoroutine(routine);
    }

    // Calls method after delay seconds of game time (Time.timeScale applies)
    public static Coroutine CallMethodWithDelay(Action method, float delay)
    {
        return Runner.StartCoroutine(CallAfter(new WaitForSeconds(delay), method));
    }

    // Calls method after delay seconds of real time, also while the game is paused or fast-forwarded
    public static Coroutine CallMethodWithDelayUnscaled(Action method, float delay)
    {
        return Runner.StartCoroutine(CallAfter(new WaitForSecondsRealtime(delay), method));
    }

    private static IEnumerator CallAfter(object wait, Action method)
    {
        yield return wait;
        method();
    }

    private class CoroutinerInstance : MonoBehaviour
    {
    }
}
