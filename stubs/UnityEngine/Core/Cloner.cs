// Stand-in plumbing for Unity's Instantiate (UnityEngine): copies a GameObject, its components and children. Field
// values are copied member by member (the game's classes: the fields Unity serializes; the stand-ins: all);
// references to objects inside the copied hierarchy point at their copies (as Unity remaps them), references outside
// stay; arrays, lists and [Serializable] class values are copied; UnityEvents start empty in the copy (runtime
// listeners are not copied by Unity).
#pragma warning disable SYSLIB0050 // [Serializable] and [NonSerialized] are what Unity serializes by
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneLooseObject(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);

            Transform tr = copy.transform;
            if (position.HasValue)
            {
                if (parent != null) tr.SetParent(parent, false);
                tr.position = position.Value;
                tr.rotation = rotation.Value;
            }
            else if (parent != null)
            {
                // the copy carries the original's local values; keep its world values when asked
                if (worldPositionStays)
                {
                    Vector3 p = source.transform.position; Quaternion r = source.transform.rotation;
                    tr.SetParent(parent, false);
                    tr.position = p; tr.rotation = r;
                }
                else tr.SetParent(parent, false);
            }

            foreach (GameObject go in Objects(copy)) Engine.Register(go);
            if (copy.activeInHierarchy) copy.Activate();
            return original is Component oc ? (Object)map[oc] : copy;
        }

        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static IEnumerable<GameObject> Objects(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.m_Children.ToArray())
                foreach (GameObject go in Objects(child.m_GameObject)) yield return go;
        }

        static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            Transform st = src.transform;
            Transform t = st is RectTransform srt ? (Transform)CopyRect(go, srt) : go.transform;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            map[st] = t;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component nc = GameObject.CreateComponent(c.GetType());
                nc.m_GameObject = go;
                if (c is Behaviour b) ((Behaviour)nc).enabled = b.enabled;
                go.m_Components.Add(nc);
                map[c] = nc;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CopyHierarchy(child.m_GameObject, map);
                cc.transform.m_Parent = t;
                t.m_Children.Add(cc.transform);
            }
            return go;
        }

        static RectTransform CopyRect(GameObject go, RectTransform src)
        {
            RectTransform rt = go.EnsureRectTransform();
            rt.CopyRectFrom(src);
            return rt;
        }

        // A ScriptableObject or asset-like object: a member-wise copy.
        static Object CloneLooseObject(Object original)
        {
            var copy = (Object)New(original.GetType());
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
            CopyFields(original, copy, map);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // The stand-ins' own state is copied whole; the game's classes by Unity's rule (serialized fields only,
        // the rest keeps what the constructor gave).
        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            bool all = src.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Behaviour) || t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || !(all || IsSerialized(f))) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableFlag(Type t) => (t.Attributes & TypeAttributes.Serializable) != 0;

        static bool IsSerializableType(Type t)
        {
            if (t.IsArray) return IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return t.Assembly == typeof(Object).Assembly || IsSerializableFlag(t);
            return IsSerializableFlag(t) && !typeof(Delegate).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true;
        }

        static object CopyValue(object v, Type declared, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || t.IsValueType) return v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is UnityEventBase)
            {
                object e = Activator.CreateInstance(t, true);
                map[v] = e;
                return e;
            }
            if (v is Array a)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), t.GetElementType(), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object item in (IList)v) nl.Add(CopyValue(item, t.GetGenericArguments()[0], map));
                return nl;
            }
            if (IsSerializableFlag(t) && t.IsClass && !typeof(IEnumerable).IsAssignableFrom(t) && t.Namespace?.StartsWith("System") != true)
            {
                object n = New(t);
                map[v] = n;
                CopyFields(v, n, map);
                return n;
            }
            return v;
        }
    }
}
