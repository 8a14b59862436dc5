using UnityEngine;

/// <summary>
/// The HUD button of one skill. It registers itself so a JEHUDSkillSlot can take it into its
/// slot; localKey is the slot it sits in.
/// </summary>
public class JEGUISkillBinder : MonoBehaviour
{
    public GlobalStatistics.JESkill.Skills skill;
    public int localKey = -1;

    void Awake()
    {
        JEHUDSkillCompleteBinder.SkillsBound.Add(this);
        GlobalStatistics.guiBinderSkills[skill] = this;
    }

    void OnDestroy()
    {
        JEHUDSkillCompleteBinder.SkillsBound.Remove(this);
        if (GlobalStatistics.guiBinderSkills.ContainsKey(skill) && GlobalStatistics.guiBinderSkills[skill] == this)
            GlobalStatistics.guiBinderSkills.Remove(skill);
    }
}
