/*
 * Measures kills of the tagged unit types against the nbrKills target of the current achievements
 * step. ValidateRequirement sums JEDamageGroup.KillsOfType over unitsToCheck, optionally subtracts
 * LastNbrRecorded, and stores the result in totNbr before deriving progress. Current, Max and
 * Progress just read those fields, so they reflect the last validation. The counter fields are
 * declared at the bottom of the class but are shared by the methods above.
 */
using Assets.Scripts.System.Common;
using System;
using System.Collections.Generic;
using UnityEngine;

public class JEChallengeKills : JEChallange
{
    [Serializable]
    public class KillsChallenge : ChallengeData
    {
        public int nbrKills;
    };


    public enum ActionTypes : int { UnitDeaths, DamageGroup }
    public ActionTypes actionType;
    public List<JETag.JETagSimple> unitsToCheck = new List<JETag.JETagSimple>();
    public List<KillsChallenge> achievements = new List<KillsChallenge>();
    public override List<ChallengeData> Steps()
    {
        List<ChallengeData> list = new List<ChallengeData>();
        foreach (KillsChallenge c in achievements)
        {
            list.Add(c);
        }
        return list;
    }
    float progress = 0;
    int lastKillCount;
    int savedLastStart;
    /// <summary>
    /// When limited, the count is capped at the step target, so 12 kills against a target of 10
    /// report 10; unlimited returns 12.
    /// </summary>
    public override int Current(bool limited = true)
    {
        if (!limited) return totNbr;

        return Mathf.Min(totNbr, achievements[limitedStep].nbrKills);
    }
    public override int Max()
    {
        return achievements[limitedStep].nbrKills;
    }
    public override void LoadIfNotCompleted()
    {
        ValidateRequirement();
    }
    public override float Progress()
    {
        return progress;
    }
    public override void ValidateRequirement()
    {
        if (step >= achievements.Count)
        {
            completed = true;
            progress = 1;
            return;
        }
        totNbr = 0;
        progress = 0;
        foreach (JETag.JETagSimple tag in unitsToCheck)
        {
            switch (actionType)
            {
                case ActionTypes.UnitDeaths:
                    totNbr += JEDamageGroup.KillsOfType(tag);
                    break;
                case ActionTypes.DamageGroup:
                    totNbr += JEDamageGroup.KillsOfType(tag);
                    break;
            }
        }
        if (recordLastNbr)
        {
            totNbr -= LastNbrRecorded;
        }
        // dataChanged is raised only when the total differs from the previous validation, so
        // repeated calls with no new kills leave it alone.
        if (lastNbr != totNbr)
        {
            dataChanged = true;
            lastNbr = totNbr;
        }
        progress = Mathf.Clamp01((float)totNbr / achievements[limitedStep].nbrKills);
        if (totNbr >= achievements[limitedStep].nbrKills)
        {
            completed = true;
        }
    }
    int lastNbr;
    int totNbr;
}
