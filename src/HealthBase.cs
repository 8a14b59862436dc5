using System;
using System.Collections.Generic;
using Assets.Scripts.Health;
using UnityEngine;

/// <summary>
/// Health with death. Damage is scaled by the armor entry of its type, can be refused by
/// OnConfirmDamage, fires the reactions of its type (when effects are shown) and OnDamageEvent; the damage that takes the
/// health to zero kills, through the ActionBase. The damage-over-time records on it tick each
/// frame. Enabling the object brings it back at full health.
/// </summary>
public class HealthBase : MonoBehaviour
{
    public delegate bool ConfirmDamage(DamageObject damage, bool damageOverTime = true);

    public float MaxHealth = 100f;
    public float CurrentHealth = 100f;
    public bool IsDead;
    public float strengthCalculationModifier = 1f;
    public List<ArmorType> armor = new List<ArmorType>();
    public List<DamageReactions> reactions = new List<DamageReactions>();

    public ActionBase ActionBase;
    public Healthbar connectedHealthBar;
    public JETDUnitDamageLocations locations;
    public List<JEDamageOverTime> damageOverTime = new List<JEDamageOverTime>();

    public ConfirmDamage OnConfirmDamage;
    public event Action OnDamageEvent;

    readonly HashSet<Globals.DamageType> typesTaken = new HashSet<Globals.DamageType>();

    protected virtual void Awake()
    {
        if (ActionBase == null)
            ActionBase = GetComponent<ActionBase>();
        if (ActionBase != null && ActionBase.health == null)
            ActionBase.health = this;
    }

    protected virtual void OnEnable()
    {
        CurrentHealth = MaxHealth;
        IsDead = false;
        typesTaken.Clear();
    }

    protected virtual void Update()
    {
        for (int i = damageOverTime.Count - 1; i >= 0; i--)
        {
            JEDamageOverTime record = damageOverTime[i];
            float damage = record.Damage(Time.deltaTime);
            if (damage > 0f)
                TakeDamage(damage, record.damageType, true);
            if (record.Completed)
                damageOverTime.Remove(record);
        }
    }

    /// <summary>Returns true when this damage kills.</summary>
    public bool DoDamage(float damage, Globals.DamageType damageType, bool showEffects = true)
    {
        return TakeDamage(damage, damageType, false, showEffects);
    }

    bool TakeDamage(float damage, Globals.DamageType damageType, bool overTime, bool showEffects = false)
    {
        if (IsDead)
            return false;
        damage *= ArmorFactor(damageType);
        if (OnConfirmDamage != null && !OnConfirmDamage(new DamageObject(damageType, damage), overTime))
            return false;
        bool isNew = typesTaken.Add(damageType);
        foreach (DamageReactions reaction in reactions)
            if (showEffects && reaction.damageType == damageType && (isNew || !reaction.onlyOnNew))
                reaction.reaction.Trigger();
        CurrentHealth = Mathf.Max(0f, CurrentHealth - damage);
        if (OnDamageEvent != null)
            OnDamageEvent();
        if (CurrentHealth > 0f)
            return false;
        ForceDead(damageType);
        if (ActionBase != null)
        {
            ActionBase.SetDeathType(damageType);
            ActionBase.OnDeath();
        }
        return true;
    }

    /// <summary>True when this damage, after armor, would take the last of the health.</summary>
    public bool WillKill(float damage, Globals.DamageType damageType)
    {
        return !IsDead && damage * ArmorFactor(damageType) >= CurrentHealth;
    }

    public void ForceDead(Globals.DamageType deathType)
    {
        CurrentHealth = 0f;
        IsDead = true;
    }

    /// <summary>Heals up to the maximum; the dead are not healed.</summary>
    public void AddHealth(float amount)
    {
        if (!IsDead)
            CurrentHealth = Mathf.Min(MaxHealth, CurrentHealth + amount);
    }

    /// <summary>Where damage of a type hits this object: its damage location, or the object itself.</summary>
    public GameObject GetDamageTypeLocation(Globals.DamageType damageType)
    {
        if (locations != null)
        {
            GameObject place = locations.FindLocation(damageType);
            if (place != null)
                return place;
        }
        return gameObject;
    }

    float ArmorFactor(Globals.DamageType damageType)
    {
        foreach (ArmorType a in armor)
            if (a.damageType == damageType)
                return a.factor;
        return 1f;
    }
}
