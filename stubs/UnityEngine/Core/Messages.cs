// Stand-in plumbing for Unity's message calls (Awake, Start, Update, OnEnable...): finds an instance method by name
// in the component's class or its base classes, whatever its visibility, and calls it; exceptions are logged as
// Unity does.
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly ConcurrentDictionary<(Type, string, int), MethodInfo> s_Cache = new ConcurrentDictionary<(Type, string, int), MethodInfo>();

        // argCount -1: a method with no parameters, or failing that one with one parameter (SendMessage).
        public static MethodInfo Find(Type type, string name, int argCount = 0)
        {
            return s_Cache.GetOrAdd((type, name, argCount), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(Flags))
                        if (m.Name == key.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length == key.Item3)
                            return m;
                return null;
            });
        }

        public static bool Has(Object target, string name) => Find(target.GetType(), name) != null;

        public static object Call(Object target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            return m == null ? null : Invoke(target, m, null);
        }

        public static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }
    }
}
