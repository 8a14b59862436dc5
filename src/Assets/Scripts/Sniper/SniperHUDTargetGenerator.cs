/*
 * Builds a fixed-size array of SniperHUDTargetObject components on this GameObject and retires
 * them in creation order as the linked spawn system reports deaths. ForceConnection subscribes to
 * the spawn system. It then either fills the array at once or, in generateBySpawn mode, leaves
 * GenerateTarget to fill it as the spawn system calls it. Start runs ForceConnection only when
 * generateTargetsWithoutSpawnSystem is set. targetsMade counts filled slots and targetsRemoved
 * counts retired ones. Both index the same array, so the first target made is always the first one
 * removed.
 */
using UnityEngine;

namespace Assets.Scripts.Sniper
{
    public class SniperHUDTargetGenerator : MonoBehaviour
    {
        public bool limitSpawnSystem = true;
        public int totalTargets = 10;
        public bool generateTargetsWithoutSpawnSystem;
        public SpawnSystem spawnSystem;
        public bool generateBySpawn;

        //Runtime
        private bool connect = true;
        public SniperHUDTargets owner;
        public GameObject targetSpriteToInstatiate;
        private SniperHUDTargetObject[] targetsGenerated;
        private int targetsRemoved;
        private int targetsMade;

        private void Start()
        {
            if (!generateTargetsWithoutSpawnSystem)
                return;

            ForceConnection();
        }

        public void ForceConnection()
        {
            connect = false;
            if (spawnSystem != null)
            {
                spawnSystem.ResetMemory();
                // Unsubscribing before subscribing again means a second ForceConnection call
                // leaves the death handler attached only once.
                spawnSystem.OnZombieDeathEvent -= OnZombieDeathComplete;
                if (generateBySpawn)
                {
                    spawnSystem.targetGenerator = this;
                }

                if (limitSpawnSystem)
                    spawnSystem.spawnMax = totalTargets;

                spawnSystem.OnZombieDeathEvent += OnZombieDeathComplete;
            }

            // In generateBySpawn mode the targets fill the array as the spawn system makes them.
            targetsGenerated = new SniperHUDTargetObject[totalTargets];
            if (!generateBySpawn)
            {
                // Each target is written both by GenerateTarget into slot targetsMade and by this
                // loop into slot a. On a first call the two indices run in step, so both writes
                // hit the same slot.
                for (int a = 0; a < totalTargets; ++a)
                {
                    targetsGenerated[a] = GenerateTarget();
                }
            }
        }

        public SniperHUDTargetObject GenerateTarget()
        {
            var sniperTarget = gameObject.AddComponent<SniperHUDTargetObject>();
            sniperTarget.owner = owner;
            sniperTarget.targetSpriteToInstatiate = targetSpriteToInstatiate;
            sniperTarget.LazyGameObjectEvaluation = true;
            sniperTarget.enabled = true;
            // No slot is written before ForceConnection has built the array, or once all slots are
            // filled, but the new component is still added and returned. For example, with
            // totalTargets 10, an 11th call adds a component the array never holds.
            if (targetsGenerated != null && targetsMade < targetsGenerated.Length)
                targetsGenerated[targetsMade++] = sniperTarget;
            return sniperTarget;
        }

        public void RemoveGeneratedTarget()
        {
            if (targetsRemoved < totalTargets)
            {
                owner.RemoveTarget(targetsGenerated[targetsRemoved]);
                ++targetsRemoved;
            }
        }

        public void OnZombieDeathComplete()
        {
            if (targetsRemoved < totalTargets)
            { 
                // The target's OnDeathComplete asks the owner to remove it, the same thing
                // RemoveGeneratedTarget does directly. Both advance the shared targetsRemoved
                // counter and stop at totalTargets.
                targetsGenerated[targetsRemoved].OnDeathComplete();
                ++targetsRemoved;
            }
        }
    }
}
