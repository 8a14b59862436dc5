using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The HUD's list of targets still to kill; the count label follows it, and onAllRemoved fires
/// when the last one goes.
/// </summary>
public class SniperHUDTargets : MonoBehaviour
{
    public UILabel countLabel;
    public OnTriggerInteraction onAllRemoved;
    public readonly List<SniperHUDTargetObject> targets = new List<SniperHUDTargetObject>();

    public void AddTarget(SniperHUDTargetObject target)
    {
        if (!targets.Contains(target))
            targets.Add(target);
        countLabel.SafeSetText(targets.Count.ToString());
    }

    public void RemoveTarget(SniperHUDTargetObject target)
    {
        if (!targets.Remove(target))
            return;
        countLabel.SafeSetText(targets.Count.ToString());
        if (targets.Count == 0)
            onAllRemoved.Trigger();
    }
}
