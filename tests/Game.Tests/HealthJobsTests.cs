/*
 * Runs the health components through a simulated scene: damage, armor, damage confirmation,
 * reactions, damage over time, healing, death handling with its statistics, kill timers, hit
 * zones, and the material manager's lookup, effects, decals and sounds. Each test builds its
 * objects with the SceneTest helpers (Make, PlayerLoop.BuildScene). It then steps frames with
 * PlayerLoop.Run or Frame and checks health values, triggered relays and recorded deaths. The
 * material dictionary, recycle pools and death statistics are static and outlive a test, so the
 * constructor resets them first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Assets.Scripts.Base;
using Assets.Scripts.Health;
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;
using DT = Globals.DamageType;

namespace Game.Tests
{
    public class HealthJobsTests : SceneTest
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so this runs before each one. It swaps in
        /// an empty material dictionary, provides a level list, starts the statistics for a level
        /// named "health", empties the recycle pools and clears the pause flag. Without this,
        /// counts such as Deaths().Count or dictionary lookups would pick up what an earlier test
        /// left behind.
        /// </summary>
        public HealthJobsTests()
        {
            Globals.MaterialDictionary = new JEMaterialManager.MaterialDictionary();
            Make<JELevelList>("levels");
            GlobalStatistics.OnLevelLoad("health", false);
            JERecyclePool.ClearPools();
            JEEnginePause.SystemPaused = false;
        }

        /// <summary>A unit as a scene holds it: an ActionBase with its HealthBase.</summary>
        static ActionBase Unit(string name, Action<ActionBase> inspector = null)
        {
            // The inspector runs inside the same build callback after both components are added,
            // so it can look up the unit's HealthBase and attach children before the scene build
            // finishes.
            ActionBase unit = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                unit = go.AddComponent<ActionBase>();
                go.AddComponent<HealthBase>();
                inspector?.Invoke(unit);
            });
            return unit;
        }

        /// <summary>
        /// Passing None for target, exact and damage type together with true is how these tests
        /// read back the recorded deaths. They then assert that the list is empty, take its single
        /// entry or count it.
        /// </summary>
        static List<GlobalStatistics.DeathDescriptor> Deaths()
        {
            return GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.None, Globals.TargetExactType.None, DT.None, true);
        }

        /// <summary>
        /// Left inactive so it serves as a template. The effects, decals and sounds found later by
        /// name or by FindObjectsOfType are therefore copies, not this object.
        /// </summary>
        static GameObject Prefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            return prefab;
        }

        /// <summary>
        /// The three lists exist before the inspector runs, so an inspector can Add entries
        /// directly. The optional parent makes the manager a child, which the registration test
        /// uses to place managers under a bullet and under a weapon part.
        /// </summary>
        static JEMaterialManager Manager(string name, Action<JEMaterialManager> inspector, GameObject parent = null)
        {
            return Make<JEMaterialManager>(name, m =>
            {
                m.bulletHitSounds = new List<JESoundClip>();
                m.bulletDecals = new List<GameObject>();
                m.particleEffects = new List<GameObject>();
                inspector(m);
            }, parent);
        }

        [Fact]
        public void DamageOverTimeRecordTicksOnTheHealthAndARepeatRefreshesIt()
        {
            var health = Make<HealthBase>("zombie");
            // The damage-over-time record is taken from an editor component's field, the way a
            // scene supplies it, rather than being added to the health directly.
            JEDamageOverTime burning = Make<JEDamageOverTimeEditor>("flames", e => e.damageOverTime = new JEDamageOverTime(DT.Fire, null, 1f, 30f, 0.25f)).damageOverTime;
            burning.AddDamageOverTimeOnTarget(health);
            PlayerLoop.Run(20);
            // From the default 100 health, the first 20 frames take 22.5.
            Assert.Equal(77.5f, health.CurrentHealth, 3);

            // A second application onto the same health does not stack: the health still holds one
            // entry. That entry is a separate object from the shared record, so ticking it never
            // changes burning itself.
            burning.AddDamageOverTimeOnTarget(health);
            Assert.Single(health.damageOverTime);
            Assert.NotSame(burning, health.damageOverTime[0]);
            PlayerLoop.Run(40);

            // Forty more frames take another 30 points. The refreshed entry then runs out and is
            // removed from the list.
            Assert.Equal(47.5f, health.CurrentHealth, 3);
            Assert.Empty(health.damageOverTime);
        }

        [Fact]
        public void DamageOverTimeDealsGrowingTicksAndSwitchesOffAfterItsTime()
        {
            HealthBase health = null;
            DamageOverTime fire = null;
            // Every timing field is set inside the build callback, so the DamageOverTime component
            // starts with them already in place.
            PlayerLoop.BuildScene(() =>
            {
                health = new GameObject("zombie").AddComponent<HealthBase>();
                health.MaxHealth = 1000f;
                fire = new GameObject("fire").AddComponent<DamageOverTime>();
                fire.transform.parent = health.transform;
                fire.delayTickDamage = 0.1f;
                fire.factorChangePerTick = 2f;
                fire.tickDelta = 0.5f;
                fire.activeTime = 1.9f;
            });
            // Only the first tick has landed at this point, taking 20 from 1000.
            PlayerLoop.Run(20);
            Assert.Equal(980f, health.CurrentHealth);

            // The further 120 matches two more ticks, each doubled by factorChangePerTick 2 from
            // the first 20: 1000 - 20 - 40 - 80 = 860.
            PlayerLoop.Run(70);
            Assert.Equal(860f, health.CurrentHealth);
            // Once activeTime has passed, the component switches off by deactivating its own
            // object.
            Assert.False(fire.gameObject.activeSelf);
        }

        [Fact]
        public void AutoHealHealsPerFrameAndPerSecondUntilItsUnitDies()
        {
            ActionBase unit = Unit("hero", u =>
            {
                var heal = new GameObject("medkit").AddComponent<JEAutoHealObject>();
                heal.transform.parent = u.transform;
                heal.objectHealthToHeal = u.GetComponent<HealthBase>();
                heal.healPerFrame = 1f;
                heal.healPerTime = 20f;
            });
            // 100 - 90 leaves 10 before any healing.
            unit.health.DoDamage(90f, DT.Normal);
            PlayerLoop.Run(6);
            Assert.Equal(20f, unit.health.CurrentHealth, 3);

            // A destroy handler that does nothing keeps the object alive. The second run therefore
            // shows that healing stops because the unit died, not because its object was removed.
            unit.OnDeathEventDestroy += kept => { };
            unit.OnDeath();
            PlayerLoop.Run(6);
            Assert.Equal(20f, unit.health.CurrentHealth, 3);
        }

        [Fact]
        public void HealerWaitsForItsTimeWithoutDamage()
        {
            var health = Make<HealthBase>("tower");
            Make<JEUnitHealthHealer>("healer", h => { h.connectedHealth = health; h.startToHealAfterLastDamage = 1f; h.healthPerSecond = 45f; });
            // Leaves 50. The next 25 frames stay within startToHealAfterLastDamage, so nothing is
            // healed yet.
            health.DoDamage(50f, DT.Normal);
            PlayerLoop.Run(25);
            Assert.Equal(50f, health.CurrentHealth);

            PlayerLoop.Run(10);
            float healed = health.CurrentHealth;
            Assert.True(healed > 50f);
            // A new hit restarts the wait. Twenty-five frames later healing has still not resumed,
            // so the value is exactly healed - 10.
            health.DoDamage(10f, DT.Normal);
            PlayerLoop.Run(25);
            Assert.Equal(healed - 10f, health.CurrentHealth);
        }

        [Fact]
        public void HealthListenerFiresOnDamageAndOnlyOnceWhenItDisables()
        {
            var health = Make<HealthBase>("wall");
            var every = Make<OnTriggerInteraction>("every");
            var once = Make<OnTriggerInteraction>("once");
            Make<HealthListener>("listener", l => { l.connectedHealth = health; l.onDamage = every; });
            // disableAfterTriggered makes this listener fire on the first hit and then turn itself
            // off.
            var onceListener = Make<HealthListener>("first hit", l => { l.connectedHealth = health; l.onDamage = once; l.disableAfterTriggered = true; });

            health.DoDamage(5f, DT.Normal);
            Assert.True(every.triggered && once.triggered);
            // Both relays are cleared so the second hit's effect can be seen on its own.
            every.ResetTriggerInstant();
            once.ResetTriggerInstant();
            health.DoDamage(5f, DT.Normal);

            Assert.True(every.triggered);
            // Only the listener without disableAfterTriggered fires again. The other one is
            // expected to be disabled.
            Assert.False(once.triggered);
            Assert.False(onceListener.enabled);
        }

        [Fact]
        public void DamageLocationsNameHitZonesAndPlacesAndLinkIntoTheHealth()
        {
            HealthBase health = null;
            JETDUnitDamageLocations zones = null;
            GameObject head = null, body = null;
            PlayerLoop.BuildScene(() =>
            {
                health = new GameObject("zombie").AddComponent<HealthBase>();
                head = new GameObject("head");
                head.transform.parent = health.transform;
                body = new GameObject("body");
                body.transform.parent = health.transform;
                zones = health.gameObject.AddComponent<JETDUnitDamageLocations>();
                zones.defaultLocation = body;
                // Only the head has an explicit location, tied to a Headshot type and a collider.
                // The body is reachable only as the default.
                zones.locations.Add(new JETDUnitDamageLocations.Location { place = head, damageType = DT.Headshot, collider = head.AddComponent<SphereCollider>() });
            });
            // Adding the locations component after the health is enough for the health to link it
            // as its locations.
            Assert.Same(zones, health.locations);

            Assert.True(zones.FindHitZone(head, out DT zone));
            Assert.Equal(DT.Headshot, zone);
            // The body is not in the list, so FindHitZone reports false. The zone value is not
            // checked in that case.
            Assert.False(zones.FindHitZone(body, out zone));
            Assert.Same(head, health.GetDamageTypeLocation(DT.Headshot));
            // Fire has no entry, so the lookup falls back to defaultLocation.
            Assert.Same(body, health.GetDamageTypeLocation(DT.Fire));
        }

        [Fact]
        public void KillTimerKillsItsUnitThroughTheActionOrHidesAPlainObject()
        {
            GameObject decoy = null;
            ActionBase unit = Unit("zombie", u =>
            {
                // The unit's timer keeps its default timeAlive. The decoy's timer is set to 0.5
                // and sits on a plain object without an ActionBase.
                u.gameObject.AddComponent<JETDUnitKillTimer>();
                decoy = new GameObject("decoy");
                decoy.AddComponent<JETDUnitKillTimer>().timeAlive = 0.5f;
            });
            GameObject zombie = unit.gameObject;
            bool died = false;
            unit.OnDeathEvent += () => died = true;
            PlayerLoop.Run(20);
            // By 20 frames the decoy is only deactivated, while the unit has not died yet.
            Assert.False(decoy.activeSelf);
            Assert.False(died);

            PlayerLoop.Run(12);
            Assert.True(died);
            Assert.True(unit.health.IsDead);
            // No OnDeathEventDestroy handler is attached, so the unit's object is expected to be
            // destroyed. Unity's bool conversion of a destroyed object is false.
            Assert.False(zombie);
            // A death caused by the kill timer adds no entry to the statistics.
            Assert.Empty(Deaths());
        }

        [Fact]
        public void MaterialManagerRegistersWithItsTopOwnerAndFallsBackToTheNoneEntry()
        {
            // The bullet also carries a Weapon. The manager placed under it registers in the
            // bullet's own dictionary and not the global one.
            var bullet = new GameObject("bullet").AddComponent<SniperTravelBullet>();
            bullet.gameObject.AddComponent<Weapon>();
            var weapon = new GameObject("rifle").AddComponent<Weapon>();
            var part = new GameObject("barrel");
            part.transform.parent = weapon.transform;
            JEMaterialManager inBullet = Manager("metal", m => m.material = JEMaterialManager.MaterialType.Metal, bullet.gameObject);
            // The manager is a child of a weapon part, but it registers with the weapon at the top
            // of that hierarchy.
            JEMaterialManager inWeapon = Manager("metal", m => m.material = JEMaterialManager.MaterialType.Metal, part);
            JEMaterialManager wood = Manager("wood", m => m.material = JEMaterialManager.MaterialType.Wood);
            JEMaterialManager burning = Manager("burning wood", m => { m.material = JEMaterialManager.MaterialType.Wood; m.action = DT.Fire; m.stoppingPower = 25f; });

            Assert.Same(inBullet, bullet.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Metal, DT.Normal));
            Assert.Same(inWeapon, weapon.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Metal, DT.Normal));
            // Both metal managers went to their owners' dictionaries, so the global dictionary has
            // no Metal entry.
            Assert.Null(Globals.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Metal, DT.Normal));
            // No wood manager is set up for Headshot, so the lookup falls back to the wood entry
            // whose action is None.
            Assert.Same(wood, Globals.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Wood, DT.Headshot));
            Assert.Same(burning, Globals.MaterialDictionary.GetMaterial(JEMaterialManager.MaterialType.Wood, DT.Fire));
            // With stoppingPower 25 the expected modifier equals 1 - 25/100.
            Assert.Equal(0.75f, burning.DamageModifier, 5);
        }

        [Fact]
        public void MaterialManagerPlacesPooledHitEffectsAndDecals()
        {
            // The pool manager gets a frame of its own before any effect is requested.
            Make<JERecyclePoolManager>("pools");
            PlayerLoop.Frame();
            JEMaterialManager wood = Manager("wood", m => { m.particleEffects.Add(Prefab("splinters")); m.bulletDecals.Add(Prefab("hole")); });
            var wall = new GameObject("wall");
            var addons = new GameObject("Addons");
            addons.transform.parent = wall.transform;
            var crate = new GameObject("crate");
            // One more frame runs after the scene objects exist and before anything is placed.
            PlayerLoop.Frame();

            wood.InstantiateHitEffect(new Vector3(1f, 2f, 3f), Quaternion.identity);
            var hit = new RaycastHit { normal = Vector3.up };
            // The wall has a child named Addons, so its decal is expected to go under that child.
            // The crate has none, so its decal goes directly under the crate.
            wood.InstantiateBulletDecal(wall, new Vector3(0f, 1f, 0f), hit, Quaternion.identity);
            wood.InstantiateBulletDecal(crate, Vector3.zero, hit, Quaternion.identity);

            GameObject splinters = GameObject.Find("splinters");
            Assert.Equal(new Vector3(1f, 2f, 3f), splinters.transform.position);
            Assert.Equal("hole", addons.transform.GetChild(0).name);
            // The hit point (0, 1, 0) is pushed 0.01 along the upward hit normal.
            Assert.Equal(new Vector3(0f, 1.01f, 0f), addons.transform.GetChild(0).position);
            Assert.Equal("hole", crate.transform.GetChild(0).name);
            // After 151 frames the hit effect is deactivated rather than destroyed, so the same
            // object can still be found and checked.
            PlayerLoop.Run(151);
            Assert.False(splinters.activeSelf);
        }

        [Fact]
        public void NullSoundEntryLogsWhileTheOtherSoundsPlayTheirOwnClip()
        {
            var clips = new Dictionary<string, AudioClip> { ["a"] = new AudioClip(), ["b"] = new AudioClip() };
            JEMaterialManager glass = Manager("glass", m =>
            {
                // The null entry comes first so that some of the twelve plays can land on it.
                m.bulletHitSounds.Add(null);
                foreach (KeyValuePair<string, AudioClip> clip in clips)
                {
                    GameObject sound = Prefab(clip.Key);
                    sound.AddComponent<AudioSource>().clip = clip.Value;
                    m.bulletHitSounds.Add(sound.AddComponent<JESoundClip>());
                }
            });
            PlayerLoop.Frame();
            var log = new StringWriter();
            TextWriter console = Console.Error;
            // Console.Error is redirected so the "null sound" messages can be counted. The finally
            // block puts the original writer back even if PlaySound throws.
            Console.SetError(log);
            try
            {
                for (int i = 0; i < 12; i++)
                    glass.PlaySound(Vector3.zero);
            }
            finally
            {
                Console.SetError(console);
            }

            // FindObjectsOfType skips inactive objects, so the inactive templates are excluded and
            // only the started copies are counted.
            JESoundClip[] playing = UnityEngine.Object.FindObjectsOfType<JESoundClip>();
            int logged = Regex.Matches(log.ToString(), "null sound").Count;
            Assert.True(logged > 0 && playing.Length > 0);
            // Each of the 12 calls does exactly one of two things: it logs the null entry or
            // starts one sound. Both outcomes are required to occur.
            Assert.Equal(12, logged + playing.Length);
            // A playing copy keeps its template's name, which is used to check that it plays that
            // template's own clip.
            Assert.All(playing, s => Assert.True(s.GetComponent<AudioSource>().isPlaying && s.GetComponent<AudioSource>().clip == clips[s.name]));
        }

        [Fact]
        public void EffectFinishedHandsBackItsObjectOrDestroysItWhenTheParticlesEnd()
        {
            var blood = Make<EffectFinished>("blood", e =>
            {
                e.gameObject.AddComponent<ParticleSystem>().duration = 0.5f;
                e.gameObject.AddComponent<TimeScaleIndependentParticleSystem>();
            });
            var handed = new List<GameObject>();
            // The handler deactivates the object itself. The test expects it to be handed over
            // exactly once, after the 0.5 duration has passed.
            blood.OnFinished = done => { handed.Add(done); done.SetActive(false); };
            PlayerLoop.Run(10);
            Assert.Empty(handed);
            PlayerLoop.Run(10);
            Assert.Equal(new[] { blood.gameObject }, handed);

            // No OnFinished handler is set, and the particles have already been simulated 2
            // seconds ahead. The next frame is therefore expected to destroy the object.
            var smoke = Make<EffectFinished>("smoke", e => e.gameObject.AddComponent<ParticleSystem>().Simulate(2f, true, false));
            GameObject smokeObject = smoke.gameObject;
            PlayerLoop.Frame();
            Assert.False(smokeObject);
        }

        [Fact]
        public void ArmorScalesDamageAndConfirmDamageCanRefuseIt()
        {
            // Fire damage is scaled by 0.5. Other types pass through unchanged.
            var health = Make<HealthBase>("tank", h => h.armor.Add(new ArmorType { damageType = DT.Fire, factor = 0.5f }));
            int events = 0;
            health.OnDamageEvent += () => events++;
            var offered = new List<float>();
            // The callback sees the damage after armor (20 for the 40 fire) and refuses every
            // headshot.
            health.OnConfirmDamage = (d, overTime) => { offered.Add(d.damage); return d.typeOfDamage != DT.Headshot; };

            health.DoDamage(40f, DT.Fire);
            health.DoDamage(10f, DT.Normal);
            health.DoDamage(50f, DT.Headshot);

            // 100 - 20 - 10 = 70. The refused 50 is not applied and raises no damage event, so
            // only two events are counted.
            Assert.Equal(70f, health.CurrentHealth);
            Assert.Equal(new[] { 20f, 10f, 50f }, offered);
            Assert.Equal(2, events);
            // With 70 left, 138 fire becomes 69 after armor and falls short, while 140 becomes
            // exactly 70 and kills.
            Assert.False(health.WillKill(138f, DT.Fire));
            Assert.True(health.WillKill(140f, DT.Fire));
        }

        [Fact]
        public void ReactionsFireOnShownDamageOfTheirTypeAndOnlyOnNewOnce()
        {
            var first = Make<OnTriggerInteraction>("first burn");
            var every = Make<OnTriggerInteraction>("every burn");
            var health = Make<HealthBase>("zombie", h =>
            {
                // Two reactions to fire: the first is limited to a new fire, the second fires on
                // every fire hit.
                h.reactions.Add(new DamageReactions { damageType = DT.Fire, onlyOnNew = true, reaction = first });
                h.reactions.Add(new DamageReactions { damageType = DT.Fire, reaction = every });
            });
            // Normal damage matches neither reaction.
            health.DoDamage(5f, DT.Normal);
            Assert.False(first.triggered || every.triggered);
            health.DoDamage(5f, DT.Fire);
            Assert.True(first.triggered && every.triggered);

            first.ResetTriggerInstant();
            every.ResetTriggerInstant();
            // The unit is already burning, so the onlyOnNew reaction stays quiet while the other
            // one fires again.
            health.DoDamage(5f, DT.Fire);
            Assert.False(first.triggered);
            Assert.True(every.triggered);
            every.ResetTriggerInstant();
            // With false as the third argument, even fire damage triggers no reaction.
            health.DoDamage(5f, DT.Fire, false);
            Assert.False(every.triggered);
        }

        [Fact]
        public void OnlyTheKillingBlowKillsAndTheDeadTakeNothingUntilEnabledAgain()
        {
            var health = Make<HealthBase>("zombie");
            // Sixty of 100 does not kill, so DoDamage returns false.
            Assert.False(health.DoDamage(60f, DT.Normal));
            // 40 + 80 is capped at the maximum of 100.
            health.AddHealth(80f);
            Assert.Equal(100f, health.CurrentHealth);
            // Back to 40: 39 would leave 1, while exactly 40 kills.
            health.DoDamage(60f, DT.Normal);
            Assert.False(health.WillKill(39f, DT.Normal));
            Assert.True(health.WillKill(40f, DT.Normal));

            Assert.True(health.DoDamage(40f, DT.Normal));
            Assert.True(health.IsDead);
            // Once dead, the health takes no damage, reports no killing blow even for 500, and
            // ignores healing, so it stays at 0.
            Assert.False(health.DoDamage(40f, DT.Normal));
            Assert.False(health.WillKill(500f, DT.Normal));
            health.AddHealth(50f);
            Assert.Equal(0f, health.CurrentHealth);

            // Turning the object off and on again revives it at full health.
            health.gameObject.SetActive(false);
            health.gameObject.SetActive(true);
            Assert.False(health.IsDead);
            Assert.Equal(100f, health.CurrentHealth);
        }

        [Fact]
        public void DeathIsRecordedOnceUnderItsTypeUnlessDontRegister()
        {
            ActionBase zombie = Unit("zombie", u => { u.TargetType = (int)Globals.TargetType.Infantry; u.exactType = Globals.TargetExactType.Zombie; });
            ActionBase decoy = Unit("decoy");
            GameObject zombieObject = zombie.gameObject;
            int events = 0;
            bool deadAtEvent = false, hitAgain = true;
            // The handler records the health state on its first call and tries to damage the dead
            // unit from inside the event.
            zombie.OnDeathEvent += () =>
            {
                // Any further call of the handler is only counted, so a repeated event would show
                // up as events > 1.
                if (++events > 1) return;
                deadAtEvent = zombie.health.IsDead;
                hitAgain = zombie.health.DoDamage(10f, DT.Fire);
            };
            GameObject taken = null;
            decoy.OnDeathEventDestroy += o => taken = o;

            Assert.True(zombie.health.DoDamage(150f, DT.Headshot));
            // A DontRegister blow still kills and returns true, but it records no death.
            Assert.True(decoy.health.DoDamage(150f, DT.DontRegister));
            // The removal of the dead objects is checked after this frame.
            PlayerLoop.Frame();

            Assert.Equal(1, events);
            Assert.True(deadAtEvent);
            Assert.False(hitAgain);
            GlobalStatistics.DeathDescriptor death = Assert.Single(Deaths());
            // The single descriptor carries the unit's target type and exact type and the killing
            // blow's damage type.
            Assert.Equal((Globals.TargetType.Infantry, Globals.TargetExactType.Zombie, DT.Headshot), (death.targetType, death.exactType, death.damageType));
            // The zombie has no destroy handler, so its object is gone. The decoy's object is
            // handed to its handler instead.
            Assert.False(zombieObject);
            Assert.Same(decoy.gameObject, taken);
        }

        [Fact]
        public void DelayedDeathRemovesAfterItsDelayAndAPooledUnitDiesAgain()
        {
            ActionBase unit = Unit("tower");
            int events = 0, removed = 0;
            unit.OnDeathEvent += () => events++;
            unit.OnDeathEventDestroy += o => { removed++; o.SetActive(false); };
            // The death is raised now, and the object's removal waits for the 1-second delay.
            unit.OnDeath(1f);
            PlayerLoop.Run(20);
            // A second OnDeath during the wait adds neither another event nor an early removal.
            unit.OnDeath();
            Assert.Equal((1, 0), (events, removed));
            // Thirty-five frames in all pass the delay, and the object is handed over once.
            PlayerLoop.Run(15);
            Assert.Equal((1, 1), (events, removed));

            // A reactivated unit, as a pooled one would be, is alive at full health. 100 damage
            // kills it again, raises a second event and removal, and records a second death.
            unit.gameObject.SetActive(true);
            Assert.True(unit.health.DoDamage(100f, DT.Normal));
            Assert.Equal((2, 2), (events, removed));
            Assert.Equal(2, Deaths().Count);
        }
    }
}
