using UnityEngine;

/// <summary>
/// A weapon add-on that switches to the handgun: its button (or the zoom leaving the scope) fires
/// onSwitch; it tells the weapon's events through its triggers.
/// </summary>
public class JEWeaponHandgunTriggers : SniperWeapon.AWeaponTrigger
{
    public ButtonClicked switchButton;
    public OnTriggerInteraction onSwitch;
    public OnTriggerInteraction onFired;
    public OnTriggerInteraction onReloadStarted;
    public OnTriggerInteraction onReloadEnded;

    void Start()
    {
        switchButton.SafeBindButtonClicked(NotificationStatus);
    }

    public void NotificationStatus(ButtonClicked sender, bool Clicked)
    {
        onSwitch.Trigger();
    }

    public override void WeaponFired(bool followCam)
    {
        onFired.Trigger();
    }

    public override void WeaponReloadStarted()
    {
        onReloadStarted.Trigger();
    }

    public override void WeaponReloadEnded()
    {
        onReloadEnded.Trigger();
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
