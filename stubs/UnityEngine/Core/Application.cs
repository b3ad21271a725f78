// Stand-in for Unity's Application and its enums (UnityEngine): paths under the folder set by Engine.SetRoot,
// platform LinuxPlayer, OpenURL only logs, Quit records that it was asked.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian
    }

    public static class Application
    {
        static string s_Root = Path.Combine(Path.GetTempPath(), "selrolor-standin");
        static string s_Persistent, s_Cache, s_Data;

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string Dir(ref string field, string name)
        {
            if (field == null) field = Path.Combine(s_Root, name);
            Directory.CreateDirectory(field);
            return field;
        }

        public static string persistentDataPath { get => Dir(ref s_Persistent, "persistent"); internal set => s_Persistent = value; }
        public static string temporaryCachePath { get => Dir(ref s_Cache, "cache"); internal set => s_Cache = value; }
        public static string dataPath { get => Dir(ref s_Data, "data"); internal set => s_Data = value; }
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static bool isPlaying => true;
        public static string version { get; set; } = "1.0";
        public static string identifier { get; set; } = "com.selrolor.fenvalin";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        /// <summary>Stand-in only: the URLs OpenURL was asked to open, and whether Quit was asked.</summary>
        public static readonly List<string> OpenedURLs = new List<string>();
        public static bool QuitRequested { get; private set; }

        public static void OpenURL(string url)
        {
            OpenedURLs.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Quit(0);

        public static void Quit(int exitCode)
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }

        internal static void ResetState()
        {
            QuitRequested = false;
            OpenedURLs.Clear();
        }
    }
}
