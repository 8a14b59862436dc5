using UnityEngine;

/// <summary>
/// The look of a weapon part on the weapon model, level by level: a level is shown when it is
/// bought, and the next one when the player looks at its upgrade (DisplayNextLevel).
/// </summary>
public class JESniperWeaponSpecialPart : MonoBehaviour
{
    public JETag.JETagSimple tag = new JETag.JETagSimple();
    public GlobalStatistics.JEWeapon.Weapons weapon;
    public JESniperWeaponParts.PartNames part;
    public bool DisplayNextLevel;

    void Awake()
    {
        JESniperWeaponContainerManager.Add(this);
    }

    public bool isBoughtPart(int level)
    {
        return level < JESniperWeaponContainer.ReadPartLevel(weapon, part);
    }

    public bool DisplayPart(int level)
    {
        return DisplayNextLevel && level == JESniperWeaponContainer.ReadPartLevel(weapon, part);
    }
}
