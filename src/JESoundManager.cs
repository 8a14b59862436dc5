
/*
 * Holds two enums listing sound kinds and zombie sizes; the class itself has no behaviour.
 */
using UnityEngine;

public class JESoundManager : MonoBehaviour
{
    public enum SoundType
    {
        None,
        ZombieWalk,
        ZombieScream,
        ZombieTakeDamage,
        ChainlinkFence,
        Flesh
    }
    public enum InteractionObjectType
    {
        None,
        ZombieSmall,
        ZombieMedium,
        ZombieLarge
    }
}
