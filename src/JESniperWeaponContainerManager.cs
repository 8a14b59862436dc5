/*
 * Static registry of weapon containers and special parts, looked up by weapon enum or tag index.
 * Each Add first drops entries that compare equal to null, such as destroyed Unity objects.
 * Duplicates are kept, and lookups skip nulls and return the first registered match, or null if
 * none matches.
 */
using System.Collections.Generic;

/// <summary>
/// The store's weapons and the parts shown on their models, as they registered.
/// </summary>
public static class JESniperWeaponContainerManager
{
    static readonly List<JESniperWeaponContainer> weapons = new List<JESniperWeaponContainer>();
    static readonly List<JESniperWeaponSpecialPart> specialParts = new List<JESniperWeaponSpecialPart>();

    public static void Add(JESniperWeaponContainer weapon)
    {
        weapons.RemoveAll(w => w == null);
        weapons.Add(weapon);
    }

    public static void Add(JESniperWeaponSpecialPart part)
    {
        specialParts.RemoveAll(p => p == null);
        specialParts.Add(part);
    }

    public static JESniperWeaponContainer GetWeapon(GlobalStatistics.JEWeapon.Weapons weapon)
    {
        return weapons.Find(w => w != null && w.weapon == weapon);
    }

    public static JESniperWeaponSpecialPart GetSpecialPart(JETag.JETagSimple tag)
    {
        // Matches by tag index only, so two parts sharing an index resolve to the earlier one.
        return specialParts.Find(p => p != null && p.tag.idx == tag.idx);
    }

    /// <summary>The shown parts of a weapon.</summary>
    public static List<JESniperWeaponSpecialPart> GetSpecialParts(GlobalStatistics.JEWeapon.Weapons weapon)
    {
        return specialParts.FindAll(p => p != null && p.weapon == weapon);
    }
}
