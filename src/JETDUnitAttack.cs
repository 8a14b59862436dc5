using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A unit's attack, while it is its unit's attack system: it takes the nearest living target of
/// its types within range (or the forced target, or those LimitingTargets allows), and every
/// timeBetweenAttacks deals its damage through its damage groups, as the unit's attackEvent may
/// change it. It keeps the totals for the UI: damage dealt, damage per second and attacks per
/// minute. A forced target out of range is reported to OnTargetOutOfRange (as is a target beyond
/// range that LimitingTargets allows); a kill, to OnTargetKilled with the attacking unit.
/// </summary>
public class JETDUnitAttack : MonoBehaviour
{
    public JETDUnit unit;
    public Globals.TargetType[] targetTypes = new Globals.TargetType[0];
    public float damage = 10f;
    public float attackRange = 2f;
    public float timeBetweenAttacks = 1f;
    public Globals.DamageType damageType = Globals.DamageType.Normal;
    public List<JEDamageGroup> damageGroups = new List<JEDamageGroup>();
    public bool alwaysAttack;
    public bool walkAndAttack;

    public float calculatedAttackRange;
    public float dps;
    public float apm;
    public float totalDamage;
    public bool IsAttacking;
    public bool HasAvailableTarget;
    public GridManager.SphereObject forcedTarget;

    public Func<int, float, BetterList<GridManager.SphereObject>> LimitingTargets;
    public Action<Vector3, JETDUnit> OnTargetOutOfRange;
    public Action<JETDUnit> OnTargetKilled;

    GridManager.SphereObject target;
    Action onForcedTargetDead;
    float cooldown;
    float timeBetween;
    float calculatedDamage;
    readonly BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();

    void Awake()
    {
        OnTargetOutOfRange = TargetOutOfRange;
    }

    /// <summary>Range, damage and attack time from the base values through the unit's attack info.</summary>
    public void Initialize()
    {
        JETDUnitAttackInfo info = unit != null ? unit.attackInfo : null;
        calculatedAttackRange = info != null ? info.CalculateRange(attackRange) : attackRange;
        calculatedDamage = info != null ? info.CalculateDamage(damage) : damage;
        timeBetween = info != null ? info.CalculateTimeBetweenAttacks(timeBetweenAttacks) : timeBetweenAttacks;
        dps = timeBetween > 0f ? calculatedDamage / timeBetween : calculatedDamage;
        apm = timeBetween > 0f ? 60f / timeBetween : 0f;
    }

    /// <summary>Forgets its target and the time since its last attack.</summary>
    public void ResetMemory()
    {
        target = forcedTarget = null;
        onForcedTargetDead = null;
        cooldown = 0f;
        IsAttacking = HasAvailableTarget = false;
    }

    public void AbortAttack()
    {
        target = null;
        IsAttacking = false;
    }

    public void CopyTarget(JETDUnitAttack other)
    {
        target = other.target;
        forcedTarget = other.forcedTarget;
        onForcedTargetDead = other.onForcedTargetDead;
    }

    public void SetForcedTarget(GridManager.SphereObject target)
    {
        SetForcedTarget(target, null);
    }

    public void SetForcedTarget(GridManager.SphereObject target, Action onTargetDead)
    {
        forcedTarget = target;
        onForcedTargetDead = onTargetDead;
    }

    public void OnTargetDestroyed()
    {
        if (onForcedTargetDead != null && forcedTarget != null)
            onForcedTargetDead();
        forcedTarget = target = null;
        IsAttacking = false;
    }

    /// <summary>Walks the unit toward a target that is out of range.</summary>
    public void TargetOutOfRange(Vector3 targetPos, JETDUnit unit)
    {
        JETDFindClosestPath finder = unit.gameObject.GetCachedComponentInChildren<JETDFindClosestPath>();
        if (finder != null)
            finder.GotoLocation(targetPos, targetPos - unit.transform.position, 0f);
    }

    int TargetBits()
    {
        return Globals.SetupBits(targetTypes);
    }

    BetterList<GridManager.SphereObject> InRange(float range)
    {
        if (LimitingTargets != null)
            return LimitingTargets(TargetBits(), range);
        GridManager.BetterTargets(TargetBits(), targets);
        return GridManager.FindAllInRange(targets, unit.gameObject, range, false, 0, true);
    }

    /// <summary>The nearest target of its types around a position, within its range.</summary>
    public GridManager.SphereObject FindClosestTargetAroundPosition(Vector3 pos)
    {
        GridManager.SphereObject best = null;
        GridManager.BetterTargets(TargetBits(), targets);
        foreach (GridManager.SphereObject s in targets)
            if (best == null || Vector3.Distance(s.gameObject.transform.position, pos) < Vector3.Distance(best.gameObject.transform.position, pos))
                if (Vector3.Distance(s.gameObject.transform.position, pos) - s.radius <= calculatedAttackRange)
                    best = s;
        return best;
    }

    static bool Alive(GridManager.SphereObject s)
    {
        HealthBase h;
        return s != null && !s.removed && s.gameObject != null && s.gameObject.activeInHierarchy && (!Globals.GetHealthOnObject(s.gameObject, out h) || !h.IsDead);
    }

    void Update()
    {
        if (unit == null || unit.attackSystem != this || JEEnginePause.SystemPaused || (unit.health != null && unit.health.IsDead))
            return;
        cooldown -= Time.deltaTime;
        if (forcedTarget != null && !Alive(forcedTarget))
            OnTargetDestroyed();
        BetterList<GridManager.SphereObject> inRange = InRange(calculatedAttackRange);
        HasAvailableTarget = inRange.size > 0;
        if (forcedTarget != null)
        {
            target = forcedTarget;
            bool reached = false;
            foreach (GridManager.SphereObject s in inRange)
                reached |= s == forcedTarget;
            if (!reached)
            {
                IsAttacking = false;
                if (OnTargetOutOfRange != null)
                    OnTargetOutOfRange(forcedTarget.gameObject.transform.position, unit);
                return;
            }
        }
        else if (!Alive(target) || !Contains(inRange, target))
        {
            target = null;
            foreach (GridManager.SphereObject s in inRange)
                if (target == null && Alive(s))
                    target = s;
        }
        if (target != null && forcedTarget == null && target.gameObject.transform.position.DistanceXZ(unit.transform.position) - target.radius > calculatedAttackRange)
        {
            // A target allowed beyond the unit's own range is walked to first.
            IsAttacking = false;
            if (OnTargetOutOfRange != null)
                OnTargetOutOfRange(target.gameObject.transform.position, unit);
            return;
        }
        IsAttacking = target != null;
        if (!IsAttacking || cooldown > 0f)
            return;
        cooldown = timeBetween;
        Attack(target);
    }

    static bool Contains(BetterList<GridManager.SphereObject> list, GridManager.SphereObject s)
    {
        foreach (GridManager.SphereObject e in list)
            if (e == s)
                return true;
        return false;
    }

    void Attack(GridManager.SphereObject victim)
    {
        HealthBase health;
        if (!Globals.GetHealthOnObject(victim.gameObject, out health))
            return;
        Globals.DamageType type = damageType;
        float amount = calculatedDamage;
        if (unit.attackEvent != null)
            unit.attackEvent(damageType, calculatedDamage, out type, out amount);
        float before = health.CurrentHealth;
        if (damageGroups.Count > 0)
        {
            foreach (JEDamageGroup group in damageGroups)
                if (group != null)
                    group.ExecuteDamage(gameObject, unit, health, amount, TargetBits(), targets, type, null);
        }
        else
        {
            health.DoDamage(amount, type);
        }
        totalDamage += before - health.CurrentHealth;
        if (health.IsDead)
        {
            target = null;
            IsAttacking = false;
            if (OnTargetKilled != null)
                OnTargetKilled(unit);
        }
    }

    /// <summary>Makes the target's attack turn on the attacker, as a unit that is hit fights back.</summary>
    public static void SetAttackOnTarget(JETDUnit attacker, JETDUnit target, bool force, bool always, out JETDUnitAttack attack)
    {
        attack = target != null ? target.attackSystem : null;
        if (attack == null || attacker == null || target.health == null || target.health.IsDead)
            return;
        if (force || attack.forcedTarget == null)
        {
            GridObject grid = attacker.GetComponent<GridObject>();
            if (grid != null && grid.sphereObject != null)
                attack.SetForcedTarget(grid.sphereObject);
        }
        attack.alwaysAttack |= always;
    }
}
