using Assets.Scripts;
using Assets.Scripts;
using Assets.Scripts.Cameras;
using Assets.Scripts.Combat;
using Assets.Scripts.EquipmentPackage;
using Assets.Scripts.LevelGoal;
using Assets.Scripts.Main_Menu.Equipment;
using Assets.Scripts.Main_Menu.Shop;
using Assets.Scripts.MissionPackage;
using Assets.Scripts.NGUI;
using Assets.Scripts.System.Security;
using Assets.Scripts.System.Serialization;

using UnityEngine;


using UnityEngine;

public class JESoundManager : MonoBehaviour
{
    /// <summary>
    /// None is value 0, the default for an unassigned field of this type.
    /// </summary>
    public enum SoundType
    {
        None,
        ZombieWalk,
        ZombieScream,
        ZombieTakeDamage,
        ChainlinkFence,
        Flesh
    }
    /// <summary>
    /// None is value 0, the default for an unassigned field of this type.
    /// </summary>
    public enum InteractionObjectType
    {
        None,
        ZombieSmall,
        ZombieMedium,
        ZombieLarge
    }
}
