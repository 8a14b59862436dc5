using UnityEngine;

/// <summary>
/// A weapon's page in the store: the part being looked at shows its next level on the weapon
/// model.
/// </summary>
public class JESniperWeaponContainerGUI : MonoBehaviour
{
    public GlobalStatistics.JEWeapon.Weapons weapon;

    public void SetCurrentUpgrade(JESniperWeaponParts.PartNames part)
    {
        foreach (JESniperWeaponSpecialPart special in JESniperWeaponContainerManager.GetSpecialParts(weapon))
            special.DisplayNextLevel = special.part == part && part != JESniperWeaponParts.PartNames.None;
    }
}
