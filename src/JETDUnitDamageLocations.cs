/*
 * Maps damage types to places on a unit and maps hit colliders back to damage types; OnValidate
 * links this component to the HealthBase on the same object.
 */
using UnityEngine;
using System.Collections.Generic;


public class JETDUnitDamageLocations : MonoBehaviour
{
	[System.Serializable]
	public class Location
	{
		public GameObject place;
		public Globals.DamageType damageType;
		[Header("Sniper game only")]
		public Collider collider;
	}

	public GameObject defaultLocation;
	public List<Location> locations = new List<Location>();

	/// <summary>
	/// Returns the damage type of the first location whose collider's object is the hit object;
	/// otherwise it returns false with DamageType.None.
	/// </summary>
	public bool FindHitZone (GameObject hit, out Globals.DamageType dt)
	{
		dt = Globals.DamageType.None;
		foreach (Location l in locations)
		{
			if (l.collider.gameObject == hit)
			{
				dt = l.damageType;
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The first location with a matching damage type wins; if none matches, defaultLocation is
	/// returned, which may itself be null.
	/// </summary>
	public GameObject FindLocation (Globals.DamageType dt)
	{
		foreach (Location l in locations)
		{
			if (l.damageType == dt)
			{
				return l.place;
			}
		}

		return defaultLocation;
	}

	void OnValidate ()
	{
		HealthBase hb = gameObject.GetComponent<HealthBase>();
		if (hb != null)
		{
			hb.locations = this;
		}
	}
}
