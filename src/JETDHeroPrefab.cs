using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What a hero's prefab tells of the hero: its texts, portraits, price and levels.
/// </summary>
public class JETDHeroPrefab : MonoBehaviour
{
    [System.Serializable]
    public class LevelStats
    {
        public float xpAmountToChange;
    }

    public JELocalizeString title = new JELocalizeString();
    public JELocalizeString description = new JELocalizeString();
    public UISprite portrait;
    public UISprite deathPortrait;
    public int cost;
    public int costProVersion;
    public float xpDistance = 10f;
    public List<LevelStats> levelStats = new List<LevelStats>();
}
