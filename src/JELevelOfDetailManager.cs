using System.Collections.Generic;

/// <summary>
/// Applies the detail level to every registered JELevelOfDetailObject: the reactions for that
/// level switch their object on and fire their trigger; the objects of the other levels switch
/// off. An object registered later gets the level in force.
/// </summary>
public static class JELevelOfDetailManager
{
    static readonly List<JELevelOfDetailObject> objects = new List<JELevelOfDetailObject>();
    static JELevelOfDetailObject.LODLevels level = JELevelOfDetailObject.LODLevels.Ultra;

    public static void Add(JELevelOfDetailObject obj)
    {
        objects.Add(obj);
        Apply(obj);
    }

    public static void SetDetailLevel(JELevelOfDetailObject.LODLevels newLevel)
    {
        level = newLevel;
        objects.RemoveAll(o => o == null);
        foreach (JELevelOfDetailObject obj in objects)
            Apply(obj);
    }

    static void Apply(JELevelOfDetailObject obj)
    {
        foreach (JELevelOfDetailObject.LevelObjectOrTrigger reaction in obj.reactions)
        {
            bool match = reaction.lodLevel == level;
            if (reaction.triggerObject != null)
                reaction.triggerObject.SetActive(match);
            if (match)
                reaction.onTrigger.Trigger();
        }
    }
}
