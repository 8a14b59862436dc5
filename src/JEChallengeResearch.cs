/*
 * Challenge whose count is the number of completed research nodes, compared with the per-step
 * threshold nbrResearches. ValidateRequirement recounts on each call, updates progress and
 * dataChanged, and sets completed once the current threshold is met.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEChallengeResearch : JEChallange
{
	[Serializable]
	public class ResearchChallenge : ChallengeData
	{
		public int nbrResearches;
	}

	public List<JETag.JETagSimple> researchesToCheck = new List<JETag.JETagSimple>();
	public List<ResearchChallenge> achievements = new List<ResearchChallenge>();

	private float progress;
	private int lastKillCount;
	private int savedLastStart;
	private int totNbr;
	private int lastNbr;

	/// <summary>
	/// Builds a new base-typed list from achievements on every call, so callers get the same step
	/// objects in a fresh list.
	/// </summary>
	public override List<ChallengeData> Steps()
	{
		List<ChallengeData> d = new List<ChallengeData>();
		foreach (ResearchChallenge s in achievements)
		{
			d.Add(s);
		}
		return d;	
	}

	public override int Current(bool limited = true)
	{
		if (!limited)
			return totNbr;

		return Mathf.Min(totNbr, achievements[limitedStep].nbrResearches);
	}

	public override int Max()
	{
		return achievements[limitedStep].nbrResearches;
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
		// After every step is collected, the challenge stays completed at full progress.
		if (step >= achievements.Count)
		{
			completed = true;
			progress = 1;
			return;
		}
		totNbr = 0;
		progress = 0;

	    // With no configured tags, this fills the list once from every research node that has a
	    // non-empty saveId, and later calls reuse that list.
	    if (researchesToCheck.Count == 0)
	    {
	        foreach (var research in JETDResearchManagerLogic.instance.allResearchNodes)
	        {
	            if (research != null && !research.saveId.IsEmpty())
	                researchesToCheck.Add(research.saveId);
	        }
	    }

		foreach (JETag.JETagSimple unitTag in researchesToCheck)
		{
			if (JEResearchTreeNode.ResearchCompleted(unitTag))
				totNbr++;
		}

		if (lastNbr != totNbr)
        {
        	dataChanged = true;
			lastNbr = totNbr;
        }

		// Example: 3 completed researches against a threshold of 10 gives 0.3; counts above the
		// threshold clamp to 1.
		progress = Mathf.Clamp01((float)totNbr / achievements[limitedStep].nbrResearches);

		if (totNbr >= achievements[limitedStep].nbrResearches)
			completed = true;
	}
}
