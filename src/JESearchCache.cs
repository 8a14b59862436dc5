/*
 * Caches child-component lookups per requested type on the searched GameObject; the extension
 * methods attach a JESearchCache on first use and read through it, and results are never
 * refreshed, so children added, removed or toggled later are not reflected.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
 

public class JESearchCache : MonoBehaviour {
    

    /// <summary>
    /// Keyed by requested type; one first-hit cache and two list caches, split by whether inactive
    /// children are included.
    /// </summary>
    public Dictionary<Type, Component> getComponentInChildren = new Dictionary<Type, Component>();
    public Dictionary<Type, List<Component>> getComponentsInChildren = new Dictionary<Type, List<Component>>();
    public Dictionary<Type, List<Component>> getComponentsInChildrenAll = new Dictionary<Type, List<Component>>();

    public T InternalGetCachedComponentInChildren<T>() where T : Component {
        Component component;
        if (!getComponentInChildren.TryGetValue(typeof(T), out component)) {
            component = this.gameObject.GetComponentInChildren<T>();
            // A null result is cached too, so a missing component is never searched for again.
            getComponentInChildren.Add(typeof(T), component);
        }
        // Unity's == also treats a destroyed cached component as null here.
        if (component == null) {
            return null;
        }
        return (T)component;
    }

    public List<Component> InternalGetCachedComponentsInChildren<T>(bool all = false) where T : Component {
        List<Component> components;
        // Separate caches keep the results with and without inactive children apart.
        Dictionary<Type, List<Component>> FromObject = getComponentsInChildren;
        if (all)
            FromObject = getComponentsInChildrenAll;

        if (!FromObject.TryGetValue(typeof(T), out components)) {
            components = new List<Component>();
            // all is passed as the includeInactive flag.
            components.AddRange(this.gameObject.GetComponentsInChildren<T>(all));
            FromObject.Add(typeof(T), components);
        }
        if (components == null) {
            return null;
        }
        // Returns the cached list itself, so changing it changes later results.
        return components;
    }
}

public static class JESearchExtension {
    public static T GetCachedComponentInChildren<T>( this GameObject obj)
                where T : Component {
        JESearchCache from = obj.GetComponent<JESearchCache>();
        if (from == null)
            from = obj.AddComponent<JESearchCache>();
        return from.InternalGetCachedComponentInChildren<T>(); 
       
    }

    public static T[] GetCachedComponentsInChildren<T>( this GameObject obj, bool all = false)
                 where T : Component {
        JESearchCache from = obj.GetComponent<JESearchCache>();
        if (from == null)
            from = obj.AddComponent<JESearchCache>();
        List<Component> components = from.InternalGetCachedComponentsInChildren<T>(all);
        if (components == null)
            return new T[0];
        // Copies into a fresh array, so callers cannot alter the cached list.
        T[] result = new T[components.Count];
        for (int i = 0; i < components.Count; i++)
            result[i] = components[i] as T;
        return result;

    }

   
}
