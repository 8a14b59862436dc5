/*
 * Waits until this object's ParticleSystem has no live particles, then passes the recycle target
 * to OnFinished, or destroys that target if no callback is set.
 */
using UnityEngine;
using static ActionBase;
using System;

public class EffectFinished : MonoBehaviour {
    public NotificationFull OnFinished;
	[Header("If null it will be set to current object")]
	public GameObject recycleObject;
	[NonSerialized]
	private bool callingFinish = false;

	void Start () {
	    if (recycleObject == null) {
	        recycleObject = gameObject;
		}
	}
	
	// Update is called once per frame
	void Update () {
	    if (!GetComponent<ParticleSystem>().IsAlive()) {
	        if (OnFinished == null) {
				Destroy(recycleObject);
	        } else {
	            // The flag stops OnDisable from invoking the callback a second time if the
	            // callback disables this object.
	            callingFinish = true;
				OnFinished(recycleObject);
	            callingFinish = false;
	        }
		}
	}

    void OnDisable() {
        if (OnFinished != null && !callingFinish) {
            OnFinished(recycleObject);
        }
    }
}
