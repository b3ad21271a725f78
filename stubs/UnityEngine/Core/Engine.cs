// Stand-in only (no Unity counterpart): the player loop that Unity runs, called by the host and tests.
// Engine.Frame(dt): Start (before a behaviour's first Update, in creation order), Update, coroutine steps, Invoke
// timers, LateUpdate, end-of-frame coroutines, then the destroys asked for during the frame. Work finished on other
// threads (web requests) is handed in at the start of a frame; while such work is pending a frame waits up to dt of
// real time for it, so time-outs measured in frames stay real.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, double time)> s_DelayedDestroys = new List<(Object, double)>();
        static readonly List<Object> s_PendingDestroys = new List<Object>();
        static readonly ConcurrentQueue<Action> s_MainThread = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent s_Signal = new AutoResetEvent(false);
        static int s_Pending;
        static int s_Order;
        internal static bool s_InFrame, s_InEndOfFrame;
        static string s_ResourcesFolder;

        class InvokeEntry { public MonoBehaviour owner; public string method; public double time; public float repeat; }

        /// <summary>Called once a frame after the behaviours' Update (for stand-ins that animate, e.g. tweens).</summary>
        public static event Action FrameUpdate;

        internal static int NextOrder() => Interlocked.Increment(ref s_Order);

        internal static void Register(GameObject go) { lock (s_GameObjects) { s_GameObjects.Add(go); go.m_Registered = true; } }
        internal static void Unregister(GameObject go) { lock (s_GameObjects) s_GameObjects.Remove(go); }

        /// <summary>A prefab asset: an object outside the scene (no Awake/OnEnable/Update, not found by Find), to Instantiate.
        /// Children made with NewPrefab and SetParent under it stay assets too.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, false);
            foreach (Type t in components) go.AddComponent(t);
            return go;
        }
        internal static GameObject[] AllGameObjects() { lock (s_GameObjects) return s_GameObjects.ToArray(); }

        /// <summary>Runs `action` on the main thread at the start of the next frame (from any thread).</summary>
        public static void Post(Action action) { s_MainThread.Enqueue(action); s_Signal.Set(); }
        internal static void BeginPending() => Interlocked.Increment(ref s_Pending);
        internal static void EndPending(Action onMainThread) { Interlocked.Decrement(ref s_Pending); Post(onMainThread); }

        public static void Frame(float deltaTime = 1f / 30f)
        {
            if (Volatile.Read(ref s_Pending) > 0 && s_MainThread.IsEmpty)
                s_Signal.WaitOne(TimeSpan.FromSeconds(deltaTime));
            s_InFrame = true;
            try
            {
                Time.Advance(deltaTime);
                while (s_MainThread.TryDequeue(out Action a)) Safe(a);

                MonoBehaviour[] behaviours = Behaviours();
                foreach (MonoBehaviour b in behaviours)
                    if (!b.m_Started && b.isActiveAndEnabled)
                    {
                        b.m_Started = true;
                        object r = Messages.Call(b, "Start");
                        if (r is System.Collections.IEnumerator routine) b.StartCoroutine(routine);
                    }
                foreach (MonoBehaviour b in behaviours)
                    if (b.m_Started && b.isActiveAndEnabled) Messages.Call(b, "Update");
                Safe(() => FrameUpdate?.Invoke());

                StepCoroutines(false);
                RunInvokes();

                foreach (MonoBehaviour b in behaviours)
                    if (b.m_Started && b.isActiveAndEnabled) Messages.Call(b, "LateUpdate");

                s_InEndOfFrame = true;
                StepCoroutines(true);
                s_InEndOfFrame = false;

                foreach (var d in s_DelayedDestroys.Where(d => d.time <= Time.s_Time).ToList())
                {
                    s_DelayedDestroys.Remove(d);
                    Object.Destroy(d.obj);
                }
                ProcessDestroys();
                Input.EndFrame();
            }
            finally { s_InFrame = s_InEndOfFrame = false; }
        }

        public static void RunFrames(int n, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < n; i++) Frame(deltaTime);
        }

        public static bool RunUntil(Func<bool> done, int maxFrames = 100000, float deltaTime = 1f / 30f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame(deltaTime);
            }
            return done();
        }

        /// <summary>The app going to the background (true) or back (false): OnApplicationFocus/OnApplicationPause to
        /// every active behaviour, as the device would make Unity send them.</summary>
        public static void SetApplicationPaused(bool paused)
        {
            foreach (string message in paused ? new[] { "OnApplicationFocus", "OnApplicationPause" } : new[] { "OnApplicationPause", "OnApplicationFocus" })
                foreach (MonoBehaviour b in Behaviours())
                {
                    var m = Messages.Find(b.GetType(), message, 1);
                    if (m != null && b.isActiveAndEnabled) Messages.Invoke(b, m, new object[] { message == "OnApplicationPause" ? paused : !paused });
                }
        }

        /// <summary>Destroys every object, stops coroutines and timers, resets Time and scene state; PlayerPrefs start empty in memory (the file stays; SetRoot reads it again).</summary>
        public static void Reset()
        {
            foreach (GameObject go in AllGameObjects())
                if (!go.m_Destroyed && go.transform.parent == null) go.DestroyNow();
            lock (s_GameObjects) s_GameObjects.Clear();
            foreach (Coroutine c in s_Coroutines) c.Stop();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DelayedDestroys.Clear();
            s_PendingDestroys.Clear();
            while (s_MainThread.TryDequeue(out _)) { }
            Time.ResetTime();
            SceneManager.ResetState();
            PlayerPrefs.ClearMemory();
            Application.ResetState();
            AssetBundle.ResetAll();
        }

        /// <summary>Points Application's persistent/cache/data paths under `folder` (creating them).</summary>
        public static void SetRoot(string folder)
        {
            folder = Path.GetFullPath(folder);
            Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(folder, "persistent")).FullName;
            Application.temporaryCachePath = Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
            Application.dataPath = Directory.CreateDirectory(Path.Combine(folder, "data")).FullName;
            PlayerPrefs.ResetMemory();
        }

        /// <summary>The folder Resources.Load reads (default: 004_Selrolor/Resources found above the current or base directory).</summary>
        public static string ResourcesFolder
        {
            get => s_ResourcesFolder ?? (s_ResourcesFolder = FindResources(Directory.GetCurrentDirectory()) ?? FindResources(AppContext.BaseDirectory));
            set => s_ResourcesFolder = value;
        }

        static string FindResources(string start)
        {
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "004_Selrolor", "Resources");
                if (Directory.Exists(p)) return p;
            }
            return null;
        }

        static void Safe(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        static MonoBehaviour[] Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in AllGameObjects())
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
            list.Sort((a, b) => a.m_Order.CompareTo(b.m_Order));
            return list.ToArray();
        }

        internal static void AddCoroutine(Coroutine c) => s_Coroutines.Add(c);

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.IsReady(endOfFrame)) c.Step();
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == owner && !c.m_Done && which(c)) c.Stop();
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.s_Time + time, repeat = repeat });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            s_Invokes.Any(e => e.owner == (object)owner && (method == null || e.method == method));

        static void RunInvokes()
        {
            foreach (InvokeEntry e in s_Invokes.Where(e => e.time <= Time.s_Time).OrderBy(e => e.time).ToList())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.repeat > 0f) e.time += e.repeat; else s_Invokes.Remove(e);
                var m = Messages.Find(e.owner.GetType(), e.method);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Messages.Invoke(e.owner, m, null);
            }
        }

        internal static void ScheduleDestroy(Object obj, float t) => s_DelayedDestroys.Add((obj, Time.s_Time + t));

        internal static void QueueDestroy(Object obj)
        {
            if (!s_PendingDestroys.Contains(obj)) s_PendingDestroys.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (s_PendingDestroys.Count > 0)
            {
                Object[] batch = s_PendingDestroys.ToArray();
                s_PendingDestroys.Clear();
                foreach (Object o in batch) Object.DestroyImmediate(o);
            }
        }

        /// <summary>Ends the objects not kept across loads (scene change).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in AllGameObjects())
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) go.DestroyNow();
        }
    }
}
