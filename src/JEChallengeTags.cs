/*
 * Challenge that counts how many tags in unitsToCheck report IsSet, starting from zeroNbr and,
 * when recordLastNbr is on, minus the total banked by earlier collections. The tag list is either
 * configured or filled on the first validation from item, building or hero data chosen by
 * actionType. Each validation compares the count with the current step's nbrKills to set progress
 * and completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.System.Common;

public class JEChallengeTags : JEChallange
{
	public enum ActionTypes
	{
		List,
		ItemTags,
		Buildings,
		Heroes
	}


	[Serializable]
	public class KillsChallenge : ChallengeData
	{
		public int nbrKills;
	}

	/// <summary>
	/// Starting value added to the count before any tags are checked.
	/// </summary>
	public int zeroNbr = 0;
	public ActionTypes actionType;

	public List<JETag.JETagSimple> unitsToCheck = new List<JETag.JETagSimple>();
	public List<KillsChallenge> achievements = new List<KillsChallenge>();

	private float progress;
	private int lastKillCount;
	private int savedLastStart;
	private int totNbr;
	private int lastNbr;

	public override List<ChallengeData> Steps()
	{
		List<ChallengeData> d = new List<ChallengeData>();
		foreach (KillsChallenge s in achievements)
		{
			d.Add(s);
		}
		return d;	
	}

	/// <summary>
	/// The unlimited form returns the raw count that Collect banks, and the limited form caps it at
	/// the current threshold.
	/// </summary>
	public override int Current(bool limited = true)
	{
		if (!limited)
			return totNbr;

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
		totNbr = zeroNbr;
		progress = 0;

		// Auto-fill happens only while the list is empty, and the List action type adds nothing,
		// so that type relies on configured tags.
		if (unitsToCheck.Count <= 0)
		{
			if (actionType == ActionTypes.ItemTags)
			{
				List<JEHeroItem> items = JETDHeroManagerLogic.GetAllItems();
				foreach (JEHeroItem item in items)
				{
					if (item!=null && !item.tag.IsEmpty())
					{
						JETag.JETagSimple newTag = new JETag.JETagSimple();
						newTag.Copy(item.tag);
						unitsToCheck.Add(newTag);
					}
				}
			}
			else
			if (actionType == ActionTypes.Buildings)
			{
				List<JEBuilderObject> builds = JETDBuildingManagerLogic.GetAllBuildings();
				foreach (JEBuilderObject build in builds)
				{
					if (build!=null && !build.tag.IsEmpty())
					{
						JETag.JETagSimple newTag = new JETag.JETagSimple();
						newTag.Copy(build.tag);
						unitsToCheck.Add(newTag);
					}
				}
			}
			else
			if (actionType == ActionTypes.Heroes)
			{
				List<JETDHero> heroes = JETDHeroManagerLogic.GetAllHeroes();
				foreach (JETDHero hero in heroes)
				{
					if (hero!=null)
					{
						JETag.JETagSimple newTag = new JETag.JETagSimple();
						// Heroes are tracked by the unitType of the JETDUnit on their prefab,
						// copied into a new tag.
						newTag.Copy(hero.heroPrefab.GetComponent<JETDUnit>().unitType);
	                    unitsToCheck.Add(newTag);
					}
				}
			}

		}

		foreach (JETag.JETagSimple unitTag in unitsToCheck)
		{
			if (unitTag.IsSet)
				totNbr++;
		}

		// Example: 12 tags set with 5 banked gives 7; against nbrKills 10 that is progress 0.7, so
		// the step is not yet completed.
		if (recordLastNbr)
			totNbr -= LastNbrRecorded;

		if (lastNbr != totNbr)
        {
        	dataChanged = true;
			lastNbr = totNbr;
        }

		progress = Mathf.Clamp01((float)totNbr/achievements[limitedStep].nbrKills);

		if (totNbr >= achievements[limitedStep].nbrKills)
			completed = true;
	}
}
