using System.Collections.Generic;
using Assets.Scripts.System.Security;
using UnityEngine;

/// <summary>
/// A weapon in the store: its base stats and its parts' levels. The level of each part is saved;
/// an upgrade buys the next level with coins. Its stats are the base plus the levels bought.
/// </summary>
public class JESniperWeaponContainer : MonoBehaviour
{
    public GlobalStatistics.JEWeapon.Weapons weapon;
    public JESniperWeaponAttackInfo baseStats;
    public List<JESniperWeaponParts> parts = new List<JESniperWeaponParts>();
    public bool IsLocked;

    public bool IsWeaponBought
    {
        get { return JEWeaponMenuManager.WeaponBought(weapon); }
    }

    void Awake()
    {
        JESniperWeaponContainerManager.Add(this);
    }

    public static int ReadPartLevel(GlobalStatistics.JEWeapon.Weapons weapon, JESniperWeaponParts.PartNames part)
    {
        return JEDataAccess.GetInt("weaponPart" + (int)weapon + "_" + (int)part, 0);
    }

    /// <summary>The levels of a part, in their order.</summary>
    public List<JESniperWeaponParts> WeaponPartsFromType(JESniperWeaponParts.PartNames part)
    {
        return parts.FindAll(p => p != null && p.part == part);
    }

    public bool IsPartLevelMax(JESniperWeaponParts.PartNames part)
    {
        return ReadPartLevel(weapon, part) >= WeaponPartsFromType(part).Count;
    }

    public int NextLevelCost(JESniperWeaponParts.PartNames part)
    {
        return IsPartLevelMax(part) ? 0 : WeaponPartsFromType(part)[ReadPartLevel(weapon, part)].cost;
    }

    public bool CanUpgrade(JESniperWeaponParts.PartNames part)
    {
        return !IsPartLevelMax(part) && GlobalStatistics.AllaMynt >= NextLevelCost(part);
    }

    /// <summary>Buys the next level of the part, paying for it when pay is set; false when it cannot.</summary>
    public bool UpgradeWeapon(JESniperWeaponParts.PartNames part, bool pay)
    {
        if (IsPartLevelMax(part) || (pay && !CanUpgrade(part)))
            return false;
        if (pay)
            GlobalStatistics.AllaMynt -= NextLevelCost(part);
        JEDataAccess.SetInt("weaponPart" + (int)weapon + "_" + (int)part, ReadPartLevel(weapon, part) + 1);
        return true;
    }

    public JESniperWeaponAttackInfo.Info CalculateActiveTotal()
    {
        JESniperWeaponAttackInfo.Info b = baseStats != null ? baseStats.info : new JESniperWeaponAttackInfo.Info();
        var total = new JESniperWeaponAttackInfo.Info { damage = b.damage, fireRate = b.fireRate, reload = b.reload, clipSize = b.clipSize, clipReload = b.clipReload, zoom = b.zoom };
        foreach (JESniperWeaponParts.PartNames name in System.Enum.GetValues(typeof(JESniperWeaponParts.PartNames)))
        {
            List<JESniperWeaponParts> levels = WeaponPartsFromType(name);
            for (int i = 0; i < ReadPartLevel(weapon, name) && i < levels.Count; i++)
            {
                JESniperWeaponAttackInfo.Info s = levels[i].stats;
                total.damage += s.damage;
                total.fireRate += s.fireRate;
                total.reload += s.reload;
                total.clipSize += s.clipSize;
                total.clipReload += s.clipReload;
                total.zoom += s.zoom;
            }
        }
        return total;
    }
}
