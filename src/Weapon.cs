using Assets.Scripts.Base;
using UnityEngine;

/// <summary>
/// A weapon's stats and its clip. A shot takes a bullet from the clip and waits the fire pause
/// before the next; a reload fills the clip once its reload time has passed. The hit effects of
/// the surfaces registered under it go with its shots.
/// </summary>
public class Weapon : MonoBehaviour
{
    public enum FireType
    {
        Single,
        Automatic,
    }

    public FireType fireMode;
    public Globals.AttackType attackType = Globals.AttackType.Ranged;
    public float damage = 10f;
    public float DamageFactor = 1f;
    public float PiercingAbility = 1f;
    public int bulletsFiredPerShot = 1;
    public int bulletsInMag = 5;
    /// <summary>The clip's size; 0 takes the bullets it holds at its first frame, once SniperWeapon.Start has loaded its stats.</summary>
    public int maxBulletsInMag;
    public float firePauseTime = 0.5f;
    public float reloadTime = 1f;
    public float magazineReload = 2f;
    public float spreadAmount;
    public bool followCam;
    public Transform bulletOriginPosition;
    public GameObject muzzleEffect;
    public GameObject muzzleFollowCamEffect;
    public GameObject muzzlePosition;
    public Transform[] muzzleZoomPosition = new Transform[0];
    public GameObject weaponModel;
    public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();

    float cooldown;
    float reloading;

    void Update()
    {
        if (maxBulletsInMag <= 0)
            maxBulletsInMag = bulletsInMag;
        cooldown -= Time.deltaTime;
    }

    /// <summary>Whether the fire pause since the last shot is over.</summary>
    public bool PeakFireBullet()
    {
        return cooldown <= 0f;
    }

    /// <summary>A shot, when the pause is over (or forced) and the clip has a bullet (or none is used).</summary>
    public bool FireBullet(bool force, bool consumeAmmo)
    {
        if (!force && (!PeakFireBullet() || (consumeAmmo && bulletsInMag <= 0)))
            return false;
        if (consumeAmmo)
            bulletsInMag = Mathf.Max(0, bulletsInMag - 1);
        cooldown = firePauseTime;
        return true;
    }

    /// <summary>The time a clip takes to fill: the magazine reload, else the reload time.</summary>
    public float ReloadTime()
    {
        return magazineReload > 0f ? magazineReload : reloadTime;
    }

    public void ReloadBullets(float deltaTime)
    {
        reloading += deltaTime;
        if (reloading < ReloadTime())
            return;
        reloading = 0f;
        bulletsInMag = maxBulletsInMag;
    }
}
