using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the game's system triggers: while enabled it is among the receivers, and it fires its
/// relay when the trigger it listens for is broadcast.
/// </summary>
public class JESystemTriggerReceiver : MonoBehaviour
{
    public static List<JESystemTriggerReceiver> receivers = new List<JESystemTriggerReceiver>();

    public JESystemTrigger.Triggers trigger;
    public OnTriggerInteraction relay;

    void OnEnable()
    {
        receivers.Add(this);
    }

    void OnDisable()
    {
        receivers.Remove(this);
    }

    /// <summary>The persistant flag is not kept: no receiver asks for it.</summary>
    public static void Trigger(JESystemTrigger.Triggers trigger, bool value)
    {
        foreach (JESystemTriggerReceiver receiver in receivers.ToArray())
            if (receiver != null && receiver.trigger == trigger)
                receiver.relay.Trigger();
    }
}
