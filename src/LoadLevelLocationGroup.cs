using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of levels the player picks from, each named by its level tag.
/// </summary>
public class LoadLevelLocationGroup : MonoBehaviour
{
    [System.Serializable]
    public class LevelInfo
    {
        public JETag.JETagSimple levelTag = new JETag.JETagSimple();
    }

    public List<LevelInfo> levels = new List<LevelInfo>();
}
