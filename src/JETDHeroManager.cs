using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Brings the hero of its slot into the level: the selected hero, or overrideHero when the level
/// sets one. It spawns the hero's unit at its position, active (a prefab kept in the scene is
/// inactive), and keeps it.
/// </summary>
public class JETDHeroManager : MonoBehaviour
{
    static readonly List<JETDHeroManager> managers = new List<JETDHeroManager>();

    public int heroSlot;
    public JETDHero.Heroes overrideHero = JETDHero.Heroes.None;
    JETDUnit spawned;

    public bool IsHeroAlive
    {
        get { return spawned != null && spawned.gameObject.activeInHierarchy && (spawned.health == null || !spawned.health.IsDead); }
    }

    void Awake()
    {
        managers.Add(this);
    }

    void OnDestroy()
    {
        managers.Remove(this);
    }

    void Start()
    {
        JETDHero hero = JETDHeroManagerLogic.GetActiveHero(heroSlot);
        if (hero == null || hero.heroPrefab == null)
            return;
        GameObject obj = (GameObject)Instantiate(hero.heroPrefab, transform.position, transform.rotation);
        obj.SetActive(true);
        spawned = obj.GetComponent<JETDUnit>();
    }

    public static JETDHeroManager GetManager(int slot)
    {
        managers.RemoveAll(m => m == null);
        return managers.Find(m => m.heroSlot == slot);
    }

    public static JETDUnit GetSpawnedHero(int slot)
    {
        JETDHeroManager manager = GetManager(slot);
        return manager != null ? manager.spawned : null;
    }

    /// <summary>The selection button of the hero in the first slot.</summary>
    public static JETDCommonSelectionButton GetActiveHeroSelectionButton()
    {
        JETDUnit hero = GetSpawnedHero(0);
        return hero != null ? hero.GetComponentInChildren<JETDCommonSelectionButton>() : null;
    }
}
