/*
 * Each manager ties one material type and damage type to its hit effects, sounds and decals, and
 * registers itself in a lookup on Awake. That lookup belongs to the SniperTravelBullet or Weapon
 * at the top of its hierarchy, or otherwise to the global one. Start builds recycle pools for
 * decals, particle effects and sounds, one pool per prefab in list order. The hit methods pick a
 * random index into a prefab list and use the pool at the same index. GetMaterial falls back to
 * the DamageType.None entry when the requested damage type has none.
 */
using Assets.Scripts.System.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Base
{
    public class JEMaterialManager : MonoBehaviour
    {
        public Globals.DamageType action;
        public MaterialType material;

        public float timeToDestructionOnEffects = 5f;
        public float timeBulletDecal = 30;

        public bool canBurn;

        [Range(0, 100)]
        public float stoppingPower;

        /// <summary>
        /// Fraction of damage that passes through: stoppingPower 25 gives 1 - 25 * 0.01 = 0.75, 0
        /// gives 1, and 100 gives 0.
        /// </summary>
        public float DamageModifier
        {
            get { return 1 - stoppingPower * .01f; }
        }

        public List<JESoundClip> bulletHitSounds;
        public List<GameObject> bulletDecals;
        public List<GameObject> particleEffects;

        /// <summary>
        /// Built in Start, one pool per entry of the matching public list and in the same order, so
        /// one random index selects both a prefab and its pool.
        /// </summary>
        private List<JERecyclePool> _instantiatedSounds;
        private List<JERecyclePool> _instantiatedEffects;
        private List<JERecyclePool> _instantiatedDecals;

        public enum MaterialType
        {
            None,
            Wood,
            Metal,
            Glass,
            ChainlinkFence,
            Flesh,
            Vegetation,
            Fabric,
            Ground
        }

        public void Start()
        {
            _instantiatedDecals = JERecyclePool.CreateRecyclePools(bulletDecals, 3);
            _instantiatedEffects = JERecyclePool.CreateRecyclePools(particleEffects, 3);

            var soundObjects = new List<GameObject>();

            // A null sound entry keeps its place as an empty pool, so pool index i matches
            // bulletHitSounds index i.
            foreach (var bulletHitSound in bulletHitSounds)
            {
                if (bulletHitSound != null)
                {
                    // Set on each sound object before the pools are built from it.
                    bulletHitSound.disableOnComplete = true;
                    soundObjects.Add(bulletHitSound.gameObject);
                }
                else
                {
                    soundObjects.Add(null);
                }
            }

            _instantiatedSounds = JERecyclePool.CreateRecyclePools(soundObjects, 2);
        }

        /// <summary>
        /// Adds the script to a materialManager dictionary
        /// </summary>
        public void Awake()
        {
            // The top-level parent is checked first for a SniperTravelBullet, then for a Weapon.
            // The first one found receives this manager; with neither, it goes into the global
            // dictionary.
            var sniperBullet = Globals.GetTopParent(gameObject).GetComponent<SniperTravelBullet>();
            var weapon = Globals.GetTopParent(gameObject).GetComponent<Weapon>();
            if (sniperBullet != null)
                sniperBullet.MaterialDictionary.Add(this);
            else if (weapon != null)
                weapon.MaterialDictionary.Add(this);
            else
                Globals.MaterialDictionary.Add(this);
        }

        /// <summary>
        /// Instantiates the intial hit effect when blood sprays out, for example. By default destroys objects after 5 seconds
        /// </summary>
        /// <param name="hitPos">The postion where the particle effect should be positioned</param>
        /// <param name="rotation">Rotation of the effect</param>
        public void InstantiateHitEffect(Vector3 hitPos, Quaternion rotation)
        {
            if (particleEffects != null && particleEffects.Count > 0)
            {
                var i = UnityEngine.Random.Range(0, particleEffects.Count);
                // Because _instantiatedEffects has one pool per particleEffects entry, i is valid
                // for both lists. The position is set again after Create.
                var effect = _instantiatedEffects[i].Create(hitPos, rotation, timeToDestructionOnEffects, true);
                effect.transform.position = hitPos;
            }
        }

        public void PlaySound(Vector3 position)
        {
            if (bulletHitSounds != null && bulletHitSounds.Count > 0)
            {
                var i = UnityEngine.Random.Range(0, bulletHitSounds.Count);
                // A null slot in bulletHitSounds was kept in Start so indices stay aligned;
                // picking that index logs an error and plays nothing.
                if (_instantiatedSounds[i] == null)
                {
                    Debug.LogError("Material manager at " + gameObject.name + " has been setup with a null sound");
                    return;
                }
                var soundObject = _instantiatedSounds[i].Create(position, Quaternion.Euler(0, 0, 0), -1f, true);
                var sound = soundObject.GetComponent<JESoundClip>();
                sound.PlayClip();
            }
        }

        public void InstantiateBulletDecal(GameObject hit, Vector3 hitPos, RaycastHit hitCast, Quaternion rotation)
        {
            var i = 0;
            if (bulletDecals != null && bulletDecals.Count > 0)
            {
                i = UnityEngine.Random.Range(0, bulletDecals.Count);
            }
            else
                return;
            // Decals are parented under the hit object's "Addons" child when it exists, else
            // directly under the hit object, so they follow it as it moves.
            var addons = hit.transform.FindChild("Addons");
            if (addons == null)
            {
                addons = hit.transform;
            }
            
            Vector3 normal;
            // The mesh collider normal is used when GetMeshColliderNormal succeeds, else the
            // raycast normal. Either way the decal sits 0.01 units off the surface, and its up
            // axis is turned onto the normal before the fixed Euler(0, -180, 90) turn.
            if (Globals.GetMeshColliderNormal(hitCast, out normal))
            {
                var effect = _instantiatedDecals[i].Create(hitPos + normal * .01f, Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(0, -180, 90), timeBulletDecal, true);
                effect.transform.parent = addons;
            }
            else
            {
                var effect = _instantiatedDecals[i].Create(hitPos + hitCast.normal * .01f, Quaternion.FromToRotation(Vector3.up, hitCast.normal) * Quaternion.Euler(0, -180, 90), timeBulletDecal, true);
                effect.transform.parent = addons;
            }
        }

        public class MaterialDictionary
        {
            public Dictionary<MaterialType, Dictionary<Globals.DamageType, JEMaterialManager>> materialDict = new Dictionary<MaterialType, Dictionary<Globals.DamageType, JEMaterialManager>>();

            /// <summary>
            /// Lookup is by material first, then by damage type. A miss at either level retries
            /// with DamageType.None; for example, (Metal, X) with no X entry returns the (Metal,
            /// None) manager. The recursion stops because a miss with None returns null.
            /// </summary>
            public JEMaterialManager GetMaterial(MaterialType materialType, Globals.DamageType action)
            {
                Dictionary<Globals.DamageType, JEMaterialManager> actionsDict;
                JEMaterialManager material;
                if (materialDict.TryGetValue(materialType, out actionsDict))
                {
                    if (actionsDict.TryGetValue(action, out material))
                    {
                        return material;
                    }
                }

                if (action != Globals.DamageType.None)
                {
                    return GetMaterial(materialType, Globals.DamageType.None);
                }
                return null;
            }

            /// <summary>
            /// Registering a second manager for the same material and damage type logs a message
            /// and replaces the earlier one, so the last to register wins.
            /// </summary>
            public void Add(JEMaterialManager material)
            {
                Dictionary<Globals.DamageType, JEMaterialManager> actionsDict;
                if (!materialDict.TryGetValue(material.material, out actionsDict))
                {
                    actionsDict = new Dictionary<Globals.DamageType, JEMaterialManager>();
                    materialDict.Add(material.material, actionsDict);
                }

                if (actionsDict.ContainsKey(material.action))
                {
                    Debug.Log("Material of type " + material.material + " has overwritten in" + material.gameObject.name);
                    actionsDict.Remove(material.action);
                }
                actionsDict.Add(material.action, material);
            }
        }
    }
}
