using System;
using UnityEngine;

/// <summary>
/// A shot on its way: it flies from where it was made to the target's damage location (plus its
/// offset) at its speed, deals its damage through its own damage group there, and then tells
/// OnFinished, which takes it away.
/// </summary>
public class Projectile : MonoBehaviour
{
    public JEDamageGroup damage;
    public float speed = 20f;
    public Action<GameObject> OnFinished;

    JETDUnit attacker;
    GameObject damageLocation;
    HealthBase target;
    float damageAmount;
    Globals.DamageType damageType;
    JEDamageGroup group;
    Vector3 offset;
    bool flying;

    public void SetAttackZone(JETDUnit attacker, GameObject damageLocation, HealthBase target, float damage, Globals.DamageType damageType, JEDamageGroup group, Vector3 offset)
    {
        this.attacker = attacker;
        this.damageLocation = damageLocation;
        this.target = target;
        this.damageAmount = damage;
        this.damageType = damageType;
        this.group = group;
        this.offset = offset;
        flying = true;
    }

    void Update()
    {
        if (!flying)
            return;
        Vector3 aim = (damageLocation != null ? damageLocation.transform.position : transform.position) + offset;
        Vector3 way = aim - transform.position;
        float step = speed * Time.deltaTime;
        if (way.magnitude > step)
        {
            transform.position = transform.position + way.normalized * step;
            transform.rotation = Quaternion.LookRotation(way);
            return;
        }
        transform.position = aim;
        flying = false;
        if (damage != null && target != null)
        {
            var targets = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(group.TargetTypesFlag, targets);
            damage.ExecuteDamage(gameObject, attacker, target, damageAmount, group.TargetTypesFlag, targets, damageType, group, true);
        }
        if (OnFinished != null)
            OnFinished(gameObject);
    }
}
