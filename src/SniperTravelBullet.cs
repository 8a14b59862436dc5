using System.Collections.Generic;
using Assets.Scripts.Base;
using Assets.Scripts.System.Common;
using UnityEngine;

/// <summary>
/// The sniper's bullets in flight. A bullet flies along its ray at its speed; each frame what
/// its path crosses is handed to its scope's OnBulletHit, which deals the damage and says whether
/// the bullet pierces on. A tracked bullet is followed by the scope's kill-cam until it ends.
/// The hit effects of the surfaces registered under this object go with its bullets.
/// </summary>
public class SniperTravelBullet : MonoBehaviour
{
    public class Bullet
    {
        public Ray ray;
        public float speed;
        public float distanceTraveled;
        public float factorNormalDamage = 1f;
        public float damageModifier = 1f;
        public Globals.DamageType action = Globals.DamageType.Normal;
        public bool trackBullet;
        public bool countHit;
        public GameObject projectile;
        public SniperTravelBullet owner;
        public SniperWeapon weapon;
        public readonly List<Collider> hit = new List<Collider>();
    }

    public static bool allowBulletTracking = true;

    public JEMaterialManager.MaterialDictionary MaterialDictionary = new JEMaterialManager.MaterialDictionary();
    public GameObject bulletPrefab;
    public float bulletSpeed = 200f;
    public float maxDistance = 1000f;

    SniperScope scope;
    SniperWeapon weapon;
    readonly List<Bullet> bullets = new List<Bullet>();

    public void SetOwner(SniperScope owner, SniperWeapon weapon)
    {
        scope = owner;
        this.weapon = weapon;
    }

    /// <summary>
    /// Fires a bullet along the ray at speed times the bullet speed; damage scales the weapon's damage.
    /// The kill-cam follows one bullet at a time, so of a volley only the first is tracked.
    /// </summary>
    public Bullet FireBullet(Ray ray, float speed, float damage, bool trackBullet)
    {
        var bullet = new Bullet
        {
            ray = ray,
            speed = speed * bulletSpeed,
            factorNormalDamage = damage,
            trackBullet = trackBullet && allowBulletTracking && !bullets.Exists(b => b.trackBullet),
            owner = this,
            weapon = weapon,
        };
        bullet.projectile = bulletPrefab != null ? JERecyclePool.Create(bulletPrefab, ray.origin, Quaternion.LookRotation(ray.direction)) : new GameObject("Bullet");
        bullet.projectile.transform.position = ray.origin;
        bullets.Add(bullet);
        return bullet;
    }

    void Update()
    {
        foreach (Bullet bullet in bullets.ToArray())
        {
            // The kill-cam starts before this step's hits, so a hit on the first step is held on.
            if (bullet.trackBullet && scope != null)
                scope.TrackBullet(bullet);
            Vector3 from = bullet.projectile.transform.position;
            float step = bullet.speed * Time.deltaTime;
            var crossed = new List<RaycastHit>();
            foreach (RaycastHit h in Physics.RaycastAll(new Ray(from, bullet.ray.direction), step))
                if (!bullet.hit.Contains(h.collider))
                {
                    bullet.hit.Add(h.collider);
                    crossed.Add(h);
                }
            bool goesOn = true;
            if (crossed.Count > 0 && scope != null)
                goesOn = scope.OnBulletHit(crossed.ToArray(), crossed.Count, bullet, bullet.damageModifier, out bullet.damageModifier, ref bullet.countHit);
            bullet.projectile.transform.position = from + bullet.ray.direction * step;
            bullet.distanceTraveled += step;
            if (goesOn && bullet.distanceTraveled < maxDistance)
                continue;
            bullets.Remove(bullet);
            if (bullet.trackBullet && scope != null)
                scope.TrackBulletFinished(bullet);
            bullet.projectile.SetActive(false);
        }
    }
}
