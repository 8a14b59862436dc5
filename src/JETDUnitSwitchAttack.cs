/*
 * Swaps a unit's attack system, with at most one switch active per unit at a time. OnEnable waits
 * until the unit is enabled and activated, queues itself if another switch is running, and skips
 * if the attack is already current. Otherwise it initializes newAttack, carries over the target
 * and callbacks, applies optional animations and becomes unit.activeSwitch with a countdown.
 * RunSwitch ends the switch when the countdown runs out. SwitchInstant applies the attack
 * immediately and ends the switch in one call.
 */
using UnityEngine;

public class JETDUnitSwitchAttack : MonoBehaviour
{
    public JETDUnit unit;
    public JETDUnitAttack newAttack;

    public float switchDuration = 1;
    public bool copyTargetFromPrevious = true;

    public OnTriggerInteraction onStartSwitch;

    public AnimationClip forceSwitchAnimation;

	public AnimationClip forceIdleAnimation;
	public AnimationClip forceWalkAnimation;

    float cDuration;


    void OnEnable()
    {
		// Deactivates until the unit is ready; Initalized reactivates the object, which runs this
		// method again.
		if(!unit.hasBeenEnabled || !unit.hasBeenActivated)
		{
			unit.onInitialized += Initalized;
			gameObject.SetActive(false);
			return;
		}                                 
        // Even the active switch itself lands here when re-enabled: it is added to the queue and
        // stays active, while any other switch is deactivated.
        if (unit.activeSwitch != null)
        {
            unit.switchQueue.Add(this);
            if (unit.activeSwitch != this)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        var prevAttack = unit.attackSystem;

        // Deactivates without firing onStartSwitch or touching animations.
        if (prevAttack == newAttack)
        {
            gameObject.SetActive(false);
            return;
        }
        
        onStartSwitch.Trigger();

        if (newAttack != null)
        {
            newAttack.unit = unit;
            // Memory is cleared before Initialize so the new attack starts fresh.
            newAttack.ResetMemory();
            newAttack.Initialize();
        }

        unit.attackSystem = newAttack;

        if (prevAttack != null && newAttack != null)
        {
            newAttack.CopyTarget(prevAttack);
            // Delegate equality compares target and method. The handler is therefore copied only
            // when it is something other than prevAttack's own TargetOutOfRange, so the new attack
            // keeps its default handler otherwise.
            if (prevAttack.OnTargetOutOfRange != new System.Action<Vector3, JETDUnit>(prevAttack.TargetOutOfRange))
            {                
                newAttack.OnTargetOutOfRange = prevAttack.OnTargetOutOfRange;
            }

            // Null callbacks and limits are not copied, so newAttack keeps whatever it already
            // has.
            if (prevAttack.OnTargetKilled != null)
            {                
                newAttack.OnTargetKilled = prevAttack.OnTargetKilled;
            }
            if (prevAttack.LimitingTargets != null)
            {
                newAttack.LimitingTargets = prevAttack.LimitingTargets;
            }
        }

        if (forceSwitchAnimation != null)
        {
            unit.TransitionManager.AddTransition(new Assets.Scripts.Base.AnimationTransition(
                Assets.Scripts.Base.AnimationTransition.Transitions.WeaponSwitch, 
                unit.GetComponent<Animation>()[forceSwitchAnimation.name], 
                switchDuration, 0.1f), true);
            unit.TransitionManager.TransitionToState(Assets.Scripts.Base.AnimationTransition.Transitions.WeaponSwitch);
        }        

		AnimationState state = null;
		if(forceWalkAnimation != null)
		{
			state = unit.GetComponent<Animation>()[forceWalkAnimation.name];
			if(state != null)
			{
				unit.TransitionManager.ChangeTransitionClip(Assets.Scripts.Base.AnimationTransition.Transitions.Walking, state);
			}
			
		}
		if(forceIdleAnimation != null)
		{
			state = unit.GetComponent<Animation>()[forceIdleAnimation.name];
			if(state != null)
			{
				unit.TransitionManager.ChangeTransitionClip(Assets.Scripts.Base.AnimationTransition.Transitions.Idle, state);
			}
		}

        UnityEngine.Debug.Log("Switch Started " + gameObject.name);

        cDuration = switchDuration;
        // Set last, so the early returns above never leave a half-started switch registered as
        // active.
        unit.activeSwitch = this;
    }

	public void Initalized(JETDUnit unit)
	{
		unit.onInitialized -= Initalized;
		gameObject.SetActive(true);
	}    

    /// <summary>
    /// Skips ResetMemory, target copying and the WeaponSwitch animation. The finally block fires
    /// onStartSwitch, clears activeSwitch and deactivates the object even if the setup throws.
    /// </summary>
    public void SwitchInstant()
    {
        try
        {
            if (newAttack != null)
            {
                newAttack.unit = unit;
                newAttack.Initialize();
            }

            unit.attackSystem = newAttack;
            AnimationState state = null;
            if (forceWalkAnimation != null)
            {
                state = unit.GetComponent<Animation>()[forceWalkAnimation.name];
                if (state != null)
                {
                    unit.TransitionManager.ChangeTransitionClip(Assets.Scripts.Base.AnimationTransition.Transitions.Walking, state);
                }

            }
            if (forceIdleAnimation != null)
            {
                state = unit.GetComponent<Animation>()[forceIdleAnimation.name];
                if (state != null)
                {
                    unit.TransitionManager.ChangeTransitionClip(Assets.Scripts.Base.AnimationTransition.Transitions.Idle, state);
                }
            }
        }
        finally
        {
            onStartSwitch.TriggerInstant();
            unit.activeSwitch = null;
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The check runs before the decrement, so deactivation happens on the call after the countdown
    /// reaches zero. With switchDuration 1 and steps of 0.5, the third call ends the switch.
    /// </summary>
    public void RunSwitch()
    {
        if (cDuration <= 0)
        {
            unit.activeSwitch = null;
            this.gameObject.SetActive(false);
        }
        cDuration -= Time.deltaTime;
    }
}
