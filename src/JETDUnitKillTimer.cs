/*
 * Counts down timeAlive each unpaused frame, restarting whenever the object is enabled. When time
 * runs out, the object's action handles death and its health is forced dead with deathType. An
 * object without an action is simply deactivated.
 */
using UnityEngine;

public class JETDUnitKillTimer : MonoBehaviour {
	public float timeAlive = 1f;
	private float timeLeft;
	public Globals.DamageType deathType = Globals.DamageType.DontRegister;

	void OnEnable () {
		Setup(timeAlive);
	}

	public void Setup (float timeAlive) {
		this.timeLeft = timeAlive;
	}
	
	void Update () {
		if (JEEnginePause.SystemPaused) {
			return;
		}

		if (timeLeft > 0) {
			timeLeft -= Time.deltaTime;
			// The check happens only once, because timeLeft is then no longer positive.
			if (timeLeft <= 0) {
				
				GameObject target = gameObject;
					ActionBase action;
					if (target.GetActionOnObject(out action)) {
						action.SetDeathType(deathType);
						action.OnDeath(0f);	
						
						HealthBase health;
						if (target.GetHealthOnObject(out health)) {
							health.ForceDead(deathType);
						}
					} else {
						target.SetActive(false);
					}
			}
		}
	}
}
