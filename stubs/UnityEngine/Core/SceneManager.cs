// Stand-in for Unity's SceneManager, Scene, LoadSceneMode (UnityEngine.SceneManagement): scenes are not written;
// loading a scene records its name at once (SceneManager.LoadedScenes, stand-in only) and, as in Unity, at the start
// of the next frame ends the objects not kept across loads (Single mode), makes it active and raises sceneLoaded.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex, bool loaded) { this.name = name; this.buildIndex = buildIndex; isLoaded = loaded; }
        public string name { get; }
        public int buildIndex { get; }
        public bool isLoaded { get; }
    }

    public static class SceneManager
    {
        const string StartScene = "Start";
        static Scene s_Active = new Scene(StartScene, 0, true);
        static readonly List<Scene> s_Loaded = new List<Scene> { new Scene(StartScene, 0, true) };

        /// <summary>Stand-in only: every scene name asked for by LoadScene/LoadSceneAsync, in order.</summary>
        public static readonly List<string> LoadedScenes = new List<string>();

        public static event UnityEngine.Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => s_Active;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(new Scene("Scene" + sceneBuildIndex, sceneBuildIndex, true), mode);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadScene(new Scene(sceneName, -1, true), mode);

        static void LoadScene(Scene scene, LoadSceneMode mode)
        {
            LoadedScenes.Add(scene.name);
            Engine.Post(() => Load(scene, mode));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync("Scene" + sceneBuildIndex, LoadSceneMode.Single);

        // The load happens at the start of the next frame, once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            LoadedScenes.Add(sceneName);
            void Try()
            {
                if (op.allowSceneActivation) { Load(new Scene(sceneName, -1, true), mode); op.Complete(); }
                else { op.progress = 0.9f; Engine.Post(Try); }
            }
            Engine.Post(Try);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            int i = s_Loaded.FindIndex(s => s.name == sceneName);
            if (i < 0) { Debug.LogError("Scene to unload is invalid: " + sceneName); return null; }
            s_Loaded.RemoveAt(i);
            Engine.Post(op.Complete);
            return op;
        }

        static void Load(Scene scene, LoadSceneMode mode)
        {
            Debug.Log("SceneManager: loading scene '" + scene.name + "' (" + mode + ")");
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroySceneObjects();
                s_Loaded.Clear();
            }
            s_Loaded.Add(scene);
            if (mode == LoadSceneMode.Single) s_Active = scene;
            sceneLoaded?.Invoke(scene, mode);
        }

        internal static void ResetState()
        {
            s_Active = new Scene(StartScene, 0, true);
            s_Loaded.Clear();
            s_Loaded.Add(s_Active);
            LoadedScenes.Clear();
        }
    }
}
