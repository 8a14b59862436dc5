// Stand-in for Unity's Component, Behaviour and MonoBehaviour (UnityEngine).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject?.transform; } }

        public override string name
        {
            get { return m_GameObject != null ? m_GameObject.name : base.name; }
            set { if (m_GameObject != null) m_GameObject.name = value; else base.name = value; }
        }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }

        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }

        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }

        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        /// <summary>The first one on this object or up its parents.</summary>
        public T GetComponentInParent<T>()
        {
            // Parents are searched whether they are active or not in this stub, while Unity's
            // GetComponentInParent skips components on inactive objects by default.
            for (Transform t = transform; t != null; t = t.parent)
                if (t.GetComponent<T>() is T found) return found;
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (destroyed) throw new UnityException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
                if (m_Enabled == value) return;
                m_Enabled = value;
                PlayerLoop.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnableCalled, started;

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }
}
