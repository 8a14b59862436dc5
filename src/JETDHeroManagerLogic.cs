using System.Collections.Generic;

/// <summary>
/// The heroes and their items, found by their tags.
/// </summary>
public static class JETDHeroManagerLogic
{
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
