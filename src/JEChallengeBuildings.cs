/*
 * Counts how often the tagged buildings were built, sold or upgraded, as chosen by action, and
 * turns that count into progress toward the nbrTimes target of the current achievements step.
 * ValidateRequirement recomputes the count and progress, and sets completed and dataChanged.
 * Current, Max and Progress only read what it last stored, so it must run before them.
 * LoadIfNotCompleted runs the same check.
 */
#define DEBUGME
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Assets.Scripts.System.Common;

public class JEChallengeBuildings : JEChallange
{
    [Serializable]
    public class BuildChallenge : ChallengeData
    {
        public int nbrTimes;

    };
    public enum Actiontype : int { Build, Sell, Upgrade };
    public Actiontype action;
    public List<JETag.JETagSimple> buildingsToCheck = new List<JETag.JETagSimple>();
    public List<BuildChallenge> achievements = new List<BuildChallenge>();
    /// <summary>
    /// Copies achievements into a list of the base ChallengeData type, keeping their order.
    /// </summary>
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
    /// <summary>
    /// With limited false the raw count is returned, which can exceed the step target; otherwise
    /// the count is capped at that target.
    /// </summary>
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
        if (step >= achievements.Count)
        {
            completed = true;
            progress = 1;
            return;
        }
        // Worked example: tags built 3 and 4 times give 7. With recordLastNbr set and
        // LastNbrRecorded 2 this becomes 5, so a target of 10 gives progress 0.5 and leaves
        // completed unchanged.
        totNbr = 0;
        progress = 0;
        foreach (JETag.JETagSimple tag in buildingsToCheck)
        {
            switch (action)
            {
                case Actiontype.Build:
                    totNbr += JEBuilderObject.TimesBuilt(tag);
                    break;
                case Actiontype.Sell:
                    totNbr += JEBuilderObject.TimesSold(tag);
                    break;
                case Actiontype.Upgrade:
                    totNbr += JEBuilderObject.TimesUpgraded(tag);
                    break;
            }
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
        progress = Mathf.Clamp01((float)totNbr / achievements[limitedStep].nbrTimes);
        if (totNbr >= achievements[limitedStep].nbrTimes)
        {
            completed = true;
        }
    }
}
