/*
 * Fires onDamage whenever connectedHealth raises OnDamageEvent, subscribed only while enabled;
 * disableAfterTriggered makes it unsubscribe after the first hit.
 */
using UnityEngine;

public class HealthListener : MonoBehaviour
{
	public HealthBase connectedHealth;
	
	public OnTriggerInteraction onDamage;
	
	public bool disableAfterTriggered = false;
	
	void OnEnable()
	{
		connectedHealth.OnDamageEvent += OnDamage;
	}
	
	void OnDisable()
	{
		connectedHealth.OnDamageEvent -= OnDamage;
	}
	
	void OnDamage()
	{
		onDamage.Trigger();
		
		if(disableAfterTriggered)
		{
			enabled=false;
		}
	}
}
