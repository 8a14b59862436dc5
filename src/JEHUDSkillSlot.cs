/*
 * Binds one HUD slot to a chosen skill by moving that skill's binder object under the slot, and
 * offers static helpers that save and restore the choices for slots 0 to 2. Start takes the skill
 * name from the debug settings when they exist, or else from the stored "selectSkillSlot" key plus
 * the slot index. It parses the name into the Skills enum and starts the search. SkillSlotBind is
 * retried every Update until a binder with that skill appears in
 * JEHUDSkillCompleteBinder.SkillsBound, and then it stops.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.System.Security;
using UnityEngine;

public class JEHUDSkillSlot : MonoBehaviour
{
    public int skillSlot;
    public GlobalStatistics.JESkill.Skills autoBoundSkill;
    public JEGUISkillBinder autoBoundSkillObject;

    private GlobalStatistics.JESkill.Skills itemToMove;
    private bool findContainerAndPlace;

    /// <summary>
    /// Writes one int per slot, each the stored skill name parsed to its enum value. A missing or
    /// unparseable name is written as None. The position after the last write is returned, so calls
    /// can be chained.
    /// </summary>
    public static int SerializeSelectedSkills(byte[] data, int startPos)
    {
        for (int a = 0; a < 3; ++a)
        {
            GlobalStatistics.JESkill.Skills skill = GlobalStatistics.JESkill.Skills.None;
            try
            {
                skill = (GlobalStatistics.JESkill.Skills)Enum.Parse(typeof(GlobalStatistics.JESkill.Skills), JEDataAccess.GetString("selectSkillSlot" + a));
            }
            catch (Exception)
            {
            }
            startPos = JEDataSerialization.Serialize(data, startPos, (int)skill);
        }
        return startPos;
    }

    /// <summary>
    /// Reads the three ints written by SerializeSelectedSkills, in the same order, and stores each
    /// value's enum name back under its slot key.
    /// </summary>
    public static int DeserializeSelectedSkills(byte[] data, int startPos)
    {
        for (int a = 0; a < 3; ++a)
        {
            GlobalStatistics.JESkill.Skills skill = (GlobalStatistics.JESkill.Skills)JEDataSerialization.DeserializeInt(data, ref startPos);
            JEDataAccess.SetString("selectSkillSlot" + a, skill.ToString());
        }
        return startPos;
    }

    private void Start()
    {
        string skillName = string.Empty;
        if (JEDebugSelectedSkills.debugSkills != null && JEDebugSelectedSkills.debugSkills.skill != null)
        {
            // When debug skills exist, stored data is ignored completely. A slot index past the
            // debug array, or a None/default entry, leaves skillName empty, so the slot binds
            // nothing.
            if (JEDebugSelectedSkills.debugSkills.skill.Length > skillSlot && JEDebugSelectedSkills.debugSkills.skill[skillSlot] != default(GlobalStatistics.JESkill.Skills))
            {
                skillName = JEDebugSelectedSkills.debugSkills.skill[skillSlot].ToString();
            }
        }
        else
        {
            skillName = JEDataAccess.GetString("selectSkillSlot" + skillSlot);
        }

        if (!string.IsNullOrEmpty(skillName))
        {
            try
            {
                GlobalStatistics.JESkill.Skills skill = (GlobalStatistics.JESkill.Skills)Enum.Parse(typeof(GlobalStatistics.JESkill.Skills), skillName);
                itemToMove = skill;
                autoBoundSkill = skill;
                findContainerAndPlace = true;
                SkillSlotBind();
            }
            catch (Exception e)
            {
                // A name that does not parse is logged, and findContainerAndPlace stays false, so
                // the slot never binds.
                Debug.LogError(e.ToString());
            }
        }
    }

    public void SkillSlotBind()
    {
        if (!findContainerAndPlace)
            return;

        List<JEGUISkillBinder> skillsBound = JEHUDSkillCompleteBinder.SkillsBound;
        for (int a = 0; a < skillsBound.Count; ++a)
        {
            // The first binder with a matching skill wins. Clearing findContainerAndPlace stops
            // every later Update from searching again.
            if (skillsBound[a].skill == itemToMove)
            {
                findContainerAndPlace = false;
                autoBoundSkillObject = skillsBound[a];
                // Reparenting with a zero local position and unit scale puts the binder at the
                // slot's origin. localKey records which slot now holds it.
                autoBoundSkillObject.transform.parent = gameObject.transform;
                autoBoundSkillObject.transform.localPosition = Vector3.zero;
                autoBoundSkillObject.transform.localScale = Vector3.one;
                autoBoundSkillObject.gameObject.SetActive(true);
                skillsBound[a].localKey = skillSlot;
                return;
            }
        }
    }

    private void Update()
    {
        SkillSlotBind();
    }
}
