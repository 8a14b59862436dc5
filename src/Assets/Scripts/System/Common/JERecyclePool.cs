using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.System.Common
{
    /// <summary>
    /// A pool of instances of one prefab. An instance is free again once it is inactive, so
    /// returning an object means switching it off. Create hands out a free instance or a new one;
    /// one handed out before is reset through its JEResetableMonoObject components. With max above
    /// zero, no more than max instances are made and the oldest is taken back. A lifetime above
    /// zero returns the object when it runs out, as the pool manager ticks the pools.
    /// </summary>
    public class JERecyclePool
    {
        static readonly Dictionary<GameObject, JERecyclePool> pools = new Dictionary<GameObject, JERecyclePool>();

        readonly GameObject prefab;
        readonly bool persistent;
        readonly int max;
        readonly List<GameObject> instances = new List<GameObject>();
        readonly Dictionary<GameObject, float> expiry = new Dictionary<GameObject, float>();
        readonly HashSet<GameObject> used = new HashSet<GameObject>();

        JERecyclePool(GameObject prefab, bool persistent, int max)
        {
            this.prefab = prefab;
            this.persistent = persistent;
            this.max = max;
        }

        /// <summary>
        /// The pool of a prefab, made on first use with preSpawn inactive instances. A persistent
        /// pool keeps its instances across level loads.
        /// </summary>
        public static JERecyclePool CreateRecyclePool(GameObject prefab, bool persistent, int preSpawn = 0, int max = 0)
        {
            JERecyclePool pool;
            if (!pools.TryGetValue(prefab, out pool))
            {
                pool = new JERecyclePool(prefab, persistent, max);
                pools.Add(prefab, pool);
                if (Globals.RecyclePool != null)
                    Globals.RecyclePool.AddPool(pool);
            }
            while (pool.instances.Count < preSpawn && (max <= 0 || pool.instances.Count < max))
                pool.NewInstance().SetActive(false);
            return pool;
        }

        /// <summary>One pool per prefab, in the prefabs' order; an empty entry gives no pool (null).</summary>
        public static List<JERecyclePool> CreateRecyclePools(List<GameObject> prefabs, int preSpawn)
        {
            var result = new List<JERecyclePool>();
            foreach (GameObject prefab in prefabs)
                result.Add(prefab != null ? CreateRecyclePool(prefab, false, preSpawn) : null);
            return result;
        }

        /// <summary>Forgets the pools; their instances go with the level.</summary>
        public static void ClearPools()
        {
            pools.Clear();
        }

        public static GameObject Create(GameObject prefab)
        {
            return Create(prefab, prefab.transform.position, prefab.transform.rotation);
        }

        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return CreateRecyclePool(prefab, false).Create(position, rotation);
        }

        public static GameObject Create(GameObject prefab, Vector3 position, Quaternion rotation, float lifeTime, bool activate)
        {
            return CreateRecyclePool(prefab, false).Create(position, rotation, lifeTime, activate);
        }

        /// <summary>Returns a pooled object to its pool; an object of no pool is destroyed.</summary>
        public static void DestroyOnPool(GameObject obj)
        {
            foreach (JERecyclePool pool in pools.Values)
                if (pool.instances.Contains(obj))
                {
                    obj.SetActive(false);
                    return;
                }
            Object.Destroy(obj);
        }

        public GameObject Create(Vector3 position, Quaternion rotation)
        {
            return Create(position, rotation, -1f, true);
        }

        public GameObject Create(Vector3 position, Quaternion rotation, float lifeTime, bool activate)
        {
            instances.RemoveAll(i => i == null);
            GameObject obj = instances.Find(i => !i.activeSelf);
            if (obj == null && max > 0 && instances.Count >= max)
                obj = instances[0];
            if (obj == null)
                obj = NewInstance();
            instances.Remove(obj);
            instances.Add(obj);
            obj.SetActive(false);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            if (!used.Add(obj))
                foreach (JEResetableMonoObject reset in obj.GetComponentsInChildren<JEResetableMonoObject>(true))
                    reset.ResetMemory();
            if (lifeTime > 0f)
                expiry[obj] = Time.time + lifeTime;
            else
                expiry.Remove(obj);
            if (activate)
                obj.SetActive(true);
            return obj;
        }

        /// <summary>Returns the objects whose lifetime ran out.</summary>
        public void Update()
        {
            foreach (KeyValuePair<GameObject, float> pair in new List<KeyValuePair<GameObject, float>>(expiry))
                if (pair.Key == null || Time.time >= pair.Value)
                {
                    if (pair.Key != null)
                        pair.Key.SetActive(false);
                    expiry.Remove(pair.Key);
                }
        }

        GameObject NewInstance()
        {
            GameObject obj = Object.Instantiate(prefab);
            obj.name = prefab.name;
            if (persistent)
                Object.DontDestroyOnLoad(obj);
            instances.Add(obj);
            return obj;
        }
    }
}
