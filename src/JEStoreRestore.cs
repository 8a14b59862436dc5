/*
 * Whenever enabled, triggers a store purchase restore, then disables itself again.
 */
using UnityEngine;

public class JEStoreRestore : MonoBehaviour {
    void OnEnable() {
        if (JESniperStoreController.Current != null) {
            JESniperStoreController.Current.RestoreClick(null, true);
        }
        gameObject.SetActive(false);
	}
}
