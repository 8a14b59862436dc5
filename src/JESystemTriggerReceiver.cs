using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passes the game's system triggers to the receivers: each receiver's object gets the message
/// OnSystemTrigger with the trigger.
/// </summary>
public static class JESystemTriggerReceiver
{
    public static List<MonoBehaviour> receivers = new List<MonoBehaviour>();

    /// <summary>The persistant flag is not kept: no receiver asks for it.</summary>
    public static void Trigger(JESystemTrigger.Triggers trigger, bool value)
    {
        foreach (MonoBehaviour receiver in receivers.ToArray())
            if (receiver != null)
                receiver.gameObject.SendMessage("OnSystemTrigger", trigger);
    }
}
