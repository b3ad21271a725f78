// The start: the engine's part for the start scene. It points the stand-in's paths at a folder, lets the host map
// send the game's platform address to the server stand-in, makes the start scene's objects, then runs frames until
// the loading asks for the next scene (or the app is asked to quit, e.g. from a maintenance popup), printing the log.
//   dotnet host/bin/Debug/net10.0/Host.dll [device folder] [--server http://127.0.0.1:PORT]
// The device folder (PlayerPrefs, cached files) defaults to a new one: a first launch.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const string PlatformHost = "platform.example";

    public static int Main(string[] args)
    {
        string root = Path.Combine(Path.GetTempPath(), "selrolor-run-" + Guid.NewGuid().ToString("N"));
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--server" && i + 1 < args.Length)
            {
                StubsNet.HostMap.Set(PlatformHost, args[++i]);
            }
            else
            {
                root = args[i];
            }
        }

        Engine.SetRoot(root);
        string next = Run();

        if (next != null)
        {
            Console.WriteLine("Start scene done: the next scene asked for is " + next);
            return 0;
        }
        Console.WriteLine(Application.QuitRequested ? "Start scene done: the app asked to quit" : "Start scene did not end");
        return Application.QuitRequested ? 0 : 1;
    }

    // Makes the start scene and runs frames until another scene is asked for; a restart of the loading
    // (StartScene asked for again) makes the start scene anew, as Unity would load it again.
    public static string Run(int restarts = 3)
    {
        for (int load = 0; load <= restarts; load++)
        {
            SceneManager.LoadedScenes.Clear();
            StartScene.Create();

            // 20 minutes of game time at 30 frames a second
            Engine.RunUntil(() => SceneManager.LoadedScenes.Count > 0 || Application.QuitRequested, 36000);

            if (Application.QuitRequested || SceneManager.LoadedScenes.Count == 0)
            {
                return null;
            }
            if (SceneManager.LoadedScenes[0] != "StartScene")
            {
                return SceneManager.LoadedScenes[0];
            }
            Console.WriteLine("StartScene asked for again: the start scene is loaded anew");
            Engine.Frame(); // the asked-for load runs first: it ends the old start scene's objects, as Unity's would
        }
        return null;
    }
}
