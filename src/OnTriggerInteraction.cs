using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's event relay. When it fires, each entry of the activate list is switched on after
/// its time (a GameObject is activated, a Behaviour enabled); a reset switches them off again the
/// same way. The instant forms ignore the times. actionTrigger names the kinds of damage that
/// fire it, for the callers that check.
/// </summary>
public class OnTriggerInteraction : JEOnTriggerInteraction
{
    public List<Globals.DamageType> actionTrigger = new List<Globals.DamageType>();

    /// <summary>Whether it has fired and not been reset since.</summary>
    public bool triggered { get; private set; }

    bool pendingState;
    float elapsed = -1f;

    public void OnTrigger()
    {
        OnTrigger(false);
    }

    public void OnTrigger(bool instant)
    {
        Run(true, instant);
    }

    public void ResetTrigger()
    {
        Run(false, false);
    }

    public void ResetTriggerInstant()
    {
        Run(false, true);
    }

    public override void ResetMemory()
    {
        elapsed = -1f;
        triggered = false;
    }

    void Run(bool state, bool instant)
    {
        triggered = state;
        pendingState = state;
        elapsed = 0f;
        Apply(instant ? float.MaxValue : 0f);
    }

    void Update()
    {
        if (elapsed < 0f) return;
        elapsed += Time.deltaTime;
        Apply(elapsed);
    }

    /// <summary>Switches the entries whose time has come; the run ends once all are switched.</summary>
    void Apply(float time)
    {
        bool done = true;
        foreach (JETrigger entry in activate)
        {
            if (entry == null) continue;
            if (entry.time > time) { done = false; continue; }
            if (entry.triggerObject is GameObject go) go.SetActive(pendingState);
            else if (entry.triggerObject is Behaviour b) b.enabled = pendingState;
        }
        if (done) elapsed = -1f;
    }
}
