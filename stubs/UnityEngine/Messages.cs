// Stand-in for Unity's message delivery: a message goes by name to the most-derived declared
// method, private ones included; an exception is logged and the loop goes on, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<Tuple<Type, string, int>, MethodInfo> cache = new Dictionary<Tuple<Type, string, int>, MethodInfo>();

        internal static bool Send(object target, string name, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), name, args.Length);
            if (method == null) return false;
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Besides logging the exception, as Unity does, this stub also keeps it in
                // PlayerLoop.errors for the host to check.
                PlayerLoop.errors.Add(e.InnerException);
                Debug.LogError(e.InnerException);
            }
            return true;
        }

        static MethodInfo Find(Type type, string name, int arity)
        {
            var key = Tuple.Create(type, name, arity);
            if (cache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == arity);
                if (found != null) break;
            }
            cache[key] = found;
            return found;
        }
    }
}
