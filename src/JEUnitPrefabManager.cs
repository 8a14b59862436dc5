using UnityEngine;

/// <summary>
/// The object that keeps the game's unit prefabs; the last one awake is the manager.
/// </summary>
public class JEUnitPrefabManager : MonoBehaviour
{
    public static JEUnitPrefabManager manager;

    void Awake()
    {
        manager = this;
    }
}
