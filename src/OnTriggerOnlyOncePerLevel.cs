using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Link this to an OnTriggerInteraction object and if the run level is revisted, 
/// the OnTriggerInteraction will not be re-triggered.
/// </summary>
public class OnTriggerOnlyOncePerLevel : MonoBehaviour
{
    [Header("Identifier")]
    public JETag.JETagSimple identifier;
    public OnTriggerInteraction action;

    /// <summary>
    /// Cache which level triggers have been run. When the specified run level is re-visited, we can prevent the trigger from being fired again.
    /// </summary>
    public static Dictionary<int, OnTriggerOnlyOncePerLevel> runLevelTriggers = new Dictionary<int, OnTriggerOnlyOncePerLevel>();
    
    void OnEnable()
    {
        OnTriggerOnlyOncePerLevel val;
        // The static dictionary outlives this component, so the first instance enabled for a given
        // idx claims it; later enables, including from other instances sharing that idx, never
        // trigger again.
        if (!runLevelTriggers.TryGetValue(identifier.idx, out val))
        {
            // Register before triggering, so the claim stands even if Trigger re-enables this
            // object.
            runLevelTriggers.Add(identifier.idx, this);
            action.Trigger();
        }
    }
}
