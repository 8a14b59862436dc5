/*
 * Switches targets on and off when OnClick or OnTrigger runs, each either at once or after a
 * per-index delay in seconds. OnTrigger applies every undelayed entry right away. Update then
 * counts the remaining delays down with Time.deltaTime and fires each entry when its delay crosses
 * zero. How a target is switched depends on its type, checked in the order MonoBehaviour,
 * Collider, GameObject, Renderer, Rigidbody; for a Rigidbody, activating clears isKinematic.
 */
using UnityEngine;

public class EnableDisableButton : MonoBehaviour
{
    public Object[] activate;
    /// <summary>
    /// Seconds per activate index; a missing or non-positive entry means immediate. Delays are used
    /// up in place, so a second trigger fires everything at once.
    /// </summary>
    public float[] delayActivate;
    public Object[] deactivate;
    public float[] delayDeactivate;
    private bool triggered = false;

    public void OnClick()
    {
        OnTrigger();
    }

    public void OnTrigger()
    {
        triggered = true;

        for (int i = 0; i < activate.Length; i++)
        {
            ActivateAction(i);
        }
        for (int i = 0; i < deactivate.Length; i++)
        {
            DeActivateAction(i);
        }
    }

    void ActivateAction(int i)
    {
        if (activate.Length > i)
        {
            // Returns early while a delay remains; Update calls back here once the countdown
            // reaches zero, and then this check passes.
            if (delayActivate.Length > i && delayActivate[i] > 0)
            {
                return;
            }
            if (activate[i] is MonoBehaviour)
                (activate[i] as MonoBehaviour).enabled = true;
            else if (activate[i] is Collider)
                (activate[i] as Collider).enabled = true;
            else if (activate[i] is GameObject)
                (activate[i] as GameObject).SetActive(true);
            else if (activate[i] is Renderer)
                (activate[i] as Renderer).enabled = true;
            else if (activate[i] is Rigidbody) 
                (activate[i] as Rigidbody).isKinematic = false;
        }
    }

    void DeActivateAction(int i)
    {
        if (deactivate.Length > i)
        {
            if (delayDeactivate.Length > i && delayDeactivate[i] > 0)
            {
                return;
            }
            if (deactivate[i] is MonoBehaviour)
                (deactivate[i] as MonoBehaviour).enabled = false;
            else if (deactivate[i] is Collider)
                (deactivate[i] as Collider).enabled = false;
            else if (deactivate[i] is GameObject)
                (deactivate[i] as GameObject).SetActive(false);
            else if (deactivate[i] is Renderer)
                (deactivate[i] as Renderer).enabled = false;
            else if (deactivate[i] is Rigidbody) 
                (deactivate[i] as Rigidbody).isKinematic = true;
        }
    }

    void Update()
    {
        if (triggered)
        {
            for (int i = 0; i < delayActivate.Length; i++)
            {
                if (delayActivate[i] > 0)
                {
                    delayActivate[i] -= Time.deltaTime;
                    // With a delay of 0.5 and 60 frames per second, about 30 frames each subtract
                    // 1/60 before this fires.
                    if (delayActivate[i] <= 0)
                    {
                        ActivateAction(i); 
                    }
                }
            }
            for (int i = 0; i < delayDeactivate.Length; i++)
            {
                if (delayDeactivate[i] > 0)
                {
                    delayDeactivate[i] -= Time.deltaTime;
                    if (delayDeactivate[i] <= 0)
                    {
                        DeActivateAction(i); 
                    }
                }
            }
        }
    }
}
