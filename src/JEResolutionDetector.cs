/*
 * On each enable, fires ipadResolutionDetected when JESystemSettings.isIpad is set, then disables
 * itself.
 */
using UnityEngine;

public class JEResolutionDetector : MonoBehaviour {
    public OnTriggerInteraction ipadResolutionDetected;
    
	void OnEnable() {
        if (JESystemSettings.isIpad)
            ipadResolutionDetected.Trigger();
        this.enabled = false;
	}
}
