using UnityEngine;

/// <summary>
/// One level of a weapon part for sale: its cost and the stats it adds to the weapon.
/// </summary>
public class JESniperWeaponParts : MonoBehaviour
{
    public enum PartNames
    {
        None,
        Barrel,
        Scope,
        Magazine,
        Stock,
    }

    public PartNames part;
    public int cost;
    public JESniperWeaponAttackInfo.Info stats = new JESniperWeaponAttackInfo.Info();
}
