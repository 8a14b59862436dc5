/*
 * Stacks attack, defence and movement stats for towers and turrets. Each component adds its own
 * base values and factors, but only while its object is active. It then adds the totals from its
 * additionals list, and each of those adds its own additionals in the same way. The Calculate
 * methods combine a caller's value with these totals. Enabling or disabling the object flips
 * objectActive and re-initializes the linked unit and turrets. OnValidate runs in the editor and
 * links the unit and turrets to every additional.
 */
using System.Collections.Generic;
using UnityEngine;

// Used on towers and turrets
public class JETDUnitAttackInfo : MonoBehaviour {
	public List<Turret> turrets;
	public JETDUnit unit;
	public List<JETDUnitAttackInfo> additionals = new List<JETDUnitAttackInfo>();
	public bool findAndAddAllAttackInfosInChildren = false;
	public float baseDamage;
	public float baseDamageFactor;
	public float baseTimeBetweenAttacks;
	public float baseTimeBetweenAttacksFactor;
	public float baseRange;
	public float baseRangeFactor;

	/// <summary>
	/// The walk value doubles as turn speed for turrets.
	/// </summary>
	[Tooltip("Used as the turnspeed on turrets")]
	public float baseWalkSpeed;
	public float baseWalkSpeedFactor;

	public float baseHealth;
	public float baseHealthFactor;

	/// <summary>
	/// Only active components add their values. When a component is inactive its base values and
	/// factors count as zero, but its additionals are still summed.
	/// </summary>
	[ShowOnly]
	public bool objectActive = false;
	
	/// <summary>
	/// Re-initializes the unit and each listed turret. Null turrets are logged and skipped, so one
	/// bad entry does not stop the others.
	/// </summary>
	public void ValuesUpdated () {
		if (unit != null) {
			unit.Initialize();
		}
		
		if (turrets != null && turrets.Count > 0) {
			foreach (Turret turret in turrets) {
				if (turret == null) {
					Debug.LogError("Turret is null on " + gameObject.name);
					continue;	
				}
				
				turret.Initialize();	
			}
		}
	}
	
	void OnEnable () {
		// The flag is set before ValuesUpdated, so any Sum call made during those Initialize calls
		// already sees the new state.
		objectActive = true;
		ValuesUpdated();
	}
	
	void OnDisable () {
		objectActive = false;
		ValuesUpdated();
	}
	
	/// <summary>
	/// Sets every factor to 1. That is the neutral multiplier when this component's factor is the
	/// only one in the sum.
	/// </summary>
	void ResetFactors () {
		baseDamageFactor = 1f;
		baseTimeBetweenAttacksFactor = 1f;
		baseRangeFactor = 1f;
		baseWalkSpeedFactor = 1f;
		baseHealthFactor = 1f;	
	}
	
	void OnValidate () {
		// Fills in a JETDUnit from the same GameObject if none is assigned.
		if (unit == null && GetComponent<JETDUnit>() != null) {
			unit = GetComponent<JETDUnit>();	
		}
		
		// Works as a one-shot editor button. It gathers every JETDUnitAttackInfo in the children,
		// inactive ones included. Components on this same GameObject are skipped, and so are ones
		// already listed. The flag is then cleared so the scan does not repeat.
		if (findAndAddAllAttackInfosInChildren) {
			JETDUnitAttackInfo[] allComponents = gameObject.GetComponentsInChildren<JETDUnitAttackInfo>(true);
			foreach (JETDUnitAttackInfo currentAttackInfo in allComponents) {
				if (!additionals.Contains(currentAttackInfo) && currentAttackInfo.gameObject != gameObject) {
					additionals.Add(currentAttackInfo);
				}
			}

			findAndAddAllAttackInfosInChildren = false;
		}

		// Each additional is given this component's unit and this component's turrets, without
		// duplicates. Factors reset to 1 whenever the unit or a turret refers back to this
		// component.
		foreach (JETDUnitAttackInfo additional in additionals) {
			if (additional == null) {
				continue;	
			}
			
			additional.unit = unit;
			
			if (unit != null && unit.attackInfo == this) {
				ResetFactors();	
			}
			
			if (additional.turrets != null) {
				foreach (Turret turret in turrets) {
					if (turret == null) {
						continue;	
					}
					
					if (turret.attackInfo == this) {
						ResetFactors();	
					}
					
					if (!additional.turrets.Contains(turret)) {
						additional.turrets.Add(turret);	
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Adds this component's damage and factor to the results of every active, non-null additional.
	/// The additionals are summed recursively, and a direct self-entry is skipped.
	/// </summary>
	public void SumDamageAndFactor (out float totalDamage, out float totalFactor) {
		if (objectActive) {
			totalFactor = baseDamageFactor;
			totalDamage = baseDamage;
		} else {
			totalFactor = 0;
			totalDamage = 0;
		}
		
		foreach (JETDUnitAttackInfo info in additionals) {
			if (info != null && info.objectActive && info != this) {
				float additionalFactor = 0, additionalDamage = 0;
				info.SumDamageAndFactor(out additionalDamage, out additionalFactor);

				totalDamage += additionalDamage;
				totalFactor += additionalFactor;
			}
		}
	}
	
	/// <summary>
	/// For example, take base damage 10 with factor 1, plus one active additional with damage 5 and
	/// factor 0.5. Then CalculateDamage(20) gives (20 + 15) * 1.5 = 52.5. This factor is not
	/// clamped at zero.
	/// </summary>
	public float CalculateDamage (float inDamage) {
		float totalDamage = 0, totalFactor = 0;
		SumDamageAndFactor(out totalDamage, out totalFactor);
		
		return (inDamage + totalDamage) * totalFactor;
	}
	
	public void SumTimeBetweenAttacksAndFactor (out float totalTimeBetweenAttacks, out float totalFactor) {
		if (objectActive) {
			totalFactor = baseTimeBetweenAttacksFactor;
			totalTimeBetweenAttacks = baseTimeBetweenAttacks;
		} else {
			totalFactor = 0;
			totalTimeBetweenAttacks = 0;
		}
		
		foreach (JETDUnitAttackInfo info in additionals) {
			if (info != null && info.objectActive && info != this) {
				float additionalFactor = 0, additionalTimeBetweenAttacks = 0;
				info.SumTimeBetweenAttacksAndFactor(out additionalTimeBetweenAttacks, out additionalFactor);
				
				totalTimeBetweenAttacks += additionalTimeBetweenAttacks;
				totalFactor += additionalFactor;
			}
		}
	}
	
	public float CalculateTimeBetweenAttacks (float inTimeBetweenAttacks) {
		float totalTimeBetweenAttacks = 0, totalFactor = 0;
		SumTimeBetweenAttacksAndFactor(out totalTimeBetweenAttacks, out totalFactor);
		
		// A negative summed factor is clamped to 0, so the result becomes 0.
		return (inTimeBetweenAttacks + totalTimeBetweenAttacks) * Mathf.Max(totalFactor, 0f);
	}
	
	public void SumRangeAndFactor (out float totalRange, out float totalFactor) {
		if (objectActive) {
			totalFactor = baseRangeFactor;
			totalRange = baseRange;
		} else {
			totalFactor = 0;
			totalRange = 0;
		}
		
		foreach (JETDUnitAttackInfo info in additionals) {
			if (info != null && info.objectActive && info != this) {
				float additionalFactor = 0, additionalRange = 0;
				info.SumRangeAndFactor(out additionalRange, out additionalFactor);
				
				totalRange += additionalRange;
				totalFactor += additionalFactor;
			}
		}
	}
	
	public float CalculateRange (float inRange) {
		float totalRange = 0, totalFactor = 0;
		SumRangeAndFactor(out totalRange, out totalFactor);
		
		return (inRange + totalRange) * Mathf.Max(totalFactor, 0f);
	}
	
	public void SumHealthAndFactor (out float totalHealth, out float totalFactor) {
		if (objectActive) {
			totalFactor = baseHealthFactor;
			totalHealth = baseHealth;
		} else {
			totalFactor = 0;
			totalHealth = 0;
		}
		
		foreach (JETDUnitAttackInfo info in additionals) {
			if (info != null && info.objectActive && info != this) {
				float additionalFactor = 0, additionalHealth = 0;
				info.SumHealthAndFactor(out additionalHealth, out additionalFactor);
				
				totalHealth += additionalHealth;
				totalFactor += additionalFactor;
			}
		}
	}
	
	/// <summary>
	/// The result is at least 1. If everything is inactive, the factor is 0 and the health comes
	/// out as 1 rather than 0.
	/// </summary>
	public float CalculateHealth (float inHealth) {
		float totalHealth = 0, totalFactor = 0;
		SumHealthAndFactor(out totalHealth, out totalFactor);
		
		return Mathf.Max(1f, (inHealth + totalHealth) * Mathf.Max(totalFactor, 0f));
	}
	
	public void SumWalkAndFactor (out float totalWalk, out float totalFactor) {
		if (objectActive) {
			totalFactor = baseWalkSpeedFactor;
			totalWalk = baseWalkSpeed;
		} else {
			totalFactor = 0;
			totalWalk = 0;	
		}

		foreach (JETDUnitAttackInfo info in additionals) {
			if (info != null && info.objectActive && info != this) {
				float additionalFactor = 0, additionalWalk = 0;
				info.SumWalkAndFactor(out additionalWalk, out additionalFactor);
				
				totalWalk += additionalWalk;
				totalFactor += additionalFactor;
			}
		}
	}
	
	public float CalculateWalk (float inWalkSpeed) {
		float totalWalk = 0, totalFactor = 0;
		SumWalkAndFactor(out totalWalk, out totalFactor);
	
		return (inWalkSpeed + totalWalk) * Mathf.Max(totalFactor, 0f);
	}
}
