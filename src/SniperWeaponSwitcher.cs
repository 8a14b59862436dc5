/// <summary>
/// Remembers the weapon in hand when the scope changes weapon.
/// </summary>
public static class SniperWeaponSwitcher
{
    public static Weapon Current;

    public static void UpdateWeaponFactors(Weapon weapon)
    {
        Current = weapon;
    }
}
