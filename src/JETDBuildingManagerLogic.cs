/*
 * Holds a static reference to the scene's building manager, set in Awake so the last one to wake
 * wins, and serves its prefab list to static callers. GetAllBuildings returns the manager's own
 * list, not a copy, or a new empty list while no manager has woken.
 */
using System.Collections.Generic;
using UnityEngine;

public class JETDBuildingManagerLogic : MonoBehaviour
{
    private static JETDBuildingManagerLogic instance;

    [ListPrefabs("LoadAllPrefabs", "Prefab_TD")]
    public bool loadAllItems;

    [Tooltip("All building prefabs")]
    public List<JEBuilderObject> buildings = new List<JEBuilderObject>();

    public static List<JEBuilderObject> GetAllBuildings()
    {
        List<JEBuilderObject> result;
        if (JETDBuildingManagerLogic.instance == null)
        {
            result = new List<JEBuilderObject>();
        }
        else
        {
            result = JETDBuildingManagerLogic.instance.buildings;
        }
        return result;
    }

    /// <summary>
    /// Linear search comparing tag idx values; returns the first match, or null when none matches.
    /// </summary>
    public static JEBuilderObject GetBuildingPrefab(JETag.JETagSimple tag)
    {
        foreach (JEBuilderObject building in JETDBuildingManagerLogic.instance.buildings)
        {
            if (building.tag.idx == tag.idx)
            {
                return building;
            }
        }
        return null;
    }

    private void Awake()
    {
        JETDBuildingManagerLogic.instance = this;
    }
}
