/*
 * Applies repeating damage to the health component found on this object. Each time the accumulated
 * time passes tickDelta, a short delayed hit is armed and damagePerTick is scaled. Update counts
 * that delay down and deals the hit when it runs out. The object deactivates itself once
 * activeTime drops below zero.
 */
using UnityEngine;

public class DamageOverTime : MonoBehaviour {
	public GameObject enableOnce = null;
	public GameObject enablePerTick = null;

	public float damagePerTick = 10f;
	public float delayTickDamage = 0.5f;
	public float factorChangePerTick = 1f;
	public float tickDelta = 1f;
	public float activeTime = 100f;
	public bool tickAfterDeath = true;

	private float cCurrentTimeChange = 0f;
	private float cDelayTickDamage = 0f;
	private HealthBase health;

	private void Start () 
    {
        Globals.GetHealthOnObject(gameObject, out health);

		if (enableOnce != null) enableOnce.SetActive(true);
	}
	
	// Update is called once per frame
	void Update () 
    {
		cCurrentTimeChange += Time.deltaTime;
		activeTime -= Time.deltaTime;
		if (activeTime < 0f)
		{
			gameObject.SetActive(false);
		}
		if (enablePerTick != null) enablePerTick.SetActive(true);
		if (cCurrentTimeChange > tickDelta)
		{
			cCurrentTimeChange -= tickDelta;
			if (health != null)
			{
				// The delay is clamped to at least 0.01 so the countdown below is always armed.
				// With the default 0.5, the hit lands half a second after the tick.
				cDelayTickDamage = Mathf.Max(0.01f, delayTickDamage);
				// Scaling compounds before each hit. With factor 1.5 and damage 10, successive
				// hits deal 15, 22.5 and 33.75.
				damagePerTick *= factorChangePerTick;
			}
		}

		if (cDelayTickDamage > 0f)
		{
			cDelayTickDamage -= Time.deltaTime;
			if (cDelayTickDamage <= 0f &&  health != null)
			{
				health.DoDamage(damagePerTick, Globals.DamageType.Normal, false);
			}
		}
	}
}
