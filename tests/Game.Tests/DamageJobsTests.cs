/*
 * Exercises damage groups, damage switches and the wave generator by building small Unity scenes
 * and stepping them with PlayerLoop. The helpers build units, groups, shells, muzzles, prefabs and
 * lanes, and Fire drives a group directly with every infantry on the grid as its candidate
 * targets. A unit's grid entry exists only after a frame has run, so tests that rely on area or
 * range lookups run PlayerLoop.Frame() before firing. The assertions read 100 as a unit's starting
 * health, so 20 damage shows as 80.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Health;
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class DamageJobsTests : SceneTest
    {
        const Globals.TargetType Infantry = Globals.TargetType.Infantry;

        /// <summary>
        /// Static grid references, recycle pools and the active spawn system outlive a test, so
        /// each test resets them before it starts. gameIsActive starts true because kill counting
        /// depends on it.
        /// </summary>
        public DamageJobsTests()
        {
            GridManager.ClearAllStaticReferences();
            JERecyclePool.ClearPools();
            JESniperAdditiveGameLoading.gameIsActive = true;
            JETDSpawnSystem.ActiveMainSystem = null;
        }

        /// <summary>A unit with health, an attack system and a grid entry (made at its first frame) at x.</summary>
        static JETDUnit Unit(string name, float x, Globals.TargetType type = Infantry, Action<JETDUnitAttack> attack = null)
        {
            // unit is assigned inside the callback, so returning it relies on BuildScene having
            // invoked that callback before it returns.
            JETDUnit unit = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                go.transform.position = new Vector3(x, 0f, 0f);
                var grid = go.AddComponent<GridObject>();
                grid.ObjectType = type;
                grid.sizeRadius = 0.5f;
                go.AddComponent<HealthBase>();
                unit = go.AddComponent<JETDUnit>();
                unit.attackSystem = go.AddComponent<JETDUnitAttack>();
                // The hook runs after the attack system is attached, so a caller can set its
                // targets, damage and range on a finished unit.
                attack?.Invoke(unit.attackSystem);
            });
            return unit;
        }

        /// <summary>A damage group aimed at infantry, with the empty arrays the inspector saves.</summary>
        static JEDamageGroup Group(string name, Action<JEDamageGroup> inspector = null)
        {
            return Make<JEDamageGroup>(name, g =>
            {
                g.muzzlePosition = new GameObject[0];
                g.TargetTypes = new[] { Infantry };
                // The caller's hook runs last, so it can override the default muzzles and infantry
                // targeting.
                inspector?.Invoke(g);
            });
        }

        static void Burn(JEDamageGroup g, float seconds, float damage)
        {
            // Gives the group a Fire damage-over-time effect of the given length and damage. Tests
            // that check a burn add this through the group's damageOverTime field.
            g.damageOverTime = g.gameObject.AddComponent<JEDamageOverTimeEditor>();
            g.damageOverTime.damageOverTime = new JEDamageOverTime(Globals.DamageType.Fire, null, seconds, damage, 0.5f);
        }

        /// <summary>A pooled shell prefab: a Projectile dealing through its own damage group.</summary>
        static GameObject Shell(Action<JEDamageGroup> inspector = null)
        {
            // The prefab stays inactive and no shell is found by name after the shells land, so
            // the live shells are separate objects from this prefab.
            var prefab = new GameObject("shell");
            prefab.SetActive(false);
            var shell = prefab.AddComponent<Projectile>();
            shell.damage = prefab.AddComponent<JEDamageGroup>();
            shell.damage.muzzlePosition = new GameObject[0];
            inspector?.Invoke(shell.damage);
            return prefab;
        }

        static GameObject Muzzle(float y)
        {
            var muzzle = new GameObject("muzzle");
            muzzle.transform.position = new Vector3(0f, y, 0f);
            return muzzle;
        }

        /// <summary>Executes the group on the target as a unit's attack does, the infantry on the grid as its targets.</summary>
        static void Fire(JEDamageGroup group, HealthBase target, float damage, JETDUnit attacker = null)
        {
            // The target list is rebuilt on every call from the grid's current infantry, so units
            // added or removed between calls are seen. The source is the group's own object, and
            // the damage type is Normal.
            int bits = Globals.SetupBits(new[] { Infantry });
            var targets = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(bits, targets);
            group.ExecuteDamage(group.gameObject, attacker, target, damage, bits, targets, Globals.DamageType.Normal, null);
        }

        /// <summary>A unit prefab as saved: inactive, its health linked.</summary>
        static GameObject UnitPrefab(string name, float health)
        {
            var prefab = new GameObject(name);
            prefab.SetActive(false);
            var unit = prefab.AddComponent<JETDUnit>();
            unit.health = prefab.AddComponent<HealthBase>();
            // MaxHealth and baseHealth hold the same value. The generator test expects the
            // 50-health walker to rank weaker than the 400-health brute.
            unit.health.MaxHealth = unit.baseHealth = health;
            return prefab;
        }

        static JETDPath Lane(string name, float x, params JETDPath[] siblings)
        {
            // Each lane is a single node at (x, 0, 0). Siblings are lanes that the generator
            // spreads over with it, as the side lane at x 2 shows.
            return Make<JETDPath>(name, p => { p.locations.Add(new JETDPathNode.PathNodeData(new Vector3(x, 0f, 0f))); p.laneSiblings.AddRange(siblings); });
        }

        static float[] Healths(params JETDUnit[] units)
        {
            // Values come back in argument order, so the asserts can compare whole arrays.
            return units.Select(u => u.GetHealth().CurrentHealth).ToArray();
        }

        [Fact]
        public void AttackDealsItsGroupsDamageAndDamageOverTimeAndTurnsTheTargetOnTheAttacker()
        {
            // The zombie stands 3 from the tower, which is inside the 5 attack range. A 100 s gap
            // between attacks means only one hit lands during the test.
            JETDUnit zombie = Unit("zombie", 3f);
            var relay = Make<OnTriggerInteraction>("activated");
            var group = Group("torch", g => { Burn(g, 1f, 10f); g.onActivation = relay; g.setAttackerOnTarget = true; });
            JETDUnit tower = Unit("tower", 0f, Globals.TargetType.Building, a =>
            {
                a.targetTypes = new[] { Infantry };
                a.damage = 30f;
                a.attackRange = 5f;
                a.timeBetweenAttacks = 100f;
                a.damageGroups.Add(group);
            });
            PlayerLoop.Frame();

            HealthBase health = zombie.GetHealth();
            // The first frame registers the grid entries and lets the tower attack: 100 − 30 = 70.
            Assert.Equal(70f, health.CurrentHealth);
            Assert.True(relay.triggered);
            Assert.Same(tower.GetComponent<GridObject>().sphereObject, zombie.attackSystem.forcedTarget);
            PlayerLoop.Run(45);
            // The burn deals 10 over 1 s, so after 45 more frames the health sits near 60. The
            // band allows for tick timing, and the empty list shows the effect has expired.
            Assert.InRange(health.CurrentHealth, 55f, 60f);
            Assert.Empty(health.damageOverTime);
        }

        [Fact]
        public void AreaDamageHitsAtMostMaxTargetsOfItsTypesInRange()
        {
            // Distances from main are 1 (near), 2 (next), 2.4 (last) and 7 (far). Only far is
            // outside the 3 area range.
            JETDUnit main = Unit("main", 1f), near = Unit("near", 2f), next = Unit("next", 3f), last = Unit("last", 3.4f), far = Unit("far", 8f);
            JETDUnit wall = Unit("wall", 1.5f, Globals.TargetType.Building);
            var group = Group("blast", g => { g.useAreaDamage = true; g.areaDamageRange = 3f; g.maxTargets = 2; });
            PlayerLoop.Frame();

            Fire(group, main.GetHealth(), 20f);

            // The main target takes its hit without using an area slot. maxTargets 2 then stops at
            // near and next, so last is spared although it is in range. The wall is a Building and
            // is never a candidate.
            Assert.Equal(new[] { 80f, 80f, 80f, 100f, 100f, 100f }, Healths(main, near, next, last, far, wall));
        }

        [Fact]
        public void AroundTargetCurveSetsTheRangeAroundTheTargetByItsDistance()
        {
            JETDUnit main = Unit("main", 5f), near = Unit("near", 6.5f), far = Unit("far", 9f);
            var group = Group("shrapnel", g =>
            {
                g.useAreaOfEffectAroundTarget = true;
                g.areaOfEffectAroundTarget = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(10f, 4f));
            });
            PlayerLoop.Frame();

            Fire(group, main.GetHealth(), 20f);

            // 5 from the group the curve gives a range of 2 around the target.
            Assert.Equal(new[] { 80f, 80f, 100f }, Healths(main, near, far));
        }

        [Fact]
        public void ProjectileFromEachMuzzleDealsItsDamageWhenItArrives()
        {
            HealthBase target = Unit("target", 10f).GetHealth();
            // Two muzzles send one shell each, and each shell deals the full 25 on arrival.
            var group = Group("cannon", g => { g.projectile = Shell(); g.muzzlePosition = new[] { Muzzle(0f), Muzzle(1f) }; });
            PlayerLoop.Frame();

            Fire(group, target, 25f);
            PlayerLoop.Run(10);
            // After 10 frames the shells are still in flight. By frame 20 both have landed: 100 −
            // 2 × 25 = 50. No active shell remains afterwards.
            Assert.Equal(100f, target.CurrentHealth);
            PlayerLoop.Run(10);
            Assert.Equal(50f, target.CurrentHealth);
            Assert.Null(GameObject.Find("shell"));
        }

        [Fact]
        public void KillIsCountedAndSavedForTheDamageTypeOnlyWhileAGameIsActive()
        {
            HealthBase first = Unit("first", 1f).GetHealth(), second = Unit("second", 2f).GetHealth();
            // Kills are counted per damage type, so the group gets a damage type tag.
            var group = Group("rifle", g => g.damageType = new JETag.JETagSimple { idx = 3001 });

            Fire(group, first, 60f);
            // 60 of 100 is not a kill, so the count stays 0. The second shot kills.
            Assert.Equal(0, group.TimesKilled);
            Fire(group, first, 60f);
            // The count is read after a prefs reload, which checks that the kill was saved and not
            // only held in memory.
            PlayerPrefs.Reload();
            Assert.Equal(1, group.TimesKilled);

            // With no game active a kill still happens but is not counted.
            JESniperAdditiveGameLoading.gameIsActive = false;
            Fire(group, second, 150f);
            Assert.True(second.IsDead);
            Assert.Equal(1, group.TimesKilled);
        }

        [Fact]
        public void SwitchSwapsTheActiveGroupUntilASwitchToNoneRestoresIt()
        {
            HealthBase target = Unit("target", 1f).GetHealth();
            var frost = Group("frost", g => { g.inheretDamage = false; g.damage = 5f; g.inheretDamageType = false; g.currentDamageType = Globals.DamageType.Fire; });
            var gun = Group("gun");
            var upgrade = Make<JEDamageGroupSwitch>("upgrade", s => { s.groupToSwitchOn = gun; s.groupToSetAsActive = frost; });
            // Creating a switch that names an active group applies that group to gun at once and
            // leaves the switch disabled.
            Assert.False(upgrade.enabled);
            Assert.Equal(5f, gun.GetDamage(20f));
            // The active group's own values replace gun's: 5 damage instead of the 20 passed in,
            // and Fire instead of Normal.
            Assert.Equal(Globals.DamageType.Fire, gun.DamageType(Globals.DamageType.Normal));
            Fire(gun, target, 20f);
            Assert.Equal(95f, target.CurrentHealth);

            // A switch with no group to set as active restores gun's own behaviour, so the next
            // shot deals the full 20: 95 − 20 = 75.
            Make<JEDamageGroupSwitch>("restore", s => s.groupToSwitchOn = gun);
            Fire(gun, target, 20f);
            Assert.Equal(75f, target.CurrentHealth);
            upgrade.enabled = true;
            // Re-enabling the first switch applies frost again.
            Assert.Same(frost, gun.activeSwitch);
        }

        [Fact]
        public void GeneratorBuildsWavesOfLanesFromItsRankedUnitsThatTheSystemReleases()
        {
            GameObject walker = UnitPrefab("walker", 50f), brute = UnitPrefab("brute", 400f);
            JETDPath side = Lane("side", 2f);
            JETDPath left = Lane("left", 0f, side), right = Lane("right", 10f);
            var warning = Make<WarningLocationPathConnector>("warning", w => w.paths = new[] { left });
            var modifier = Make<JETDSpawnGroupModifier>("generator", m =>
            {
                // Prefabs are listed strongest first on purpose, so the ranking step has to
                // reorder them.
                m.defaultPrefabs = new[] { brute, walker };
                m.defaultPaths = new[] { left, right };
                m.allWarningPathConnectors = new List<WarningLocationPathConnector> { warning };
                m.difficultyCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 1f));
                m.strengthUpperLimitCurve = new AnimationCurve(new Keyframe(0f, 1f));
                m.strengthLowerLimitCurve = new AnimationCurve(new Keyframe(0f, 0f));
                m.waveLength = 20f;
                m.waves = Enumerable.Range(0, 2).Select(i => new JETDSpawnGroupModifier.Wave { locks = new List<JETDSpawnGroupModifier.LaneLock>() }).ToArray();
            });

            modifier.Generate();

            // Units are ranked by strength and come back weakest first.
            Assert.Equal(new[] { walker, brute }, modifier.unitsInOrderOfStrength.Select(u => u.prefab));
            JETDSpawnSystem system = modifier.generatedSpawnSystem;
            Assert.Same(modifier.transform, system.transform.parent);
            // Only the second wave is shown before the level switch at a non-zero time.
            Assert.Equal(new[] { 0f, 40f }, system.waves.Select(w => w.showBeforeLevelSwitch));
            foreach (JETDSpawnSystem.Wave wave in system.waves)
            {
                Assert.Equal(new[] { warning }, wave.warningLocationsAndPaths);
                Assert.Equal(new[] { left, right }, wave.wave.spawnGroupList.Select(l => l.path));
                // left reaches two path nodes (itself and its sibling side), while right has no
                // sibling and reaches one.
                Assert.Equal(new[] { 2, 1 }, wave.wave.spawnGroupList.Select(l => l.groups.Single().group.paths.Count));
                foreach (JETDSpawnGroup.PathNode node in wave.wave.spawnGroupList.SelectMany(l => l.groups[0].group.paths))
                {
                    Assert.NotEmpty(node.spawnObjects);
                    // Every node has at least one unit, and each unit has its own release time.
                    Assert.Equal(node.spawnObjects.Count, node.releaseTime.Count);
                }
            }
            // Generating a wave leaves one lock per generated lane, in the order of the default
            // paths.
            Assert.Equal(new[] { left, right }, modifier.waves[1].locks.Select(l => l.path));

            PlayerLoop.Run(60);
            JETDUnit[] spawned = Object.FindObjectsOfType<JETDUnit>();
            Assert.NotEmpty(spawned);
            Assert.Equal(spawned.Length, system.aliveZombies);
            // After 60 frames every spawned unit stands on one of the lane nodes, and the system's
            // alive count matches what is in the scene.
            Assert.All(spawned, u => Assert.Contains(u.transform.position.x, new[] { 0f, 2f, 10f }));
        }

        /// <summary>A generator of the given waves over the given default lanes, ranking a walker and a brute.</summary>
        static JETDSpawnGroupModifier Generator(JETDPath[] lanes, params JETDSpawnGroupModifier.Wave[] waves)
        {
            // Builds the same generator as the test above but with no warning connectors, so that
            // tests can vary only the lanes and waves.
            GameObject walker = UnitPrefab("walker", 50f), brute = UnitPrefab("brute", 400f);
            return Make<JETDSpawnGroupModifier>("generator", m =>
            {
                m.defaultPrefabs = new[] { brute, walker };
                m.defaultPaths = lanes;
                m.allWarningPathConnectors = new List<WarningLocationPathConnector>();
                m.difficultyCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 1f));
                m.strengthUpperLimitCurve = new AnimationCurve(new Keyframe(0f, 1f));
                m.strengthLowerLimitCurve = new AnimationCurve(new Keyframe(0f, 0f));
                m.waveLength = 20f;
                m.waves = waves;
            });
        }

        static JETDSpawnGroupModifier.Wave GenWave(params JETDSpawnGroupModifier.LaneLock[] locks)
        {
            return new JETDSpawnGroupModifier.Wave { locks = locks.ToList() };
        }

        [Fact]
        public void GeneratedLaneWaitsOutItsExtraGroupAndSkipsAnEmptySlot()
        {
            JETDPath left = Lane("left", 0f);
            var ambush = Make<JETDSpawnGroup>("ambush", g => g.totalTime = 5f);
            var lane = new JETDSpawnGroupModifier.LevelData { path = new[] { left } };
            // The first extra entry has no group, so it is an empty slot the generator must skip.
            lane.extraGroups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime());
            lane.extraGroups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime { group = ambush });
            JETDSpawnGroupModifier.Wave wave = GenWave();
            wave.laneSpecific.Add(lane);
            JETDSpawnGroupModifier modifier = Generator(new[] { left }, wave);

            modifier.Generate();

            List<JETDSpawnSystem.TDSpawnGroupWithTime> groups = modifier.generatedSpawnSystem.waves[0].wave.spawnGroupList.Single().groups;
            // One generated group plus the ambush makes 2; the empty slot adds nothing.
            Assert.Equal(2, groups.Count);
            Assert.Equal(5f, groups[1].group.totalTime);
            // Generated releases start only after the ambush's 5 s have run out.
            Assert.True(groups[0].group.paths[0].releaseTime.Min() >= 5f);
        }

        [Fact]
        public void LaneLockedBeforeItsWaveWasGeneratedIsGenerated()
        {
            JETDPath left = Lane("left", 0f), right = Lane("right", 10f);
            // The lock on left is set before anything has been generated for it. A locked lane
            // with no groups yet still gets generated.
            JETDSpawnGroupModifier modifier = Generator(new[] { left, right }, GenWave(new JETDSpawnGroupModifier.LaneLock { path = left, locked = true }));

            modifier.Generate();

            JETDSpawnSystem.SpawnGroupList[] lanes = modifier.generatedSpawnSystem.waves[0].wave.spawnGroupList;
            Assert.Equal(new[] { left, right }, lanes.Select(l => l.path));
            Assert.All(lanes, l => Assert.NotEmpty(l.groups[0].group.paths[0].spawnObjects));
        }

        [Fact]
        public void EachLaneSpecificEntryGetsALockThatKeepsItsLane()
        {
            JETDPath left = Lane("left", 0f), right = Lane("right", 10f);
            JETDSpawnGroupModifier.Wave wave = GenWave();
            wave.laneSpecific.Add(new JETDSpawnGroupModifier.LevelData { path = new[] { left } });
            wave.laneSpecific.Add(new JETDSpawnGroupModifier.LevelData { path = new[] { right } });
            JETDSpawnGroupModifier modifier = Generator(new[] { left, right }, wave);
            modifier.Generate();
            // Each lane-specific entry receives its own lock, in entry order.
            Assert.Equal(new[] { left, right }, wave.locks.Select(l => l.path));

            JETDSpawnGroupWave made = modifier.generatedSpawnSystem.waves[0].wave;
            JETDSpawnGroup kept = made.spawnGroupList[0].groups[0].group, redone = made.spawnGroupList[1].groups[0].group;
            wave.locks[0].locked = true;
            // Regenerating with left locked must keep left's group object and rebuild right's.
            modifier.Generate();
            Assert.Same(kept, made.spawnGroupList[0].groups[0].group);
            Assert.NotSame(redone, made.spawnGroupList[1].groups[0].group);
            // Only two spawn groups are found under the wave, so the rebuilt lane's old group is
            // not among them.
            Assert.Equal(2, made.GetComponentsInChildren<JETDSpawnGroup>().Length);
        }

        /// <summary>Only the main target, when the area group reaches it, counts as hit; a neighbour does not.</summary>
        [Fact]
        public void AreaGroupStillLeavesTheMainTargetItsOwnHit()
        {
            JETDUnit main = Unit("main", 1f), near = Unit("near", 2f);
            var splash = Group("splash", g => g.inheretDamageFactor = 0.5f);
            var group = Group("blast", g => { g.useAreaDamage = true; g.areaOfEffectDamageGroup = splash; });
            PlayerLoop.Frame();

            Fire(group, main.GetHealth(), 20f);

            // near takes the splash group's half of 20, which is 10. main takes the full 20 once
            // and no splash on top: 80, not 70.
            Assert.Equal(new[] { 80f, 90f }, Healths(main, near));
        }

        [Fact]
        public void MainTargetIsHitOnceAndOnlyTakesAnAreaSlotWhenNotExcluded()
        {
            JETDUnit main = Unit("main", 1f), near = Unit("near", 2f);
            var group = Group("blast", g => { g.useAreaDamage = true; g.maxTargets = 1; g.excludeCurrentTargetInAreaDamage = false; });
            PlayerLoop.Frame();

            // With the main target not excluded it fills the only area slot. It is hit once, not
            // twice, and near is left alone.
            Fire(group, main.GetHealth(), 20f);
            Assert.Equal(new[] { 80f, 100f }, Healths(main, near));

            group.excludeCurrentTargetInAreaDamage = true;
            Fire(group, main.GetHealth(), 20f);
            // Excluded, the main target no longer uses the slot, so near takes it: main 80 − 20 =
            // 60 and near 80.
            Assert.Equal(new[] { 60f, 80f }, Healths(main, near));
        }

        [Fact]
        public void ExecutionProbabilityRunsThatShareOfTheCalls()
        {
            HealthBase target = Unit("target", 1f).GetHealth();
            // Health is raised so that 400 hits of 1 can never kill the target.
            target.CurrentHealth = 1000f;
            var group = Group("crit", g => g.executionProbability = 0.25f);

            for (int n = 0; n < 400; n++)
                Fire(group, target, 1f);
            // At 0.25 the expected total is 400 × 0.25 = 100. The band of ±30 allows for chance.
            Assert.InRange(1000f - target.CurrentHealth, 70f, 130f);

            group.executionProbability = 0f;
            float before = target.CurrentHealth;
            for (int n = 0; n < 100; n++)
                Fire(group, target, 1f);
            Assert.Equal(before, target.CurrentHealth);
        }

        /// <summary>The switched-in group is told that a shell fired it, as the shell's own group was.</summary>
        [Fact]
        public void SwitchedShellGroupPutsItsImpactWhereTheShellLands()
        {
            HealthBase target = Unit("target", 10f).GetHealth();
            // The spark is inactive, so an active object named spark can exist only after an
            // impact has put one in the scene.
            var spark = new GameObject("spark");
            spark.SetActive(false);
            var burst = Group("burst", g => g.impactEffect = spark);
            GameObject shell = Shell();
            // The switch targets the shell prefab's own group, so every shell fired from this
            // prefab deals through burst instead.
            Make<JEDamageGroupSwitch>("upgrade", s => { s.groupToSwitchOn = shell.GetComponent<JEDamageGroup>(); s.groupToSetAsActive = burst; });
            var group = Group("cannon", g =>
            {
                g.projectile = shell;
                g.muzzlePosition = new[] { Muzzle(0f) };
                g.useDistancedBasedProjectileOffset = true;
                // A constant offset of 1 makes the shell land away from the target's position.
                g.distanceBasedProjectileOffset = new AnimationCurve(new Keyframe(0f, 1f));
            });
            PlayerLoop.Frame();

            Fire(group, target, 20f);
            Transform shot = Object.FindObjectOfType<Projectile>().transform;
            PlayerLoop.Run(20);

            // Damage still reaches the target: 100 − 20 = 80.
            Assert.Equal(80f, target.CurrentHealth);
            Assert.NotEqual(target.transform.position, shot.position);
            // The spark is placed where the shell came down, not at the target.
            Assert.Equal(shot.position, GameObject.Find("spark").transform.position);
        }

        /// <summary>Split shells share the damage, each scaled by the split factor; whole ones count per muzzle.</summary>
        [Fact]
        public void PredictionsMatchTheDamageOfSplitAndWholeShells()
        {
            HealthBase target = Unit("target", 10f).GetHealth();
            // A Fire armor factor of 0 cancels the burn, so only direct hits change health.
            target.armor.Add(new ArmorType { damageType = Globals.DamageType.Fire, factor = 0f });
            var group = Group("shotgun", g =>
            {
                g.projectile = Shell(s => Burn(s, 2f, 10f));
                g.muzzlePosition = new[] { Muzzle(0f), Muzzle(1f), Muzzle(-1f) };
                g.splitDamageFactor = 0.8f;
            });
            PlayerLoop.Frame();
            // Whole shells deal the full damage from each of the three muzzles: 3 × 30 = 90. Each
            // shell's burn of 10 over 2 s adds up to 15 per second.
            Assert.Equal(90f, group.GetDamage(30f));
            Assert.Equal(15f, group.GetDPS());

            group.splitDamagePerProjectile = true;
            Assert.Equal(5f, group.GetDPS());
            // Split shells share the 30, each getting 10, and each share is scaled by 0.8: 3 × 8 =
            // 24.
            Assert.Equal(24f, group.GetDamage(30f), 3);
            Fire(group, target, 30f);
            PlayerLoop.Run(20);
            // The shot lands as predicted: 100 − 24 = 76, and the burn is cancelled by the armor.
            Assert.Equal(76f, target.CurrentHealth, 3);
        }
    }
}
