/*
 * Tracks how many times the tagged god skills have been used, summing each tag's count, and
 * reports progress toward the nbrTimes target of the current achievements step.
 * ValidateRequirement must run before Current, Max or Progress, which only return the values it
 * stored. It also sets completed once the count reaches the target, and flags dataChanged when the
 * count moved.
 */
using Assets.Scripts.System.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

public class JEChallengeGodSkills : JEChallange
{
    [Serializable]
    public class BuildChallenge : JEChallange.ChallengeData
    {
        public int nbrTimes;

    };
    public List<JETag.JETagSimple> skillsToCheck = new List<JETag.JETagSimple>();
    public List<BuildChallenge> achievements = new List<BuildChallenge>();
    public override List<ChallengeData> Steps()
    {
        List<ChallengeData> list = new List<ChallengeData>();
        foreach (BuildChallenge c in achievements)
        {
            list.Add(c);
        }
        return list;
    }
    float progress = 0;
    int lastKillCount;
    int savedLastStart;
    public override int Current(bool limited = true)
    {
        if (!limited) return totNbr;

        return Mathf.Min(totNbr, achievements[limitedStep].nbrTimes);
    }
    public override int Max()
    {
        return achievements[limitedStep].nbrTimes;
    }
    public override void LoadIfNotCompleted()
    {
        ValidateRequirement();
    }
    public override float Progress()
    {
        return progress;
    }
    int totNbr = 0;
    int lastNbr = 0;
    public override void ValidateRequirement()
    {
        // Once step is past the last entry, the challenge counts as done and no skill counts are
        // read.
        if (step >= achievements.Count)
        {
            completed = true;
            progress = 1;
            return;
        }
        totNbr = 0;
        progress = 0;
        foreach (JETag.JETagSimple tag in skillsToCheck)
        {
            totNbr += JETDGodObject.SkillUsed(tag);
        }
        if (recordLastNbr)
        {
            totNbr -= LastNbrRecorded;
        }
        if (lastNbr != totNbr)
        {
            dataChanged = true;
            lastNbr = totNbr;
        }
        // Clamp01 keeps the bar within 0..1 even when the count passes the target; for example, 15
        // uses against a target of 10 gives 1.
        progress = Mathf.Clamp01((float)totNbr / achievements[limitedStep].nbrTimes);
        if (totNbr >= achievements[limitedStep].nbrTimes)
        {
            completed = true;
        }
    }
}
