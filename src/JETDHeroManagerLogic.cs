using System.Collections.Generic;

/// <summary>
/// The heroes and their items: the heroes found in the scene, the hero chosen for each slot
/// (saved by JETDHero) unless the level's hero manager overrides it, and the items by their tags.
/// </summary>
public static class JETDHeroManagerLogic
{
    public static List<JETDHero> GetAllHeroes()
    {
        return new List<JETDHero>(UnityEngine.Object.FindObjectsOfType<JETDHero>());
    }

    public static JETDHero GetHero(JETDHero.Heroes hero)
    {
        return GetAllHeroes().Find(h => h.hero == hero);
    }

    public static JETDHero GetActiveHero(int slot)
    {
        return GetHero(JETDHero.ReadSelectedHero(true, slot));
    }

    public static JETDHero GetNonOverridenActiveHero(int slot)
    {
        return GetHero(JETDHero.ReadSelectedHero(false, slot));
    }

    public static void SetActiveHero(JETDHero.Heroes hero, int slot)
    {
        JETDHero.SetSelectedHero(slot, hero);
    }

    /// <summary>The hero the level's manager of the slot forces, or None.</summary>
    public static JETDHero.Heroes OverrideHero(int slot)
    {
        JETDHeroManager manager = JETDHeroManager.GetManager(slot);
        return manager != null ? manager.overrideHero : JETDHero.Heroes.None;
    }

    /// <summary>The hero items that registered themselves.</summary>
    public static readonly List<JEHeroItem> items = new List<JEHeroItem>();

    public static List<JEHeroItem> GetAllItems()
    {
        return new List<JEHeroItem>(items);
    }

    public static JEHeroItem GetItem(JETag.JETagSimple tag)
    {
        return items.Find(i => i.tag.idx == tag.idx);
    }
}
