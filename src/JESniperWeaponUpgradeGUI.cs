/*
 * Drives one upgrade panel for a single part of a weapon. On enable it fetches the weapon
 * container and fills the cost label and level sliders, and button and confirm-dialog events
 * become upgrade attempts. Update checks the part each frame and fires maxLevel, onAfford or
 * onCannotAfford only when the state changes. UpdateInfo clears that state so the matching trigger
 * fires again after onReset.
 */
using UnityEngine;
using System;

public class JESniperWeaponUpgradeGUI : MonoBehaviour 
{
	public enum state {None, Max, Upgrade, CannotUpgrade};
	
	public GlobalStatistics.JEWeapon.Weapons weapon;
	public JESniperWeaponParts.PartNames partType;
	public ButtonClicked infoActivation;
	public ButtonClicked upgradeConfirmActivation;
	public JEConfirmDialog upgradeConfirm;
	public JEModalDialog notEnoughMoneyDialog, notEnoughPartsDialog;
	public UILabel[] upgradeCost;
	public UILabel upgradeTitle, upgradeDescription;
	public UILabel currentTitle, currentDescription;
	public UISlider currentLevel, newLevel;
	public OnTriggerInteraction maxLevel;
	public OnTriggerInteraction locked;
	public OnTriggerInteraction unlocked;
	public OnTriggerInteraction onReset;
	public OnTriggerInteraction onAfford;
	public OnTriggerInteraction onCannotAfford;
	public OnTriggerInteraction onUpgradeSuccess;
	public OnTriggerInteraction onUpgradeFailed;
	public EnvelopContent envelopeContent;
	
	JESniperWeaponContainerGUI parent;
	JESniperWeaponContainer weaponObject;
	/// <summary>
	/// Last state fired by Update; None forces the next Update to fire a trigger again.
	/// </summary>
	state cState;
	
	void Awake()
	{
		upgradeConfirmActivation.OnFullButtonClick += upgradeStarted;
		upgradeConfirm.confirmEvent += UpgradeConfirmed;
		upgradeConfirm.closeEvent += CloseModal;
		infoActivation.OnFullButtonClick += upgradeStarted;
	}
	
	/// <summary>
	/// If notEnoughMoneyDialog is assigned, the only effect is to show it when the part cannot be
	/// upgraded. Otherwise the parent is told which part is selected and the panel refreshes.
	/// </summary>
	void upgradeStarted(ButtonClicked sender, bool Clicked)
	{
		if (notEnoughMoneyDialog != null)
		{
			if (weaponObject.CanUpgrade(partType) == false)
			{
				notEnoughMoneyDialog.gameObject.SetActive(true);
			}
		}
		else
		{
			if (parent != null)
				parent.SetCurrentUpgrade(partType);
			UpdateInfo();
			if (envelopeContent != null)
				envelopeContent.Execute();
		}
	}
	/// <summary>
	/// Clears the parent's part selection when the confirm dialog closes.
	/// </summary>
	void CloseModal(JEModalDialog sender)
	{
		if (parent != null)
			parent.SetCurrentUpgrade(JESniperWeaponParts.PartNames.None);
	}
	
	void ConfirmReset(JEModalDialog modal)
	{
		ResetAll(null, true);	
	}
	
	void ResetAll(ButtonClicked sender, bool Clicked)
	{
		cState = state.None;
		onReset.Trigger();
		UpdateInfo();
	}
	
	void UpgradeConfirmed(JEModalDialog sender)
	{
		if (weaponObject != null)
		{
			// Success and failure each have their own trigger, and the panel refreshes in both
			// cases to show the new level and cost.
			if (weaponObject.UpgradeWeapon(partType, true))
			{
				onUpgradeSuccess.Trigger();
			}
			else
			{
				onUpgradeFailed.Trigger();
			}
		}
		UpdateInfo();
	}
	
	void OnEnable()
	{
		weaponObject = JESniperWeaponContainerManager.GetWeapon(weapon);
		UpdateInfo();
	}
	
	public void Setup(JESniperWeaponContainerGUI parent, GlobalStatistics.JEWeapon.Weapons weapon)
	{
		this.parent = parent;
		this.weapon = weapon;
		// Reruns OnEnable so the container for the newly assigned weapon is fetched and shown.
		OnEnable();
	}
	
	void UpdateInfo()
	{
		// Check if the weapon container exists
		if (weaponObject == null)
		{
			return;
		}
		
		cState = state.None;
		onReset.Trigger();
		
		if (weaponObject.IsLocked || !weaponObject.IsWeaponBought)
		{
			locked.Trigger();
		}
		else
		{
			unlocked.Trigger();
		}
		
		// Current level animation
		int currentLvl = JESniperWeaponContainer.ReadPartLevel(weapon, partType);
		// The 0.25 offset keeps level 0 visible. With 4 parts at level 1, the current bar gets
		// 1.25/4 = 0.3125 and the next-level bar gets 2.25/4 = 0.5625.
		currentLevel.animateValue = (currentLvl + 0.25f) / weaponObject.WeaponPartsFromType(partType).Count;
		
		if(currentLvl < weaponObject.WeaponPartsFromType(partType).Count)
		{
			JEExtensions.SafeSetUILabels(upgradeCost, weaponObject.NextLevelCost(partType).ToString());
			
			newLevel.value = (currentLvl + 1 + 0.25f) / weaponObject.WeaponPartsFromType(partType).Count;
		}
		else
		{
			// Here the level has reached the part count, so there is no next cost and the
			// next-level bar is shown full.
			JEExtensions.SafeSetUILabels(upgradeCost, "No more upgrades");
			
			newLevel.value = 1;
		}
	}
	
	void Update()
	{
		if (weaponObject == null)
		{
			return;
		}
		
		// Max level is checked first, so a maxed part never reports affordability.
		if (weaponObject.IsPartLevelMax(partType))
		{
			if (cState != state.Max)
			{
				cState = state.Max;
				maxLevel.Trigger();	
			}
		}
		else if (weaponObject.CanUpgrade(partType))
		{
			if (cState != state.Upgrade)
			{
				cState = state.Upgrade;
				onAfford.Trigger();
			}
		}
		else
		{
			if (cState != state.CannotUpgrade)
			{
				cState = state.CannotUpgrade;
				onCannotAfford.Trigger();
			}
		}
	}
}
