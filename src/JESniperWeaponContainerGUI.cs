using UnityEngine;

/// <summary>
/// A weapon's page in the store: it sets up its upgrade panels with itself and its weapon, and the
/// part being looked at shows its next level on the weapon model.
/// </summary>
public class JESniperWeaponContainerGUI : MonoBehaviour
{
    public GlobalStatistics.JEWeapon.Weapons weapon;

    void Start()
    {
        foreach (JESniperWeaponUpgradeGUI panel in GetComponentsInChildren<JESniperWeaponUpgradeGUI>(true))
            panel.Setup(this, weapon);
    }

    public void SetCurrentUpgrade(JESniperWeaponParts.PartNames part)
    {
        foreach (JESniperWeaponSpecialPart special in JESniperWeaponContainerManager.GetSpecialParts(weapon))
            special.DisplayNextLevel = special.part == part && part != JESniperWeaponParts.PartNames.None;
    }
}
