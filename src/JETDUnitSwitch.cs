/*
 * On enable, applies an optional walk speed, a walk-clip override and an extra idle clip to the
 * unit, then disables itself. If the unit has not been enabled yet, it also subscribes to
 * onInitialized so the setup runs again once the unit is ready.
 */
using UnityEngine;

public class JETDUnitSwitch : MonoBehaviour {

    public JETDUnit unit;

    public AnimationClip forceWalkAnimation;
    public JETDUnit.AnimationClipTime idleClip;
    public float speed = 3f;

    void OnInit(JETDUnit unit)
    {
        // Unsubscribes first, so this handler fires at most once per subscription before the setup
        // reruns.
        unit.onInitialized -= OnInit;
        OnEnable();
    }

    void OnEnable()
    {        
        if (!unit.hasBeenEnabled)
        {
            unit.onInitialized += OnInit;
        }
        // A speed of zero or less keeps the unit's current walk speed.
        if (speed > 0)
        {
            unit.walkSpeed = speed;
        }        

        AnimationState state = null;
        if (forceWalkAnimation != null)
        {
            state = unit.GetComponent<Animation>()[forceWalkAnimation.name];
            if (state != null)
            {
                unit.TransitionManager.ChangeTransitionClip(Assets.Scripts.Base.AnimationTransition.Transitions.Walking, state);
            }            
        }

        if (idleClip != null && idleClip.clip != null)
        {
            unit.AddAnimationClipTime(idleClip, true);
        }

        enabled = false;
    }
}
