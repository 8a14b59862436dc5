/*
 * Lets the player browse the levels of an infinite location, showing the selected level's title,
 * description and next run number. The player starts it after a short delay. Persisted completion
 * counters are keyed by tag idx: one per infinite location and one per
 * infinite-and-current-location pair. On enable, the counter picks the starting entry, wrapped
 * into the list. On play, the chosen tags are stored in GlobalStatistics for
 * UpdateInfiniteNumberOnComplete to read after the run.
 */
using UnityEngine;
using System.Collections.Generic;
using static Assets.Scripts.System.Level.JELevelData;
using Assets.Scripts.System.Security;

public class LoadLevelInfiniteLocationGroup : MonoBehaviour
{

	/// <summary>
	/// Level to Load for infinity (no laws)
	/// </summary>
	[Header("Infinite Location tag")]
	public JETag.JETagSimple infiniteLocation;

	public UILabel nbrTimesCompleted;
	public UILabel title;
	public UILabel description;

	public ButtonClicked play;

	/// <summary>
	/// List All Levels for infinite 
	/// </summary>
	public List<LoadLevelLocationGroup.LevelInfo> levels = new List<LoadLevelLocationGroup.LevelInfo>();

	private int currentSelected;

	/// <summary>
	/// Set by Play and polled in Update, so the scene load happens once the timer has run down.
	/// </summary>
	[System.NonSerialized]
	private bool playPressed;
	public float playTimer = 0.5f;

	// Use this for initialization
	void Start()
	{
		play.OnFullButtonClick += Play;
	}

	void OnEnable()
	{
		// A counter of 0 for a never-completed location selects the first entry.
		currentSelected = SetLevel(Level);  // We init the current level number to directly set the last level active
	}

	public static void UpdateInfiniteNumberOnComplete()
	{
		if (GlobalStatistics.InfiniteLevelTagName == null)
			return;
		var locName = GlobalStatistics.InfiniteLevelTagName;
		var nbr = LevelNbr(GlobalStatistics.InfiniteLevelTagName);
		nbr++;
		JEDataAccess.SetInt("inf_lvl" + locName.idx, nbr);


		// Reads the per-pair key "inf_lvl{infinite idx}loc{current idx}" that is written just
		// below.
		nbr = LocalInfiniteLevelNumber;
		nbr++;
		JEDataAccess.SetInt("inf_lvl" + GlobalStatistics.InfiniteLevelTagName.idx + "loc" + GlobalStatistics.CurrentLevelTagName.idx,
		                    nbr);
	}

	public static int LevelNbr(JETag.JETagSimple infiniteLocation)
	{
		return JEDataAccess.GetInt("inf_lvl" + infiniteLocation.idx, 0);
	}

	public int Level
	{
		get
		{
			return LevelNbr(infiniteLocation);
		}
	}

	public static int LocalInfiniteLevelNumber
	{
		get
		{
			if (GlobalStatistics.InfiniteLevelTagName == null || GlobalStatistics.InfiniteLevelTagName.IsEmpty())
				return 0;

			return JEDataAccess.GetInt("inf_lvl" + GlobalStatistics.InfiniteLevelTagName.idx + "loc" +
			                           GlobalStatistics.CurrentLevelTagName.idx,
			                           0);
		}
	}

	public int SetLevel(int i)
	{
		// Loop Level
		if (levels.Count > 0)
		{
			// Negative indexes stop at 0 rather than wrapping, so Back from the first entry stays
			// there. Large ones wrap: with 3 levels, 7 becomes 4, then 1.
			while (i < 0 || i > levels.Count - 1)
			{
				if (i <= 0)
					i = 0;

				if (i > levels.Count - 1)
					i -= levels.Count;
			}
		}
		JELevelRelationData data = GlobalStatistics.levelList.GetCurrentLevel(levels[i].levelTag);

		title.SafeSetText(data.title);
		description.SafeSetText(data.description);
		// Shows the number of the next run, so a counter of 0 displays "#1".
		nbrTimesCompleted.SafeSetText("#" + (Level + 1));

		return i;
	}

	public void Play(ButtonClicked sender, bool Clicked)
	{
		// Presses are ignored while the object is inactive.
		if (gameObject.activeInHierarchy)
			playPressed = true;
	}

	public void Next(ButtonClicked sender, bool Clicked)
	{
		currentSelected++;
		currentSelected = SetLevel(currentSelected);

	}

	public void Back(ButtonClicked sender, bool Clicked)
	{
		currentSelected--;
		currentSelected = SetLevel(currentSelected);
	}

	// Update is called once per frame
	void Update()
	{
		if (playPressed)
		{
			if (playTimer <= 0)
			{

				// Guards the index in case it was changed without going through SetLevel.
				currentSelected = Mathf.Clamp(currentSelected, 0, levels.Count - 1);

				JELevelRelationData data = GlobalStatistics.levelList.GetCurrentLevel(levels[currentSelected].levelTag);
				GlobalStatistics.CurrentLevelTagName = levels[currentSelected].levelTag;
				GlobalStatistics.InfiniteLevelTagName = infiniteLocation;
				Application.LoadLevelAsync(JEMenuLoader.LoadingLevelName);

				// block this script pour cause de perfs mobiles
				this.enabled = false;
			}
			playTimer -= Time.deltaTime;
		}
	}
}
