using Assets.Scripts.System.Security;
using UnityEngine;

/// <summary>
/// The weapon menu of the scene, reachable through manager once it wakes. A weapon bought is a
/// saved flag per weapon.
/// </summary>
public class JEWeaponMenuManager : MonoBehaviour
{
	public static JEWeaponMenuManager manager;

	const string identifierBuy = "weaponBought";

	void Awake()
	{
		manager = this;
	}

	/// <summary>
	/// Shows the front menu's weapon info again, e.g. after an offer ends. None of the front menu's
	/// parts is joined yet, so there is nothing to show.
	/// </summary>
	public void SetFrontMenuInfo()
	{
	}

	public static bool WeaponBought(GlobalStatistics.JEWeapon.Weapons weapon)
	{
		return JEDataAccess.GetBool(identifierBuy + (int)weapon, false);
	}
}
