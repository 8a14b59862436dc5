/*
 * Passive skill that hooks into its unit instead of being clicked. In OnEnable an Evade skill
 * subscribes to the unit's health OnConfirmDamage, and a CriticalStrike skill installs itself as
 * the unit's attackEvent. HeroDied removes these hooks on death or disable. Each hook rolls
 * against probability and respects a cooldown held in lastEventTime. On success it fires onEvent
 * and shows displayEventText through the JETextDisplay on the same object. PassiveSkillLevel
 * carries the chance and critical-strike parameters that the level system copies onto the skill.
 */
using UnityEngine;
using System;
using Assets.Scripts.GUI.NGUI;

public class JETDUnitSkillPassive : JETDUnitSkill
{
    public JETDUnit unit;
    public PassiveSkill subType;

    public override SkillType skillType
    {
        get
        {
            return SkillType.CreateObject;
        }
    }
    
    public enum PassiveSkill
    {
        None,
        CriticalStrike,
        Evade
    }

    [Serializable]
    public class PassiveSkillLevel : SkillLevel
    {

        [Range(0,1)]
        public float probability;
        public string displayEventText;
        public OnTriggerInteraction onEvent;

        [Tooltip("Use none if it should not be changed")]
        public Globals.DamageType criticalStrikeDamageType;
        public float criticalStrikeDamageFactor = 1.5f;
        public float criticalStrikeDamageAddition = 100f;

        /// <summary>
        /// The cast assumes the skill is a JETDUnitSkillPassive. onEvent is copied only when the
        /// level sets one, so a level without it keeps the handler from an earlier level.
        /// </summary>
        public override void Upgrade(JETDUnitSkill skill)
        {
            base.Upgrade(skill);
            var passiveSkill = skill as JETDUnitSkillPassive;
            passiveSkill.probability = probability;
            passiveSkill.displayEventText = displayEventText;
            passiveSkill.criticalStrikeDamageFactor = criticalStrikeDamageFactor;
            passiveSkill.criticalStrikeDamageAddition = criticalStrikeDamageAddition;
            passiveSkill.criticalStrikeDamageType = criticalStrikeDamageType;
            if (onEvent != null)
            {                
                passiveSkill.onEvent = onEvent;
            }
        }
    }

    /// <summary>
    /// After locking, a factor of 1 with an addition of 0 makes a critical strike leave the damage
    /// amount unchanged.
    /// </summary>
    public override void ResetValues()
    {
        base.ResetValues();
        probability = 0;
        displayEventText = string.Empty;
        criticalStrikeDamageFactor = 1f;
        criticalStrikeDamageAddition = 0f;
        criticalStrikeDamageType = Globals.DamageType.None;
        
    }
    public override SkillLevel[] levels
    {
        get
        {
            return passivelevels;
        }
    }
    
    
    /// <summary>
    /// Cooldown in seconds that is loaded into lastEventTime after each event.
    /// </summary>
    public float maximumFrequency;

    /// <summary>
    /// Remaining cooldown: Update decreases it every frame, and events are allowed only once it is
    /// zero or below.
    /// </summary>
    [NonSerialized]
    float lastEventTime;

    /// <summary>
    /// use probability value instead of local level variables
    /// </summary>
    public float probability;

    public JETextDisplay eventText;
    public Color textColor;
    public float textTimeout = 1f;
    /// <summary>
    /// use displayEventText value instead of local level variables
    /// </summary>
    public string displayEventText;
    public OnTriggerInteraction onEvent;
    
    public bool reactOnDamageOverTime;

    public Globals.DamageType criticalStrikeDamageType;
    public float criticalStrikeDamageFactor = 1.5f;
    public float criticalStrikeDamageAddition = 100f;

    public PassiveSkillLevel[] passivelevels;
    
    private bool clicked;
    /// <summary>
    /// Throttles the evade HUD text to at most once per half second, separately from the event
    /// cooldown.
    /// </summary>
    DateTime lastTime = DateTime.Now;
    

    void OnEnable()
    {
        if (subType == PassiveSkill.Evade)
        {
            unit.GetHealth().OnConfirmDamage += DamageConfirmEvent;            
        }
        else if (subType == PassiveSkill.CriticalStrike)
        {
            // Plain assignment, so this replaces any attackEvent handler the unit already had.
            unit.attackEvent = UpdateAttack;
        }
        eventText = GetComponent<JETextDisplay>();
        unit.OnDeathEvent += HeroDied;
        onActivation.Trigger();
    }


    /// <summary>
    /// A strike needs positive damage, a passing roll and an expired cooldown. With damage 200,
    /// factor 1.5 and addition 100, the result is 200*1.5+100 = 400. The damage type is switched
    /// only when criticalStrikeDamageType is not None. Otherwise both outputs pass the input
    /// through.
    /// </summary>
    private void UpdateAttack(Globals.DamageType damageIn, float damageAmount, out Globals.DamageType damageOut, out float damageAmountOut)
    {
        if (damageAmount > 0 &&
            UnityEngine.Random.Range(0, 1f) <= probability &&
            lastEventTime <= 0)
        {
            if (criticalStrikeDamageType != Globals.DamageType.None)
            {
                damageOut = criticalStrikeDamageType;
            }
            else
            {
                damageOut = damageIn;
            }
            damageAmountOut = damageAmount * criticalStrikeDamageFactor + criticalStrikeDamageAddition;
            lastEventTime = maximumFrequency;
            onEvent.Trigger();
            eventText.hudText.Add(displayEventText, textColor, textTimeout);
        }
        else
        {
            damageOut = damageIn;
            damageAmountOut = damageAmount;
        }
    }

    /// <summary>
    /// Returns false when the evade fires and true otherwise. Damage over time returns true without
    /// a roll unless reactOnDamageOverTime is set.
    /// </summary>
    private bool DamageConfirmEvent(DamageObject damage, bool damageOverTime)
    {
        if (!reactOnDamageOverTime && damageOverTime)
        {
            return true;
        }
        if (UnityEngine.Random.Range(0, 1f) <= probability &&
            lastEventTime <= 0)
        {
            onEvent.Trigger();
            lastEventTime = maximumFrequency;
            // The event and cooldown still apply when the text is skipped for a missing display,
            // zero damage or the half-second throttle.
            if(eventText != null && eventText.hudText != null && damage.damage > 0 && DateTime.Now >= lastTime)
            {
                eventText.hudText.Add(displayEventText, textColor, textTimeout);
                lastTime = DateTime.Now.AddSeconds(.5);
            }
            return false;
        }
        return true;
    }

    void OnDisable()
    {
        HeroDied();
    }


    /// <summary>
    /// Runs both from the death event and from OnDisable, so it can run twice. It resets the
    /// cooldown so a re-enabled skill can fire at once.
    /// </summary>
    void HeroDied()
    {
        lastEventTime = 0f;
        if(unit != null)
        unit.OnDeathEvent -= HeroDied;
        if (subType == PassiveSkill.Evade)
        {
            unit.GetHealth().OnConfirmDamage -= DamageConfirmEvent;
        }
        else if (subType == PassiveSkill.CriticalStrike)
        {
            unit.attackEvent -= UpdateAttack;
        }
        onDeactivation.Trigger();
    }

    /// <summary>
    /// Toggles instead of using the charge cycle. The first click opens the controller's confirm
    /// dialog and returns true; the next click returns false. LostFocus and DeActivateSkill also
    /// clear the flag.
    /// </summary>
    public override bool ActivateSKill()
	{
        clicked = !clicked;
        if (clicked)
        {
            controller.skillButton.TriggerConfirmDialog();
        }
        return clicked;
	}
    public override void LostFocus()
    {
        clicked = false;
    }
    
    public override bool DeActivateSkill()
	{
        clicked = false;
        return base.DeActivateSkill();
		
	}
	
	void Update()
	{
	    lastEventTime -= Time.deltaTime;
        // Forcing EffectRunning with cTime 0 every frame keeps BaseUpdate from leaving that state
        // while effectDuration is zero or more, so the base charge cycle never runs for passives.
        cState = SkillState.EffectRunning;
        cTime=0;
	    BaseUpdate();
	}
	


}
