/*
 * Describes a damage-over-time effect and also runs it. A configured instance acts as a template.
 * AddDamageOverTimeOnTarget or ActivateGraphics places a Copy of it on a HealthBase's
 * damageOverTime list. When a matching entry is already there, that entry's timer is restarted
 * instead. The copy's Damage is then called each tick with the elapsed time, paying out slices of
 * TotalDamage until TotalTime has passed. ctTime, cDTime and Completed hold the running state, and
 * Reset or Copy clears them.
 */
using System.Collections.Generic;
using Assets.Scripts.Base;
using UnityEngine;

namespace Assets.Scripts.Health
{
    [global::System.Serializable]
    public class JEDamageOverTime
    {
        /// <summary>
        /// Which types of damage will damage over time be applyed too. A filter.
        /// </summary>
        public Globals.DamageType damageType;
        public JEMaterialManager.MaterialType[] affectedMaterials;
        /// <summary>
        /// Type of damage over time effect. You can change the first two to refelct more graphic changes
        /// </summary>
        public Globals.EffectType effect = Globals.EffectType.None;
        [Tooltip("Amount of slow (0.5 = 50 % speed)")]
        public float effectFactor = 1;

        /// <summary>
        /// Runtime override for effectFactor. It is read only after the cEffectFactor setter has
        /// set changedEffectFactor.
        /// </summary>
        [global::System.NonSerialized]
        private float _effectFactor;
        [global::System.NonSerialized]
        public bool changedEffectFactor;


        public float TotalTime;
        public float TotalDamage;
        public float timeBetweenDamage;

        [HeaderAttribute("DamageType")]

        public JETag.JETagSimple damageTag = new JETag.JETagSimple();
        
        [ShowOnly]
        public bool Completed;
        /// <summary>
        /// Seconds elapsed since the effect started or was restarted. Damage marks Completed once
        /// this reaches TotalTime.
        /// </summary>
        [HideInInspector]
        public float ctTime;
        /// <summary>
        /// Countdown to the next payment. Because it starts at zero, the first Damage call pays at
        /// once.
        /// </summary>
        [HideInInspector]
        public float cDTime;

        /// <summary>
        /// Template this instance was copied from, set by Copy.
        /// </summary>
        [HideInInspector]
        public JEDamageOverTime creator;

        public JEDamageOverTime(Globals.DamageType act, JEMaterialManager.MaterialType[] affectedmaterials, float totaltime, float totaldamage, float timebetweendamage)
        {
            this.damageTag = new JETag.JETagSimple();
            damageType = act;
            TotalTime = totaltime;
            TotalDamage = totaldamage;
            timeBetweenDamage = timebetweendamage;
            affectedMaterials = affectedmaterials;
        }

        /// <summary>
        /// Effective factor: the runtime override once one has been assigned, otherwise the
        /// serialized effectFactor.
        /// </summary>
        public float cEffectFactor
        {
            get
            {
                if (changedEffectFactor)
                {
                    return _effectFactor;
                }
                return effectFactor;
            }
            set
            {
                changedEffectFactor = true;
                _effectFactor = value;
            }
        }

        public float DPS
        {
            get
            {
                // Average damage per second, e.g. 20 damage over 4 seconds gives 5. With TotalTime
                // at zero the float division yields infinity or NaN.
                return TotalDamage/TotalTime;
            }
        }

        
        /// <summary>
        /// Returns a fresh, unstarted instance for a target. The affectedMaterials array is shared
        /// with this instance, and the current cEffectFactor becomes the copy's plain effectFactor.
        /// </summary>
        public JEDamageOverTime Copy()
        {
            var copy = new JEDamageOverTime(damageType, affectedMaterials, TotalTime, TotalDamage, timeBetweenDamage);
            copy.damageTag.Copy(damageTag);

            copy.effect = effect;
            copy.effectFactor = cEffectFactor;

            copy.Completed = false;
            copy.ctTime = 0;
            copy.cDTime = 0;
            copy.creator = this;

            return copy;
        }

        public void Reset()
        {
            ctTime = 0;
            cDTime = 0;
            Completed = false;
        }

        /// <summary>
        /// Applies this template to a target unless the target's OnConfirmDamage handler rejects
        /// it. Only the first existing entry with the same damageType is considered, and when one
        /// is found no copy is added.
        /// </summary>
        public void AddDamageOverTimeOnTarget(HealthBase target)
        {
            var dmgObject = new DamageObject(damageType, TotalDamage);
            
            if (target.OnConfirmDamage != null && !target.OnConfirmDamage(dmgObject))
            {
                return;
            }
            foreach (var t in target.damageOverTime)
            {
                if (t.damageType == damageType)
                {
                    if (t.effect == Globals.EffectType.Stun)
                    {
                        //Reset timer
                    }
                    else 
                        if (t.effect == Globals.EffectType.Slow)
                    {
                        // For slows the lower factor wins: an existing 0.5 and this 0.7 leave 0.5.
                        // The result is stored on this template, so later copies carry it.
                        cEffectFactor = Mathf.Min(t.cEffectFactor, cEffectFactor);
                    }

                    // Only the elapsed time restarts. cDTime is left alone, so the existing
                    // payment rhythm continues.
                    t.ctTime = 0;
                    t.Completed = false;

                    ctTime = 0;
                    Completed = false;

                    return;
                }
            }

            target.damageOverTime.Add(Copy());
        }

        public void ActivateGraphics(HealthBase health, GameObject obj)
        {
            var dmg = new DamageObject(damageType, TotalDamage);
            if (health.OnConfirmDamage != null && !health.OnConfirmDamage(dmg))
            {
                return;
            }

            foreach (var t in health.damageOverTime)
            {
                // When this effect is None, entries match on damage type. A stronger existing
                // entry keeps this one from being added, while a weaker or equal one lets the loop
                // go on, and a copy is then added beside it.
                if (effect == Globals.EffectType.None)
                {
                    if (t.damageType == damageType)
                    {
                        if (t.TotalDamage > TotalDamage)
                        {
                            ctTime = 0;
                            Completed = false;
                            return;
                        }
                        Completed = true;
                    }
                }
                else
                {
                    // With any other effect, entries match on effectFactor within 0.01, whatever
                    // their damage type. A match restarts this instance's timer without adding a
                    // copy.
                    if (Mathf.Abs(effectFactor - t.effectFactor) < 0.01f)
                    {
                        ctTime = 0;
                        Completed = false;
                        return;
                    }
                }
            }

            health.damageOverTime.Add(Copy());

            // Interaction components are gathered from the top parent, both from its children and
            // from the object itself, and triggered when they list this damage type.
            obj = Globals.GetTopParent(obj);
            var jetrigger = new List<OnTriggerInteraction>();
            jetrigger.AddRange(obj.GetComponentsInChildren<OnTriggerInteraction>(false));
            jetrigger.AddRange(obj.GetComponents<OnTriggerInteraction>());
            for (var i = 0; i < jetrigger.Count; i++)
            {
                if (jetrigger[i].actionTrigger.Contains(damageType))
                {
                    jetrigger[i].OnTrigger();
                }
            }

            var mat = Globals.GetMaterial(obj);


            if (mat != null)
            {
                if (Globals.AffectedMaterial(affectedMaterials, mat.material))
                {
                    mat.SetState(damageType, true);
                }
            }
        }

        /// <summary>
        /// The amount of damage done since last update
        /// </summary>
        /// <param name="deltaTime"></param>
        /// <returns></returns>
        public float Damage(float deltaTime)
        {
            if (Completed)
            {
                return 0;
            }

            ctTime += deltaTime;
            cDTime -= deltaTime;

            if (ctTime >= TotalTime)
            {
                Completed = true;
            }

            if (cDTime <= 0f)
            {
                cDTime = timeBetweenDamage;
                // Each payment covers at least one interval. With TotalDamage 20, TotalTime 4 and
                // interval 1, each interval pays 5, while a 2 second frame pays 10.
                var time = Mathf.Max(deltaTime, timeBetweenDamage);
                return TotalDamage*(time/TotalTime);
            }

            return 0;
        }
    }
}
