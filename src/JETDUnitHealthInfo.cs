/*
 * Holds an additive health bonus and a health multiplier that defaults to 1.
 */
using UnityEngine;

public class JETDUnitHealthInfo : MonoBehaviour {
	public float additionalHealth;
	public float factorHealth = 1f;

	void Start () {
	
	}
	
	void Update () {
	
	}
}
