/*
 * Each frame, enables sniper bullet tracking when at most one unit remains, reading only the first
 * spawn system: its alive count once completed, otherwise a count of two.
 */
using UnityEngine;

public class JESniperTargetTracker : MonoBehaviour {

    public JETDSpawnSystem[] spawnSystem;

    private void Update() {

        int remainingUnitsAlive = 0;

        foreach (var spawn in spawnSystem) {
            if (spawn.Completed) {
                remainingUnitsAlive += spawn.aliveZombies;
                break;
            } else {
                remainingUnitsAlive += 2;
                break;
            }
        }

		if(remainingUnitsAlive <= 1) {
            SniperTravelBullet.allowBulletTracking = true;
        } else {
            SniperTravelBullet.allowBulletTracking = false;
        }
    }

}
