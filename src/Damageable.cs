/*
 * Serializable data holders for damage handling: reaction entries keyed by damage type, armor
 * entries pairing a damage type and effect type with a factor, and an amount of damage tagged with
 * its type.
 */
using System;
using UnityEngine;

#region Data

[Serializable]
public class DamageReactions
{
    public Globals.DamageType damageType;

    public bool onlyOnNew = false;

    public OnTriggerInteraction reaction = null;
}

[Serializable]
public class ArmorType
{
    public Globals.DamageType damageType;
    public Globals.EffectType effectType = Globals.EffectType.None;
    public float factor = 1f;
}


[Serializable]
public class DamageObject
{
    public DamageObject(Globals.DamageType t, float d)
    {
        typeOfDamage = t;
        damage = d;
    }

    public float damage;
    public Globals.DamageType typeOfDamage = Globals.DamageType.Normal;
}

#endregion
