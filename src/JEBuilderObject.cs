/*
 * Placeable building with a list of levels. Build clears totalCost and applies the first level.
 * Each Upgrade applies the next level's activate and deactivate lists and upgradeable components,
 * and adds that level's action-point cost, possibly reduced by research, to totalCost; SellValue
 * refunds 80% of that total. Update polls whether the next level is affordable and fires triggers
 * only when that status changes. Enabling and disabling reset the level and rebuild when
 * buildOnStart is set. Build, sell and upgrade counts are kept per tag through JEDataAccess.
 */
using UnityEngine;
using Assets.Scripts.System.Security;

public class JEBuilderObject : MonoBehaviour
{
	public JETag.JETagSimple tag;
	
	[Tooltip("Cost to unlock")]
	public int coinCost;
	
	public JELocalizeString title;
	public JELocalizeString description;
	public UISprite mainIcon;
	
	[System.Serializable]
	public class CostReduction
	{
		public bool use;
		public JETag.JETagSimple costReductionResearch;
		public float apCostFactorAfterResearch = .9f;
	}
	
	public CostReduction researchAPCostReductions;
	
	public Material newBuildingMaterial;
	public Material selectBuildingMaterial;

	public abstract class UpgradeAbleObject : MonoBehaviour
	{
		public virtual void Upgrade(int i, UpgradeAbleObject lastLevel)
		{
		}
		public virtual float Range()
		{
			return 0;
		}
	}

	public UpgradeAbleObject[] upgradeables;
	
	public int currentLevel = 0;
	
	public OnTriggerInteraction onCreate;
	public OnTriggerInteraction onBuild;
	public OnTriggerInteraction onSelect;
	public OnTriggerInteraction onDeselect;
	public OnTriggerInteraction onUpgrade;
	
	public OnTriggerInteraction onAffordUpgrade;
	public OnTriggerInteraction onNotAffordUpgrade;
	
	[System.Serializable]
	public class ObjectLevel
	{
		public int cost;
		public JELocalizeString title;
		public JELocalizeString description;
		public UISprite icon;
		public UpgradeAbleObject rangeObject;
		public GameObject[] activate;
		public GameObject[] deactivate;
		public OnTriggerInteraction onUpgrade;
		public OnTriggerInteraction onCalculationStarted;
		public OnTriggerInteraction onCalculationCompleted;
		
		public JETag.JETagSimple researchTag;
		public bool useResearch = false;
		
		public int ActualCost(CostReduction costRe)
		{
			// Full cost unless a reduction is enabled and its research tag is set; otherwise the
			// cost is scaled and truncated, e.g. cost 15 with factor .9 gives 13.
			if(costRe == null || ! costRe.use || ! costRe.costReductionResearch.IsSet)
				return cost;
			return (int)(cost * costRe.apCostFactorAfterResearch);
		}
		
		public void Upgrade()
		{
			foreach(var a in activate)
			{
				a.SetActive(true);
			}
			foreach(var a in deactivate)
			{
				a.SetActive(false);
			}
			onUpgrade.Trigger();
		}
		
		/// <summary>
		/// Shows this level's objects temporarily so its range can be measured;
		/// CalculateUpgradeComplete hides the same activate list again.
		/// </summary>
		public void CalculateUpgrade()
		{
			foreach(var a in activate)
			{
				a.SetActive(true);
			}
			onCalculationStarted.Trigger();
		}
		public void CalculateUpgradeComplete()
		{
			foreach(var a in activate)
			{
				a.SetActive(false);
			}
			onCalculationCompleted.Trigger();
		}
		
		public bool isLevelResearched
		{
			get
			{
				// A level that does not require research always counts as researched.
				return !useResearch || researchTag.IsSet;
			}
		}
	}

	public ObjectLevel[] levels;
	
	
	[ShowOnly]
	public bool isSelected = false;
	private bool built = false;
	private int totalCost;
	private BuildingStatus status;
	
	public bool useShaders = true;
	public GameObject objToSwapShader;
	
	public bool allowSell = true;
	
	#region PlayerData
	
	public static int TimesBuilt(JETag.JETagSimple unitType)
	{
		return JEDataAccess.GetInt(unitType.idx + "ub", 0);
	}
	
	public static int TimesSold(JETag.JETagSimple unitType)
	{
		return JEDataAccess.GetInt(unitType.idx + "us", 0);
	}
	
	public static int TimesUpgraded(JETag.JETagSimple unitType)
	{
		return JEDataAccess.GetInt(unitType.idx + "uu", 0);
	}
	
	public int timesBuilt
	{
		get
		{
			return JEDataAccess.GetInt(tag.idx + "ub", 0);
		}
		set
		{
			// Writes are dropped for an empty tag or while no game is active; the getter still
			// reads the stored value.
			if(!tag.IsEmpty() && JESniperAdditiveGameLoading.gameIsActive)
			{
				JEDataAccess.SetInt(tag.idx + "ub", value);
			}
		}
	}
	
	public int timesSold
	{
		get
		{
			return JEDataAccess.GetInt(tag.idx + "us", 0);
		}
		set
		{
			if(!tag.IsEmpty() && JESniperAdditiveGameLoading.gameIsActive)
			{
				JEDataAccess.SetInt(tag.idx + "us", value);
			}
		}
	}
	
	public int timesUpgraded
	{
		get
		{
			return JEDataAccess.GetInt(tag.idx + "uu", 0);
		}
		set
		{
			if(!tag.IsEmpty() && JESniperAdditiveGameLoading.gameIsActive)
			{
				JEDataAccess.SetInt(tag.idx + "uu", value);
			}
		}
	}
	
	#endregion
	
	public virtual void OnSelected()
	{
		onSelect.Trigger();
		isSelected = true;
	}
	public virtual void OnDeSelected()
	{
		onDeselect.Trigger();
		isSelected = false;
	}
	public void Build()
	{
		built = true;
		// totalCost is cleared before Upgrade applies level 0, so it ends equal to level 0's cost.
		// Upgrade at level 0 does not count as an upgrade.
		totalCost = 0;
		Upgrade();
		onBuild.Trigger();
		if(!buildOnStart)
		{
			++timesBuilt;
		}
	}

	public void Sell()
	{
		PlacementBase placement = gameObject.GetComponent<PlacementBase>();
		if(placement != null)
		{
			placement.UnBlockSpace();
		}
		
		// The refund must be taken before SetActive(false), because OnDisable zeroes totalCost.
		JEBuilderActionPointManager.AddActionPoints(SellValue());
		gameObject.SetActive(false);
		++timesSold;
		if(JEBuilderMenu.Active != null)
			--JEBuilderMenu.Active.activeBuildings;
	}
	
	private void OnEnable()
	{
		isSelected = false;
		if(buildOnStart)
			Build();
	}
	
	private void Update()
	{
		if(!built)
		{
			return;
		}
		// A locked or fully upgraded building always reports CannotAfford.
		if(!NextLevelLocked && CanUpgrade)
		{
			if(JEBuilderActionPointManager.Validate(CurrentCost()))
			{
				if(status != BuildingStatus.Afford)
				{
					status = BuildingStatus.Afford;
					onAffordUpgrade.Trigger();
				}
			}
			else
			{
				if(status != BuildingStatus.CannotAfford)
				{
					status = BuildingStatus.CannotAfford;
					onNotAffordUpgrade.Trigger();
				}
			}
		}
		else
		{
			if(status != BuildingStatus.CannotAfford)
			{
				status = BuildingStatus.CannotAfford;
				onNotAffordUpgrade.Trigger();
			}
		}
	}
	
	public bool buildOnStart = true;
	
	/// <summary>
	/// With buildOnStart, Build applies level 0 here. The second reset then leaves currentLevel and
	/// totalCost at 0, so OnEnable or a later upgrade starts from the first level again.
	/// </summary>
	private void OnDisable()
	{
		built = false;
		isSelected = false;
		currentLevel = 0;
		totalCost = 0;
		if(buildOnStart)
			Build();
		currentLevel = 0;
		totalCost = 0;
	}
	
	public float objectDefaultRange = 1f;

	public float Range()
	{
		// currentLevel counts applied levels, so the current level's index is currentLevel - 1; at
		// level 0 this is -1, which RangeOfObject clamps to 0.
		return RangeOfObject(currentLevel - 1);
	}
	
	public float NextLevelRange()
	{
		return RangeOfObject(currentLevel);
	}
	
	public bool NextLevelLocked
	{
		get
		{
			if(levels == null)
				return false;
			if(currentLevel < levels.Length && !levels[currentLevel].isLevelResearched)
			{
				return true;
			}
			return false;
		}
	}
	
	public bool CanUpgrade
	{
		get
		{
			if(levels == null)
				return false;
			if(currentLevel < levels.Length && levels[currentLevel].isLevelResearched)
			{
				return true;
			}
			return false;
		}
	}
	
	public int SellValue()
	{
		return Mathf.RoundToInt(totalCost * .8f);
	}
	
	public int CurrentLevel()
	{
		return currentLevel;
	}
	
	public int NextLevel()
	{
		return currentLevel + 1;
	}

	public float RangeOfObject(int i)
	{
		if(levels == null || levels.Length == 0)
			return objectDefaultRange;
		i = Mathf.Clamp(i, 0, levels.Length - 1);
		if(levels[i].rangeObject == null)
		{
			return objectDefaultRange;
		}
		float f = levels[i].rangeObject.Range();
		// For a level above the applied ones, other than the first, its objects are shown briefly
		// so that the measured range is a preview of that level.
		if(i > 0 && i > currentLevel - 1)
		{
			levels[i].CalculateUpgrade();
			f = levels[i].rangeObject.Range();
			levels[i].CalculateUpgradeComplete();
		}
		return f;
	}
	
	ObjectLevel CurrentObjectLevel
	{
		get
		{
			var i = currentLevel;
			// Once every level is applied, currentLevel equals levels.Length and the clamp returns
			// the last level's data.
			i = Mathf.Clamp(i, 0, levels.Length - 1);
			return levels[i];
		}
	}
	
	public string CurrentTitle()
	{
		return CurrentObjectLevel.title.GetText();
	}
	public string CurrentDescription()
	{
		return CurrentObjectLevel.description.GetText();
	}
	public UISprite CurrentIcon()
	{
		return CurrentObjectLevel.icon;
	}
	
	public int CurrentCost()
	{
		// Returns 0 when there is no further level to pay for.
		if(levels.Length <= 0 || levels.Length <= currentLevel)
			return 0;
		return levels[currentLevel].ActualCost(researchAPCostReductions);
	}
	
	public int CalculateTotalCost(int level)
	{
		int total = 0;
		// The sum includes level itself: CalculateTotalCost(2) adds the costs of levels 0, 1 and
		// 2.
		for(int j = 0; j <= level; ++j)
		{
			total += levels[j].ActualCost(researchAPCostReductions);
		}
		return total;
	}
	
	public void ForceUpgradeLevel(int lvl)
	{
		bool cachedBuildOnStart = buildOnStart;
		// buildOnStart is forced on so that OnDisable rebuilds and resets, whatever the configured
		// value. The loop then applies levels 0 through lvl. For lvl 1 this gives currentLevel 2
		// and totalCost equal to the cost of level 0 plus level 1, without counting upgrades.
		buildOnStart = true;
		OnDisable();
		buildOnStart = cachedBuildOnStart;
		
		for(int i = 0; i <= lvl; ++i)
		{
			InternalUpgrade();
		}
	}
	
	void InternalUpgrade()
	{
		if(currentLevel >= levels.Length)
			return;
		totalCost += levels[currentLevel].ActualCost(researchAPCostReductions);
		
		if(currentLevel != 0)
		{
			// The first level is announced through onBuild in Build instead.
			onUpgrade.Trigger();
		}
		
		levels[currentLevel].Upgrade();
		if(upgradeables != null)
		{
			UpgradeAbleObject lastLevel = null;
			foreach(var a in upgradeables)
			{
				// Each upgradeable receives the one before it in the array; the first receives
				// null.
				a.Upgrade(currentLevel, lastLevel);
				lastLevel = a;
			}
		}
		++currentLevel;
	}
	
	public void Upgrade()
	{
		if(currentLevel != 0)
		{
			++timesUpgraded;
		}
		// Clearing status makes Update re-fire the afford trigger for the new next level.
		status = BuildingStatus.None;
		InternalUpgrade();
	}

	 public enum BuildingStatus
	 {
		 None,Afford,CannotAfford
	 }
}
