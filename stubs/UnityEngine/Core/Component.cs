// Stand-in for Unity's Component and Behaviour (UnityEngine): the owner GameObject, GetComponent* forms that search
// the owner, and the enabled flag that calls OnEnable/OnDisable.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;
        internal readonly int m_Order = Engine.NextOrder();

        public GameObject gameObject { get { ThrowIfDestroyed(); return m_GameObject; } }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public void GetComponents<T>(List<T> results) => gameObject.GetComponents(results);
        public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public Component GetComponentInChildren(Type type, bool includeInactive) => gameObject.GetComponentInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void GetComponentsInChildren<T>(List<T> results) => gameObject.GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);

        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);

        // Called when the owner becomes active in the hierarchy (or at once when added to an active object).
        internal void AwakeIfNeeded()
        {
            if (m_Awoken || m_Destroyed) return;
            m_Awoken = true;
            Messages.Call(this, "Awake");
        }

        internal virtual void OnBecameActive() { }
        internal virtual void OnBecameInactive() { }

        internal void DestroyComponentNow()
        {
            if (m_Destroyed) return;
            GameObject go = m_GameObject;
            if (this is Behaviour b && b.m_EnabledCalled) { b.m_EnabledCalled = false; Messages.Call(this, "OnDisable"); }
            if (this is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (m_Awoken) Messages.Call(this, "OnDestroy");
            go?.m_Components.Remove(this);
            m_Destroyed = true;
        }
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        internal bool m_EnabledCalled; // OnEnable was called and OnDisable not yet

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_GameObject == null || !m_GameObject.activeInHierarchy) return;
                if (value) OnBecameActive(); else OnBecameInactive();
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal override void OnBecameActive()
        {
            if (!m_Enabled || m_EnabledCalled || m_Destroyed) return;
            m_EnabledCalled = true;
            Messages.Call(this, "OnEnable");
        }

        internal override void OnBecameInactive()
        {
            if (!m_EnabledCalled || m_Destroyed) return;
            m_EnabledCalled = false;
            Messages.Call(this, "OnDisable");
        }
    }
}
