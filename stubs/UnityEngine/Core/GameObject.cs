// Stand-in for Unity's GameObject (UnityEngine): a named object holding one Transform (or RectTransform) and its
// components. AddComponent creates the component by reflection (non-public constructors too), then calls Awake and
// OnEnable when the object is active; SetActive calls OnEnable/OnDisable down the hierarchy.
// For the UI stand-ins: `GameObject.EnsureRectTransform()` (internal) swaps the Transform for a RectTransform, keeping
// parent, children, sibling index and local position/rotation/scale; AddComponent calls it for any type marked
// [RequireComponent(typeof(RectTransform))] (also inherited from base classes).
// Prefabs: `Engine.NewPrefab(name, types)` makes an asset object (not in the scene, no Awake/OnEnable, never found);
// Instantiate copies it into the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        internal bool m_Registered; // false: an asset (prefab) or a copy being made; never active in the hierarchy
        internal readonly int m_Order = Engine.NextOrder();
        string m_Tag = "Untagged";

        public int layer { get; set; }
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        public bool CompareTag(string tag) => m_Tag == tag;
        public GameObject gameObject => this;
        public Scene scene => SceneManager.GetActiveScene();

        public Transform transform { get { ThrowIfDestroyed(); return (Transform)m_Components[0]; } }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            var tr = new Transform();
            tr.m_GameObject = this;
            tr.m_Awoken = true;
            m_Components.Add(tr);
            if (register) Engine.Register(this);
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = transform; t != null; t = t.parent)
                    if (!t.m_GameObject.m_ActiveSelf || !t.m_GameObject.m_Registered) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            ThrowIfDestroyed();
            if (m_ActiveSelf == value) return;
            bool wasActive = activeInHierarchy;
            m_ActiveSelf = value;
            bool isActive = activeInHierarchy;
            if (wasActive == isActive) return;
            if (isActive) Activate(); else Deactivate();
        }

        // This object and its children just became active in the hierarchy.
        internal void Activate()
        {
            foreach (Component c in m_Components.ToArray())
            {
                if (!activeInHierarchy) return;
                c.AwakeIfNeeded();
                if (!c.m_Destroyed && activeInHierarchy) c.OnBecameActive();
            }
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && activeInHierarchy) child.m_GameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) child.m_GameObject.Deactivate();
            foreach (Component c in m_Components.ToArray()) if (!c.m_Destroyed) c.OnBecameInactive();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            ThrowIfDestroyed();
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform)) return EnsureRectTransform();
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("Cannot add component of type '" + componentType.Name + "'");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            Component c = CreateComponent(componentType);
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                c.AwakeIfNeeded();
                if (!c.m_Destroyed && activeInHierarchy) c.OnBecameActive();
            }
            return c;
        }

        internal static Component CreateComponent(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor == null) return (Component)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            try { return (Component)ctor.Invoke(null); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
        }

        // Swaps the Transform for a RectTransform (UI objects); returns it.
        internal RectTransform EnsureRectTransform()
        {
            if (m_Components[0] is RectTransform rt) return rt;
            Transform old = (Transform)m_Components[0];
            rt = new RectTransform();
            rt.m_GameObject = this;
            rt.m_Awoken = true;
            rt.TakeOver(old);
            m_Components[0] = rt;
            old.m_Destroyed = true;
            return rt;
        }

        internal void AttachComponentRaw(Component c)
        {
            c.m_GameObject = this;
            if (c is Transform) m_Components[0] = c; else m_Components.Add(c);
        }

        static bool Matches(Component c, Type type) => !c.m_Destroyed && type.IsInstanceOfType(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (Matches(c, type)) return c;
            return null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }
        public Component[] GetComponents(Type type) => m_Components.Where(c => Matches(c, type)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive) => InChildren(type, includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => InChildren(type, includeInactive).ToArray();

        public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
        public Component GetComponentInParent(Type type) => InParents(type, false).FirstOrDefault();

        // Depth first, this object first, as Unity orders them.
        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            foreach (Component c in m_Components.ToArray()) if (Matches(c, type)) yield return c;
            foreach (Transform child in transform.m_Children.ToArray())
                foreach (Component c in child.m_GameObject.InChildren(type, includeInactive)) yield return c;
        }

        IEnumerable<Component> InParents(Type type, bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.m_GameObject.activeInHierarchy) continue;
                foreach (Component c in t.m_GameObject.m_Components.ToArray()) if (Matches(c, type)) yield return c;
            }
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
            {
                if (c.m_Destroyed || !(c is MonoBehaviour)) continue;
                MethodInfo m = Messages.Find(c.GetType(), methodName, 0) ?? Messages.Find(c.GetType(), methodName, 1);
                if (m == null) continue;
                received = true;
                Messages.Invoke(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // Finds an active object by name; "a/b" walks a path from a root object.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy || go.name != first) continue;
                if (slash < 0 && !name.StartsWith("/")) return go;
                if (go.transform.parent != null) continue;
                if (slash < 0) return go;
                Transform t = go.transform.Find(path.Substring(slash + 1));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            if (slash >= 0 && !name.StartsWith("/"))
                foreach (GameObject go in Engine.AllGameObjects())
                {
                    if (!go.activeInHierarchy || go.name != first) continue;
                    Transform t = go.transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }

        // Destroys at once: children first, then OnDisable/OnDestroy of own components.
        internal void DestroyNow()
        {
            if (m_Destroyed) return;
            Transform tr = transform;
            bool wasActive = activeInHierarchy;
            if (wasActive) { m_ActiveSelf = false; Deactivate(); m_ActiveSelf = true; }
            foreach (Transform child in tr.m_Children.ToArray()) child.m_GameObject.DestroyNow();
            foreach (Component c in m_Components.ToArray())
            {
                if (c is Transform) continue;
                if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
                if (c.m_Awoken && !c.m_Destroyed) Messages.Call(c, "OnDestroy");
                c.m_Destroyed = true;
            }
            tr.DetachFromParent();
            tr.m_Destroyed = true;
            m_Destroyed = true;
            Engine.Unregister(this);
        }
    }
}
