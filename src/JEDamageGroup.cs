/*
 * Resolves and deals damage for one node of a graph of damage groups. ExecuteDamage forwards
 * everything to activeSwitch when that is set. Otherwise it fans out to additional groups, copies
 * the caller's settings according to the inheret flags and spawns a projectile and a muzzle effect
 * per muzzle. Only when no projectile is configured does it damage the target and the targets
 * GridManager finds around it or around origin. GetDamage, DamageType, GetEffectDuration and
 * GetDPS walk the same switch, projectile and additional-group links to report values without
 * dealing damage. Kills are counted through JEDataAccess.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using UnityEngine;

///<summary>
/// A damage entity, can be used to deploy different types of damage from one game object.
/// It has a type of damage and can call additional damage groups. These damage groups each has a type
/// with which they can be damaged, and they can have their own additional damage groups
/// It is quite ridged in its structure
/// </summary>
public class JEDamageGroup : MonoBehaviour
{
    [Header("Type of damage")]
    public JETag.JETagSimple damageType;

    /// <summary>
    /// The inheret flags decide whether ExecuteDamage overwrites target types, targets, attacker,
    /// damage and damage type with the caller's values, or keeps this group's own settings.
    /// </summary>
    public bool inheretTargetTypes = true;
    public bool inheretTargets = true;

    public bool inheretAttacker = true;
    public bool inheretDamageType = true;
    public Globals.DamageType currentDamageType = Globals.DamageType.Normal;
    public OnTriggerInteraction onActivation;
    public Globals.TargetType[] TargetTypes;
    public bool setAttackerOnTarget;
    public JETDUnit attacker;

    /// <summary>
    /// Chance that ExecuteDamage runs at all. At 1 no roll is made.
    /// </summary>
    [Range(0,1)]
    public float executionProbability = 1;

    /// <summary>
    /// A list of damage groups that is executed with this one
    /// </summary>
    public List<JEDamageGroup> executeAdditionalDamageGroups = new List<JEDamageGroup>();

    /// <summary>
    /// Group passed to the last ExecuteDamage call, kept so AddDamageOverTime can also apply that
    /// group's damage over time.
    /// </summary>
    private JEDamageGroup inheretedDamageGroup;

    public bool inheretDamage = true;
    public float inheretDamageFactor = 1;
    public float damage;

    /// <summary>
    /// Maps the distance between the target and this object to the radius of the area hit around
    /// the target. It is used only when useAreaOfEffectAroundTarget is set and the curve reports a
    /// positive total time.
    /// </summary>
    public AnimationCurve areaOfEffectAroundTarget = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1, 0.0f));
    public bool useAreaOfEffectAroundTarget;
    public bool excludeCurrentTargetInAreaDamage = true;
    public bool useOnlyXZDistance;

    public bool useAreaDamage;
    [Tooltip("Add a specific damage to be created at the area of effect targets")]
    public JEDamageGroup areaOfEffectDamageGroup;
    public float areaDamageRange = 5;
    /// <summary>
    /// At -1 the countdown never reaches zero, so area damage has no limit. At 0 no area targets
    /// are hit.
    /// </summary>
    [Tooltip("Use this to limit the amount of targets hit by the area of effect damage")]
    public int maxTargets = -1;

    public bool splitDamagePerProjectile;
    public float splitDamageFactor = 1;
    public bool useDistancedBasedProjectileOffset;
    
    public AnimationCurve distanceBasedProjectileOffset;

    public GameObject[] muzzlePosition;
    public GameObject muzzleEffect;

    public GameObject projectile;

    public JEDamageOverTimeEditor damageOverTime;

    public GameObject impactEffect;
    public bool spawnEffectUnderParent = true;
    public bool useOriginImpactRotation;

    private JERecyclePool projectiles;
    private JERecyclePool muzzleEffects;
    private JERecyclePool impactEffects;

    /// <summary>
    /// This group's own target list. ExecuteDamage replaces it with the caller's list when
    /// inheretTargets is set.
    /// </summary>
    private BetterList<GridManager.SphereObject> targets = new BetterList<GridManager.SphereObject>();
    private int targetTypes;
    /// <summary>
    /// When set, every query and ExecuteDamage call is forwarded to this group instead.
    /// </summary>
    [ShowOnly]
    public JEDamageGroup activeSwitch;



    public int TargetTypesFlag
    {
        get { return targetTypes; }
    }


    /// <summary>
    /// Predicts the damage one execution would deal without dealing it. Without a projectile:
    /// inDamage 10, inheretDamageFactor 0.5 and two active additional groups returning 3 and 4 give
    /// 5 + 3 + 4 = 12. The parameter hides the field of the same name, and additional groups are
    /// asked without it.
    /// </summary>
    public float GetDamage(float inDamage, JEDamageGroup inheretedDamageGroup = null)
    {
        
        var totalDamage = damage;

        if (activeSwitch != null)
        {
            return activeSwitch.GetDamage(inDamage, inheretedDamageGroup);
        }

        if (inheretDamage)
        {
            totalDamage = inDamage * inheretDamageFactor;
        }

        // With a projectile, the additional groups are counted through the projectile, where
        // they run when it hits.
        foreach (var dg in executeAdditionalDamageGroups)
        {
            if (projectile == null && dg.gameObject.activeInHierarchy)
            {
                totalDamage += dg.GetDamage(inDamage);
            }
        }

        if (projectile != null)
        {
            var script = projectile.GetComponent(typeof (Projectile)) as Projectile;
            if (!inheretDamage)
            {
                // Without inheritance the projectile is asked with the raw incoming damage, not
                // this group's own damage field.
                totalDamage = inDamage;
            }

            // When split, the total is shared between projectiles, so only the split factor applies.
            if (splitDamagePerProjectile)
            {
                return script.damage.GetDamage(totalDamage*splitDamageFactor, this);
            }
            else
            {
                // Without splitting, each muzzle fires a full projectile, so the projectile's
                // damage is multiplied by the muzzle count. Zero or one muzzle counts as one.
                float nbrOfProjectiles = 1;
                if (muzzlePosition != null && muzzlePosition.Length > 1)
                {
                    nbrOfProjectiles = muzzlePosition.Length;
                }

                return script.damage.GetDamage(totalDamage, this)*nbrOfProjectiles;
            }

        }

        // Reached only without a projectile. The calling group's active additional groups are
        // added as well, matching what ExecuteDamage runs.
        if (inheretedDamageGroup != null)
        {
            foreach (var dg in inheretedDamageGroup.executeAdditionalDamageGroups)
            {
                if (dg.gameObject.activeInHierarchy)
                {
                    totalDamage += dg.GetDamage(inDamage);
                }
            }
        }

        

        return totalDamage;
    }

    /// <summary>
    /// Resolution order is the switch first, then the incoming type when inherited, then the
    /// projectile's resolution, then this group's own field. The parameter hides the field, so the
    /// last line reads the field.
    /// </summary>
    public Globals.DamageType DamageType(Globals.DamageType currentDamageType)
    {
        if (activeSwitch != null)
        {
            return activeSwitch.DamageType(currentDamageType);
        }

        if (inheretDamageType)
        {
            return currentDamageType;
        }
        else
        {
            if (projectile != null)
            {
                var script = projectile.GetComponent(typeof (Projectile)) as Projectile;
                return script.damage.DamageType(currentDamageType);
            }
        }

        return this.currentDamageType;
    }

    /// <summary>
    /// Longest duration among this group's damage over time, its projectile and its active
    /// additional groups, or 0 when none has one. Unlike in GetDamage, additional groups count here
    /// even when a projectile is set.
    /// </summary>
    public float GetEffectDuration()
    {
        if (activeSwitch != null)
        {
            return activeSwitch.GetEffectDuration();
        }

        float effectDuration = 0;
        if (damageOverTime != null)
        {
            effectDuration = damageOverTime.damageOverTime.TotalTime;
        }

        if (projectile != null)
        {
            var script = projectile.GetComponent(typeof (Projectile)) as Projectile;
            effectDuration = Mathf.Max(script.damage.GetEffectDuration(), effectDuration);
        }

        foreach (var dg in executeAdditionalDamageGroups)
        {
            if (dg.gameObject.activeInHierarchy)
            {
                effectDuration = Mathf.Max(dg.GetEffectDuration(), effectDuration);
            }
        }

        return effectDuration;
    }

    /// <summary>
    /// Sums the damage per second of this group's damage over time, its projectile and its active
    /// additional groups. The projectile's share is multiplied by the muzzle count unless damage is
    /// split.
    /// </summary>
    public float GetDPS()
    {
        if (activeSwitch != null)
        {
            return activeSwitch.GetDPS();
        }

        var dps = 0f;
        if (damageOverTime != null)
        {
            dps = damageOverTime.damageOverTime.DPS;
        }

        if (projectile != null)
        {
            var script = projectile.GetComponent(typeof (Projectile)) as Projectile;
            if (splitDamagePerProjectile)
            {
                dps += script.damage.GetDPS();
            }
            else
            {
                float nbrOfProjectiles = 1;
                if (muzzlePosition != null && muzzlePosition.Length > 1)
                {
                    nbrOfProjectiles = muzzlePosition.Length;
                }

                dps += script.damage.GetDPS()*nbrOfProjectiles;
            }
        }

        foreach (var dg in executeAdditionalDamageGroups)
        {
            if (dg.gameObject.activeInHierarchy)
            {
                dps += dg.GetDPS();
            }
        }

        return dps;
    }

    /// <summary>
    /// Activates the gameobject and sets all settings accordingly to provided damage settings
    /// </summary>
    /// <param name="origin"></param>
    /// <param name="targetHealth"></param>
    /// <param name="inDamage"></param>
    /// <param name="inTargetTypes"></param>
    /// <param name="inTargets"></param>
    /// <param name="currentDamageType"></param>
    /// <param name="inheretedDamageGroup"></param>
    public void ExecuteDamage(GameObject origin, JETDUnit attacker, HealthBase targetHealth, float inDamage,
        int inTargetTypes,
        BetterList<GridManager.SphereObject> inTargets,
        Globals.DamageType currentDamageType,
        JEDamageGroup inheretedDamageGroup, bool projectileFired = false)
    {
        // Inactive groups do nothing, which also silences them when they are reached as additional
        // or area groups.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (executionProbability < 1)
        {
            // With executionProbability 0.3, a roll of 0.4 skips this execution, while a roll of
            // 0.3 or below runs it.
            var prob = Random.Range(0.0f, 1.0f);
            if (prob > executionProbability)
            {
                return;
            }
        }

        if (areaOfEffectDamageGroup == this)
        {
            Debug.LogError("You have possibly created an infinte loop by connecting the areaOfEffectDamageGroup to it self! at " + gameObject.name);
            // Debug.Break only pauses in the editor, so the group stops here instead of recursing.
            Debug.Break();
            return;
        }

        if (activeSwitch != null)
        {
            if (activeSwitch == this)
            {
                Debug.LogError("You have created an infinte loop by connect the damage group to it self! at " + gameObject.name);
                Debug.Break();
            }
            else
            {
                // The switch receives the original arguments, projectileFired included.
                activeSwitch.ExecuteDamage(origin, attacker, targetHealth, inDamage, inTargetTypes, inTargets, currentDamageType, inheretedDamageGroup, projectileFired);
            }

            return;
        }

        if (projectile == null)
        {

            // Without a projectile, the additional groups, and those of the calling group, run
            // first against the same target with this object as origin. They get no inherited
            // group, so they do not run this group's additional list a second time.
            foreach (var dg in executeAdditionalDamageGroups)
            {
                if (dg != null)
                {
                    dg.ExecuteDamage(gameObject, attacker, targetHealth, inDamage, inTargetTypes, inTargets, currentDamageType, null);
                }
            }

            if (inheretedDamageGroup != null)
            {
                foreach (var dg in inheretedDamageGroup.executeAdditionalDamageGroups)
                {
                    if (dg != null)
                    {
                        dg.ExecuteDamage(gameObject, attacker, targetHealth, inDamage, inTargetTypes, inTargets, currentDamageType, null);
                    }
                }
            }
        }

        // Stored for AddDamageOverTime, which DealDamage calls later in this execution.
        this.inheretedDamageGroup = inheretedDamageGroup;

        onActivation.Trigger();

        if (inheretAttacker)
        {
            this.attacker = attacker;
        }

        if (inheretDamage)
        {
            // This overwrites the serialized damage value. DealDamage and area groups read the
            // field afterwards.
            damage = inDamage*inheretDamageFactor;
        }

        if (inheretDamageType)
        {
            this.currentDamageType = currentDamageType;
        }

        if (inheretTargetTypes)
        {
            this.targetTypes = inTargetTypes;
        }

        if (inheretTargets)
        {
            this.targets = inTargets;
        }

        // The group's own target types are turned into a bit mask the first time they are needed,
        // and cached while the result is non-zero.
        if (targetTypes == 0 && !inheretTargetTypes)
        {
            targetTypes = Globals.SetupBits(TargetTypes);
        }

        if (muzzleEffect != null)
        {
            muzzleEffects = JERecyclePool.CreateRecyclePool(muzzleEffect, false);
        }

        if (projectile != null)
        {
            projectiles = JERecyclePool.CreateRecyclePool(projectile, false, 0, 0);
        }

        GameObject projectileObject = null;
        // Each non-null muzzle fires one projectile and shows one muzzle effect.
        foreach (GameObject t in muzzlePosition)
        {
            if (t == null)
            {
                continue;
            }
            if (projectile != null)
            {
                projectileObject =
                    projectiles.Create(t.transform.position, t.transform.rotation);
                if (projectileObject != null)
                {
                    var projectileScript = projectileObject.GetComponent(typeof (Projectile)) as Projectile;
                    // When the projectile invokes OnFinished, ProjectileFinished deactivates it.
                    projectileScript.OnFinished = ProjectileFinished;
                    float proDamage = this.damage;
                    if (!inheretDamage)
                    {
                        proDamage = inDamage;
                    }

                    if (splitDamagePerProjectile)
                    {
                        // Split example: damage 30 over 3 muzzle entries gives 10 per projectile
                        // with splitDamageFactor 1, or 5 with 0.5. Null entries still count in the
                        // length.
                        proDamage = proDamage/muzzlePosition.Length*
                                    splitDamageFactor;
                    }
                    var damagePos = targetHealth.GetDamageTypeLocation(currentDamageType);

                    var random = Vector3.zero;
                    if (useDistancedBasedProjectileOffset)
                    {
                        var dir = damagePos.transform.position - t.transform.position;
                        var worldRotation = Quaternion.LookRotation(dir);

                        var right = worldRotation*Vector3.left;
                        var up = worldRotation*Vector3.up;

                        // The offset is a random point in a disc across the muzzle-to-target
                        // direction. Its radius comes from distanceBasedProjectileOffset at the
                        // current distance.
                        Vector2 randomPos = Random.insideUnitCircle*
                                            distanceBasedProjectileOffset.Evaluate(
                                                Vector3.Distance(damagePos.transform.position, t.transform.position));

                        random = (randomPos.x*right) +
                                 (randomPos.y*up);
                    }
                     
                    projectileScript.SetAttackZone(attacker, damagePos, targetHealth, proDamage, currentDamageType,
                                                   this, random);
                }
            }


            if (muzzleEffect != null)
            {
                var effect =
                    muzzleEffects.Create(t.transform.position, t.transform.rotation);
                if (spawnEffectUnderParent)
                {
                    effect.transform.parent = t.transform;
                    effect.transform.localPosition = Vector3.zero;
                    effect.transform.localRotation = Quaternion.identity;
                }
            }
        }

        //if projectile is in use you want it to behave as a typical application and not as a damage filter
        if (projectile == null)
        {
            var dealDamage = false;

            if (useAreaOfEffectAroundTarget && areaOfEffectAroundTarget.AnimationCurveTotalTime() > 0)
            {
                // targets is this group's own list only when inheretTargets is off. Clearing and
                // refilling it therefore never touches a caller's list.
                if (!this.inheretTargets)
                {
                    targets.Clear();
                    GridManager.BetterTargets(targetTypes, targets);
                }

                var dist = Vector3.Distance(targetHealth.gameObject.transform.position, gameObject.transform.position);

                // For example, if the curve gives 3 at distance 10 and this object is 10 units
                // from the target, every listed target within 3 units of the target is hit.
                var range = areaOfEffectAroundTarget.Evaluate(dist);

                var list = GridManager.FindAllInRange(targets, targetHealth.gameObject, range, false, 25, useOnlyXZDistance);
                foreach (var target in list)
                {
                    var health = target.gameObject.GetComponent<HealthBase>();
                    if (excludeCurrentTargetInAreaDamage && health == targetHealth)
                    {
                        //nothing here
                    }
                    else
                    {
                        DealDamage(health);
                        if (health == targetHealth)
                        {
                            // Records that the main target was already hit, so the final direct
                            // hit is skipped.
                            dealDamage = true;
                        }
                    }
                }
            }

            if (useAreaDamage)
            {
                if (!this.inheretTargets)
                {
                    targets.Clear();
                    GridManager.BetterTargets(targetTypes, targets);
                }

                // Area damage is measured around origin, not around the target.
                var list = GridManager.FindAllInRange(targets, origin, areaDamageRange, false, 25, useOnlyXZDistance);
                var maxCount = maxTargets;
                foreach (var target in list)
                {
                    if (maxCount == 0)
                    {
                        break;
                    }

                    var health = target.gameObject.GetComponent<HealthBase>();
                    if (excludeCurrentTargetInAreaDamage && health == targetHealth)
                    {
                        //nothing here
                    }
                    else
                    {
                        if (areaOfEffectDamageGroup != null)
                        {
                            // Each area target runs the area group with this group as its
                            // inherited group and the found list as its targets, using this
                            // group's damage.
                            areaOfEffectDamageGroup.ExecuteDamage(gameObject, attacker, health, damage, targetTypes, list,
                                                                  currentDamageType, this);
                            if (health == targetHealth)
                            {
                                dealDamage = true;
                            }
                        }
                        else
                        {
                            DealDamage(health);
                            if (health == targetHealth)
                            {
                                dealDamage = true;
                            }
                        }
                        // Only targets that were hit count toward maxTargets. An excluded main
                        // target does not.
                        maxCount--;
                    }
                }
            }

            if (impactEffect != null)
            {
                var origPosition = origin;
                // A fired projectile places the impact at origin. Otherwise it goes at the
                // target's location for this damage type.
                if (!projectileFired)
                {
                    origPosition = targetHealth.GetDamageTypeLocation(currentDamageType);    
                }
                

                if (impactEffects == null)
                {
                    impactEffects = JERecyclePool.CreateRecyclePool(impactEffect, false);
                }

                if (useOriginImpactRotation)
                {
                    impactEffects.Create(origPosition.transform.position, origPosition.transform.rotation);
                }
                else
                {
                    impactEffects.Create(origPosition.transform.position, Quaternion.identity);
                }
            }

            // The main target takes one direct hit unless an area pass already reached it.
            if (!dealDamage)
            {
                DealDamage(targetHealth);
            }

        }
        
    }

    /// <summary>
    /// Deactivates a finished projectile rather than destroying it.
    /// </summary>
    public void ProjectileFinished(GameObject obj)
    {
        obj.SetActive(false);
    }

    /// <summary>
    /// Applies DamageOverTime on the targetHealth
    /// </summary>
    /// <param name="targetHealth"></param>
    public void AddDamageOverTime(HealthBase targetHealth)
    {
        // Walks up the chain of calling groups and applies each one's damage over time, as long as
        // every link has inheretDamage set. Each link checks its own flag and its own stored
        // caller.
        if (inheretedDamageGroup != null && inheretDamage)
        {
            if (inheretedDamageGroup.damageOverTime != null)
            {
                inheretedDamageGroup.damageOverTime.damageOverTime.AddDamageOverTimeOnTarget(targetHealth);
            }

            inheretedDamageGroup.AddDamageOverTime(targetHealth);
        }
    }

    public static int KillsOfType(JETag.JETagSimple unitType)
    {
        // Kill counts are stored under the tag's idx followed by "ud" and default to 0.
        // AddKillOfType and TimesKilled share that key for the same idx.
        return JEDataAccess.GetInt(unitType.idx + "ud", 0);
    }

    /// <summary>
    /// Add a kill to a given unit type
    /// </summary>
    /// <param name="unitType"></param>
    public static void AddKillOfType(JETag.JETagSimple unitType)
    {
        var amount = KillsOfType(unitType);
        // The count is read regardless, but written only while a game is active.
        if (JESniperAdditiveGameLoading.gameIsActive)
        {
            JEDataAccess.SetInt(unitType.idx + "ud", amount + 1);
        }
    }

    public int TimesKilled
    {
        get
        {
            return JEDataAccess.GetInt(damageType.idx + "ud", 0);
        }
        set
        {
            // Writes are skipped for an empty tag or outside an active game, and in that case
            // TimesKilled++ has no effect.
            if (!damageType.IsEmpty() && JESniperAdditiveGameLoading.gameIsActive)
            {
                JEDataAccess.SetInt(damageType.idx + "ud", value);
            }
        }
    }


    /// <summary>
    /// Deals Damage and Damage Over Time on a healthbar
    /// </summary>
    /// <param name="targetHealth"></param>
    // ReSharper disable once CommentTypo
    public void DealDamage(HealthBase targetHealth)
    {
        if (targetHealth == null)
        {
            return;
        }

        // Order: this group's damage over time, then the inherited chain's, then the direct hit. A
        // true result from the direct hit counts a kill for this group's tag.
        if (damageOverTime != null)
        {
            damageOverTime.damageOverTime.AddDamageOverTimeOnTarget(targetHealth);
        }

        AddDamageOverTime(targetHealth);

        if (targetHealth.DoDamage(this.damage, currentDamageType))
        {
            TimesKilled++;
        }

        if (setAttackerOnTarget)
        {
            //add sender to targethealth        
            var unit = targetHealth.ActionBase as JETDUnit;
            // The as cast gives null when the target's ActionBase is not a JETDUnit. The out value
            // is not used here.
            JETDUnitAttack target;
            JETDUnitAttack.SetAttackOnTarget(attacker, unit, false, false, out target);
        }
    }
}
