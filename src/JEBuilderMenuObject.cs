/*
 * Menu entry that mirrors a buildable prefab's current level. SetCost copies the prefab's title,
 * description, icon and action-point cost, then Check compares the static action-point total and
 * the building limit against that cost. Check fires onBuildable or onNotEnough only when the
 * result changes. currentCost starts at zero, so Check means little before SetCost has run.
 */
using UnityEngine;

public class JEBuilderMenuObject : MonoBehaviour
{
	public ButtonClicked select;
	
	[ShowOnly]
	public string title;
	[ShowOnly]
	public string description;
	[ShowOnly]
	public UISprite icon;
	public UILabel apCost;
	
	public GameObject buildObjectPrefab;
	
	public OnTriggerInteraction onSelected;
	public OnTriggerInteraction onDeselected;
	public OnTriggerInteraction onBuildable;
	public OnTriggerInteraction onNotEnough;
	private int currentCost;
	
	public void SetCost()
	{
		JEBuilderObject builderObject = buildObjectPrefab.GetComponent<JEBuilderObject>();
		if(builderObject != null)
		{
			title = builderObject.CurrentTitle();
			description = builderObject.CurrentDescription();
			icon = builderObject.CurrentIcon();
			currentCost = builderObject.CurrentCost();
			apCost.SafeSetText(builderObject.CurrentCost().ToString());
			// Stores the inverse of affordability so the Check below normally sees a change and
			// fires a trigger to refresh the entry.
			lastOk = !(JEBuilderActionPointManager.CurrentActionPoints >= currentCost);
			Check();
		}
	}
	
	private bool lastOk = false;
	
	public bool CanBuild
	{
		get
		{
			return lastOk;
		}
	}
	
	private bool buildingLimitActivated = false;
	
	public void Check()
	{
		bool ok = JEBuilderActionPointManager.CurrentActionPoints >= currentCost;
		bool ifInstantBlockIt = false;
		// A negative maxBuildings disables the limit; otherwise the limit is hit once
		// activeBuildings reaches it. buildingLimitActivated is never cleared here, so
		// ifInstantBlockIt forces onNotEnough only on the first time the limit is hit, even if
		// lastOk was already false.
		if(JESniperAdditiveGameLoading.maxBuildings >= 0 && JEBuilderMenu.Active != null && JESniperAdditiveGameLoading.maxBuildings <= JEBuilderMenu.Active.activeBuildings)
		{
			if(!buildingLimitActivated)
				ifInstantBlockIt = true;
			buildingLimitActivated = true;
			ok = false;
		}
		if(lastOk == ok && !ifInstantBlockIt)
			return;
		if(ok)
		{
			onBuildable.Trigger();
		}
		else
		{
			onNotEnough.Trigger();
		}
		lastOk = ok;
	}
}
