using UnityEngine;

/// <summary>
/// A weapon's button on the HUD.
/// </summary>
public class JEGUIWeaponBinder : MonoBehaviour
{
}
