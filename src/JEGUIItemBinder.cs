using UnityEngine;

/// <summary>
/// An item's button on the HUD: onConsumed fires when one is used, onEmpty when none are left.
/// </summary>
public class JEGUIItemBinder : MonoBehaviour
{
    public OnTriggerInteraction onConsumed;
    public OnTriggerInteraction onEmpty;
}
