using UnityEngine;

/// <summary>
/// A weapon add-on that switches the weapon in and out of touch zoom: its button, or the zoom
/// slider pushed up or back to 0, toggles the owner's touch zoom and fires onSwitch.
/// </summary>
public class JEWeaponHandgunTriggers : SniperWeapon.AWeaponTrigger
{
    public ButtonClicked switchButton;
    public OnTriggerInteraction onSwitch;

    void Start()
    {
        switchButton.SafeBindButtonClicked(NotificationStatus);
    }

    public void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        owner.enableTouchZoom = !owner.enableTouchZoom;
        onSwitch.Trigger();
    }

    public override void WeaponFired(bool followCam)
    {
    }

    public override void WeaponReloadStarted()
    {
    }

    public override void WeaponReloadEnded()
    {
    }

    public override void FireButtonPressed()
    {
    }

    public override void FireButtonReleased()
    {
    }

    public override void WeaponActive()
    {
    }

    public override void WeaponInActive()
    {
    }
}
