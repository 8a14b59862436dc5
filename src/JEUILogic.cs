using UnityEngine;

/// <summary>
/// The level's user interface root: where UI pieces made at run time are placed. The last one
/// awake is the logic.
/// </summary>
public class JEUILogic : MonoBehaviour
{
    public static JEUILogic logic;

    public GameObject uiSpawnLocation;

    void Awake()
    {
        logic = this;
    }
}
