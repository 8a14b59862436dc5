/*
 * Base component for a unit skill that runs a timed cycle: Charged, then EffectRunning, then
 * Recharging, then Charged again. ActivateSKill starts the effect from Charged. Each frame
 * BaseUpdate adds Time.deltaTime to cTime. When cTime passes effectDuration the skill moves to
 * Recharging and calls DeActivateSkill. When it passes rechargeTime the skill returns to Charged
 * and raises skillReadyEvent. SetSkillLevel applies SkillLevel entries from levels cumulatively,
 * and each entry copies its timings, triggers and texts onto the skill; a negative level locks the
 * skill instead.
 */
using UnityEngine;
using System;
using Assets.Scripts.Base;

public abstract class JETDUnitSkill : MonoBehaviour
{
    public enum SkillType
    {
        ClickToActive,		//One click -> select -> second click sets active...
        CreateObject,		//activated -> select + placing object -> second click sets final
        Passive
    }

    private JETDActivationSkillSelectionButton _controller;
    [HideInInspector]
    public JETDActivationSkillSelectionButton controller 
    {
        get
        {
            return _controller;
        }
        // The handler runs before the field is stored, so during the callback _controller still
        // holds the previous controller and the new one arrives only as the argument.
        set
        {
            if (onControllerConnected != null)
            {
                onControllerConnected(this, value);
            }
            _controller = value;
        }
    }
    // Set in prefab instance
    public UISprite icon;
    public UISprite miniIndicator;
    public JELocalizeString lockedTitle;
    public JELocalizeString lockedDescription;
    public bool connectSkillWithUI = true;

    public Action<JETDUnitSkill, JETDActivationSkillSelectionButton> onControllerConnected;

 	public JETDUnit unitToControl;
	public virtual SkillType skillType
	{
		get
		{
			return SkillType.ClickToActive;
		}
	}
	
	
	
	
	public enum SkillState
	{
		Charged,
		EffectRunning, 
		Recharging
	};
	
	
	[HideInInspector]
	public virtual SkillLevel[] levels
	{
		get
		{
			return null;
		}
	}
	
	/// <summary>
	/// use rechargeTime value instead of local level variables
	/// </summary>
	[ShowOnly]
	public float rechargeTime = 5;
	/// <summary>
	/// use effectDuration value instead of local level variables
	/// </summary>
	[ShowOnly]
	public float effectDuration = 60;

    /// <summary>
    /// Zeroes both timings when the skill is locked; subclasses extend this to clear their own
    /// level values.
    /// </summary>
    public virtual void ResetValues()
    {
        rechargeTime = 0;
        effectDuration = 0;
    }
	
	/// <summary>
	/// Should be called from UI (if this skill is connected) [SkillUpgradeUIHandler(Skill)]
	/// </summary>
	/// <param name="lvl"></param>
	public void SetSkillLevel(int lvl)
	{
        if(lvl < 0)
        {
            locked = true;
            ResetValues();
            skillLocked.Trigger();
            if (lockedTitle != null)
            {
                localizedCurrentTitle = lockedTitle.GetText();
            }
            
            if (lockedDescription != null)
            {                
                localizedCurrentDesc = lockedDescription.GetText();
            }
            return;
        }
        locked = false;
		// ctr counts the entries already applied; for lvl 0 the loop breaks right after the first
		// Upgrade.
		int ctr = 0;
		foreach(var level in levels)
		{
			level.Upgrade(this);
			if(ctr == lvl)
			{
				break;
			}
			ctr++;
		}
	}
    [HideInInspector]
    public string localizedCurrentTitle;
    [HideInInspector]
    public string localizedCurrentDesc;
	
	
	protected SkillState cState;
	/// <summary>
	/// Seconds spent in the current state; BaseUpdate resets it on each transition.
	/// </summary>
	protected float cTime;
	
	
	/// <summary>
	/// Shared by all skills: the first recharging skill to update after this is set consumes it and
	/// clears it.
	/// </summary>
	public static bool refreshSkill = false;
	
	public OnTriggerInteraction onActivation;
	public OnTriggerInteraction onDeactivation;
    public OnTriggerInteraction skillLocked;
    [HideInInspector]
    public bool locked;

    public Action<JETDUnitSkill> skillReadyEvent;
    public Action<JETDUnitSkill> skillUsedEvent;

    /// <summary>
    /// activates the action
    /// </summary>
    /// <returns>true: can be followed up; false: action can be spend/possibly activated</returns>
    public virtual bool ActivateSKill()
	{

        if (cState == SkillState.Charged)
        {
			onActivation.Trigger();
            if (skillUsedEvent != null) skillUsedEvent(this);
            cState = SkillState.EffectRunning;
			JEBuilderMenu.Active.DestroyCurrentSelection(true);
			return true;
		}
		return false;
	}
	
	public virtual void Dragging(bool ok, Vector3 position)
	{
		
	}
	public virtual void DragCompleted(bool ok, Vector3 position)
	{
		
	}
	
	
	public virtual bool WorldClick(Vector3 position)
	{
		return false;
	}

    public virtual void LostFocus()
    {
    }



	/// <summary>
	/// Fires onDeactivation only in Recharging; BaseUpdate switches to Recharging before calling
	/// this, so a timed-out effect always reaches the trigger.
	/// </summary>
	public virtual bool DeActivateSkill()
	{
		if(cState == SkillState.Recharging)
		{
			onDeactivation.Trigger();
			return true;
		}
		return false;
	}		
	
	public SkillState CurrentState 
	{
		get
		{
			return cState;
		}
	}
	
	/// <summary>
	/// Fraction for UI display. During the effect it counts down: with effectDuration 60 and cTime
	/// 15 it gives 0.75. During recharge it counts up: with rechargeTime 5 and cTime 2 it gives
	/// 0.4. In Charged, or when the relevant duration is zero, it gives 0.
	/// </summary>
	public float clampedTimeLeft
	{
		get
		{
			switch(cState)
			{
			case SkillState.EffectRunning:
				if (effectDuration > 0) {
                    return 1 - (cTime / effectDuration);
                }
				break;
			case SkillState.Recharging:
				if (rechargeTime > 0) {
				    return cTime / rechargeTime;
	            }
				break;
			}
			return 0;
		}
	}
	
	[System.Serializable]
	public class SkillLevel
	{
		public int cost;

        public JELocalizeString title;
		public JELocalizeString description;

		/// <summary>
		/// (De-)Activates on upgradetowards. Can be used for upgrade tree as well.
		/// </summary>
		public GameObject[] activate;
		public GameObject[] deactivate;

		public OnTriggerInteraction onActivation;
		public OnTriggerInteraction onDeactivation;

		public OnTriggerInteraction onUpgrade;
		
        public float rechargeTime = 5;
        public float effectDuration = 60;

		/// <summary>
		/// Replaces the skill's onActivation and onDeactivation rather than adding to them, so the
		/// most recently applied level wins.
		/// </summary>
		public virtual void Upgrade(JETDUnitSkill skill)
		{
			foreach (var go in activate) {
				go.SetActive(true);
			}
			foreach (var go in deactivate) {
				go.SetActive(false);
			}
			skill.onActivation = onActivation;
			skill.onDeactivation = onDeactivation;
            skill.rechargeTime = rechargeTime;
            skill.effectDuration = effectDuration;
            
		    skill.localizedCurrentTitle = title.GetText();
		    skill.localizedCurrentDesc = description.GetText();
            onUpgrade.Trigger();
		}
	}

    /// <summary>
    /// Every enable restarts the skill as fully charged and announces it as ready.
    /// </summary>
    void OnEnable()
    {
        cState = SkillState.Charged;
        cTime = 0;
        if(skillReadyEvent != null) skillReadyEvent(this);
    }


	/// <summary>
	/// The comparisons are strict and cTime grows only after they run, so a transition happens on
	/// the first frame after cTime exceeds the duration. In Charged, cTime is pinned at 0.
	/// </summary>
	public void BaseUpdate()
	{
		switch(cState)
		{
		case SkillState.Charged:
			cTime = 0;
			return;
		case SkillState.EffectRunning:
			if(cTime > effectDuration) {
				cState = SkillState.Recharging;
				DeActivateSkill();
				cTime = 0;
				return;
			}
			break;
		case SkillState.Recharging:
			if(refreshSkill) 
			{
				// Setting cTime to exactly rechargeTime fails the strict check below, so the skill
				// becomes Charged on the next frame, after one more increment.
				cTime = rechargeTime;
				refreshSkill = false;
			}
			if(cTime > rechargeTime) {
				cState = SkillState.Charged;
				if(skillReadyEvent != null) skillReadyEvent(this);
				cTime = 0;
				return;
			}
			break;	
		}
		cTime += Time.deltaTime;
	}
    void Update()
    {
        BaseUpdate();
    }
}
