using System.Collections.Generic;
using Assets.Scripts.System.Level;
using UnityEngine;

/// <summary>
/// The game's levels, as set in the inspector. The last one awake is GlobalStatistics.levelList.
/// </summary>
public class JELevelList : MonoBehaviour
{
    public List<JELevelData.JELevelRelationData> levels = new List<JELevelData.JELevelRelationData>();

    void Awake()
    {
        GlobalStatistics.levelList = this;
    }

    /// <summary>
    /// The stars to be had in the levels open to the player: the first level, every completed
    /// level and the level after a completed one.
    /// </summary>
    public int MaxStarsUnlocked
    {
        get
        {
            int stars = 0;
            for (int i = 0; i < levels.Count; i++)
                if (i == 0 || levels[i].tagName.IsSet || levels[i - 1].tagName.IsSet)
                    stars += levels[i].starsCollectable;
            return stars;
        }
    }

    public JELevelData.JELevelRelationData GetCurrentLevel(JETag.JETagSimple levelTag)
    {
        return levelTag == null ? null : levels.Find(l => l.tagName.idx == levelTag.idx);
    }

    /// <summary>By tag, or by the level's name when no tag is given.</summary>
    public JELevelData.JELevelRelationData GetCurrentLevel(string name, JETag.JETagSimple levelTag)
    {
        if (levelTag != null && !levelTag.IsEmpty())
            return GetCurrentLevel(levelTag);
        return levels.Find(l => l.levelName == name);
    }
}
