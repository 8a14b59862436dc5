// Stand-in for Unity's Instantiate: clones a hierarchy, copies the serialized fields (public or
// [SerializeField], not [NonSerialized]) and points references into the hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly object Skip = new object();
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static GameObject CloneHierarchy(GameObject source, Tuple<Vector3, Quaternion> place, out Dictionary<Object, Object> map)
        {
            var m = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            PlayerLoop.Deferred(() =>
            {
                root = CreateTree(source, null, m);
                root.name = source.name + "(Clone)";
                root.transform.position = place != null ? place.Item1 : source.transform.position;
                root.transform.rotation = place != null ? place.Item2 : source.transform.rotation;
                foreach (KeyValuePair<Object, Object> pair in m)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, m);
            }, false);
            map = m;
            return root;
        }

        static GameObject CreateTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.layer = src.layer;
            go.activeSelfField = src.activeSelfField;
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            if (parent != null) go.transform.SetParentLocal(parent);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                PlayerLoop.Added(copy);
            }
            foreach (Transform child in src.transform.children) CreateTree(child.gameObject, go.transform, map);
            return go;
        }

        static bool IsEngine(Type t)
        {
            return t.Assembly == typeof(Object).Assembly;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!Serialized(f, IsEngine(t))) continue;
                    object value = Remap(f.GetValue(src), map, IsEngine(t), 0);
                    if (value != Skip) f.SetValue(dst, value);
                }
            }
        }

        static bool Serialized(FieldInfo f, bool engine)
        {
            if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return engine || f.IsPublic || f.IsDefined(typeof(SerializeField), true);
        }

        static object Remap(object value, Dictionary<Object, Object> map, bool engine, int depth)
        {
            // A null reference to a [Serializable] class stays null in the clone, while Unity's
            // serializer gives a new instance.
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map, engine, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(Remap(item, map, engine, depth + 1));
                return copy;
            }
            if (engine || depth > 8) return value;
            if (!type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace != null && type.Namespace.StartsWith("System")) return Skip;
            object clone;
            // The clone takes the value's runtime type, so a derived class keeps its extra fields;
            // Unity's serializer uses the field's declared type and drops them.
            try { clone = Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { clone = RuntimeHelpers.GetUninitializedObject(type); }
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!Serialized(f, false)) continue;
                    object v = Remap(f.GetValue(value), map, false, depth + 1);
                    if (v != Skip) f.SetValue(clone, v);
                }
            return clone;
        }
    }
}
