// The start: the engine's part for the start scene. It points the stand-in's paths at a folder, lets the host map
// send the game's platform address to the server stand-in, makes the start scene's objects, then runs frames until
// the loading asks for the next scene (or the app is asked to quit, e.g. from a maintenance popup), printing the log.
//   dotnet host/bin/Debug/net10.0/Host.dll [run folder] [--server http://127.0.0.1:PORT]
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    const string PlatformHost = "platform.example";

    public static int Main(string[] args)
    {
        string root = "run";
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
        StartScene.Create();

        // 20 minutes of game time at 30 frames a second
        bool ended = Engine.RunUntil(() => SceneManager.LoadedScenes.Count > 0 || Application.QuitRequested, 36000);

        if (SceneManager.LoadedScenes.Count > 0)
        {
            Console.WriteLine("Start scene done: the next scene asked for is " + SceneManager.LoadedScenes[0]);
            return 0;
        }
        Console.WriteLine(Application.QuitRequested ? "Start scene done: the app asked to quit" : "Start scene did not end");
        return ended ? 0 : 1;
    }
}
