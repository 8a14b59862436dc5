// Stand-in for Unity's player loop: the host's side of the engine. It keeps the live objects,
// delivers the messages in Unity's order (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
// OnDestroy), destroys at the end of the frame and builds the scenes that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Component> pending = new List<Component>();
        static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        static int deferDepth;
        static string pendingLoad;
        static bool pendingAdditive;
        static AsyncOperation pendingOperation;

        /// <summary>Unscaled seconds that one frame lasts.</summary>
        public static float frameDuration = 1f / 30f;

        /// <summary>Exceptions thrown by the scripts' messages; Unity logs them and goes on.</summary>
        public static readonly List<Exception> errors = new List<Exception>();

        public static void RegisterScene(string name, Action build)
        {
            scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Builds objects as a saved scene holds them: OnValidate (the editor's part), then Awake and OnEnable once all exist.</summary>
        public static void BuildScene(Action build)
        {
            Deferred(build, true);
        }

        /// <summary>Calls the editor's OnValidate on a component, as the inspector does after an edit.</summary>
        public static void Validate(Component component)
        {
            Messages.Send(component, "OnValidate");
        }

        /// <summary>Loads a registered scene now, destroying what is not kept with DontDestroyOnLoad.</summary>
        public static void LoadScene(string name)
        {
            Load(name, false);
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            // Each frame passes the same frameDuration to Time, while Unity measures a frame time
            // that varies.
            Time.Advance(frameDuration);
            MonoBehaviour[] snapshot = behaviours.ToArray();
            foreach (MonoBehaviour mb in snapshot)
                if (Live(mb) && !mb.started)
                {
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            // No FixedUpdate, physics step or coroutine runs in a frame here, unlike Unity's loop.
            foreach (MonoBehaviour mb in snapshot)
                if (Live(mb) && mb.started) Messages.Send(mb, "Update");
            foreach (MonoBehaviour mb in snapshot)
                if (Live(mb) && mb.started) Messages.Send(mb, "LateUpdate");
            Input.EndFrame();
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued) DestroyNow(o);
            }
            if (pendingLoad != null && (pendingOperation == null || pendingOperation.allowSceneActivation))
            {
                string name = pendingLoad;
                pendingLoad = null;
                Load(name, pendingAdditive);
                if (pendingOperation != null) pendingOperation.done = true;
                pendingOperation = null;
            }
        }

        /// <summary>Forgets every object, scene and setting without messages, for a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in gameObjects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            gameObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            pending.Clear();
            scenes.Clear();
            errors.Clear();
            deferDepth = 0;
            pendingLoad = null;
            pendingOperation = null;
            Time.Reset();
            Input.Reset();
            Application.Reset();
            Social.Reset();
        }

        static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && !pending.Contains(mb) && mb.isActiveAndEnabled;
        }

        internal static void Deferred(Action body, bool validate)
        {
            deferDepth++;
            try { body(); }
            finally { deferDepth--; }
            if (deferDepth > 0) return;
            Component[] woken = pending.ToArray();
            pending.Clear();
            if (validate)
                foreach (Component c in woken) if (!c.destroyed) Messages.Send(c, "OnValidate");
            foreach (Component c in woken) Wake(c);
        }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (deferDepth > 0) pending.Add(c); else Wake(c);
        }

        static void Wake(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (pending.Contains(c) || !(c is MonoBehaviour mb)) continue;
                if (nowActive) Wake(mb);
                else if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Messages.Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, nowActive);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || pending.Contains(mb) || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb.enabled && mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        internal static void QueueDestroy(Object o)
        {
            if (o != null && !destroyQueue.Contains(o)) destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (ReferenceEquals(o, null) || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) TearDown(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                gameObjects.Remove(go);
            }
            else if (o is Component c)
            {
                // Destroying a Transform does nothing here and reports nothing, while Unity
                // refuses it with a logged error.
                if (c is Transform) return;
                TearDown(c);
                c.gameObject.components.Remove(c);
            }
            else o.destroyed = true;
        }

        static void TearDown(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.onEnableCalled)
                {
                    mb.onEnableCalled = false;
                    Messages.Send(mb, "OnDisable");
                }
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        internal static string SceneName(int index)
        {
            return scenes[index].Key;
        }

        internal static AsyncOperation RequestLoad(string name, bool additive, AsyncOperation operation = null)
        {
            pendingLoad = name;
            pendingAdditive = additive;
            pendingOperation = operation;
            return operation;
        }

        static void Load(string name, bool additive)
        {
            int index = scenes.FindIndex(s => s.Key == name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not registered with the player loop.");
            if (!additive)
            {
                foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray())
                    DestroyNow(go);
                Application.loadedLevelName = name;
                Application.loadedLevel = index;
            }
            BuildScene(scenes[index].Value);
        }
    }
}
