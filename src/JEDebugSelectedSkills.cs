using UnityEngine;

/// <summary>
/// For testing a level: the skills it lists take the place of the saved selection. The last one
/// awake is used.
/// </summary>
public class JEDebugSelectedSkills : MonoBehaviour
{
    public static JEDebugSelectedSkills debugSkills;

    public GlobalStatistics.JESkill.Skills[] skill = new GlobalStatistics.JESkill.Skills[0];

    void Awake()
    {
        debugSkills = this;
    }

    void OnDestroy()
    {
        if (debugSkills == this)
            debugSkills = null;
    }
}
