using UnityEngine;

/// <summary>
/// An item used up at once, such as a grenade thrown: Consume switches its object on and fires
/// onConsumed; it refuses while the last one is still in use.
/// </summary>
public class JEConsumeItem : MonoBehaviour
{
    public GameObject effect;
    public OnTriggerInteraction onConsumed;

    public bool Consume()
    {
        if (effect != null && effect.activeSelf)
            return false;
        if (effect != null)
            effect.SetActive(true);
        onConsumed.Trigger();
        return true;
    }
}
