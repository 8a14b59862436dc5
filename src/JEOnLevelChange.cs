/*
 * Trigger forwards to onLevelReached; levelChangeOnXp is not read in this class.
 */
using UnityEngine;

public class JEOnLevelChange : MonoBehaviour {
    public int levelChangeOnXp;
    public OnTriggerInteraction onLevelReached;

    public void Trigger() {
        onLevelReached.Trigger();
    }
}
