/*
 * Pre-warms recycle pools at startup: Start walks the inspector-filled preSpawns list, skips null
 * entries or missing prefabs, and asks JERecyclePool to create a pool per prefab sized by
 * nbrToPreSpawn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEPreSpawnManager : MonoBehaviour {
    [Serializable]
    public class PreSpawnItem {
        public GameObject prefab;
        public int nbrToPreSpawn = 5;
        /// <summary>
        /// Inspector label, e.g. a prefab named "Orc" with 5 gives "Orc - (5)".
        /// </summary>
        public override string ToString() {
            if (this.prefab!=null) {
                return this.prefab.name + " - (" + nbrToPreSpawn + ")";
            }
            return "Not Assigned";
        }
    }
    public List<PreSpawnItem> preSpawns = new List<PreSpawnItem>();
    // Use this for initialization
    void Start() {
        foreach ( PreSpawnItem item in preSpawns) {
            if ( item != null && item.prefab != null) {
                JERecyclePool.CreateRecyclePool(item.prefab, false, item.nbrToPreSpawn);
            }
        }
    }
}
