/*
 * Single manager of recycle pools: the first instance to run Init clears existing pools and
 * becomes Globals.RecyclePool, then each LateUpdate ticks every added pool in insertion order.
 */
using Assets.Scripts.System.Common;
using System.Collections.Generic;
using UnityEngine;

public class JERecyclePoolManager : MonoBehaviour {

    /// <summary>
    /// Mirrors pools.Count after each AddPool.
    /// </summary>
    public int registeredPools;
    List<JERecyclePool> pools = new List<JERecyclePool>();

    public static GameObject recyclePoolLocation = null;

    public void AddPool(JERecyclePool pool) {
        pools.Add(pool);
        registeredPools = pools.Count;
    }

    public void Init() {
        // A second manager only warns and disables itself, so its LateUpdate never runs.
        if (Globals.RecyclePool == null || Globals.RecyclePool == this) {
            JERecyclePool.ClearPools();
            recyclePoolLocation = this.gameObject;
            Globals.RecyclePool = this;
        } else {
            Debug.LogWarning("Pool is already created");
            this.enabled = false;
        }
    }

    // Use this for initialization
    void Start() {
        Init();
    }

    void LateUpdate() {
        for (int x = 0; x < pools.Count; ++x)
            pools[x].Update();
    }
}
