/*
 * Scene tests for the tower-defense unit jobs: lanes and forks, the spawn system and its waves,
 * movement, beacons, attacks, rewards on death or at the goal, and grid registration through the
 * recycle pool. Helpers build lanes inside BuildScene, prepare inactive unit templates and hand
 * out live units through JERecyclePool.Create. Each test then advances PlayerLoop and checks
 * positions, health, counters and grid membership. Frame counts assume 30 frames per second: a
 * speed-5 unit covers 10 units in 60 frames. Many of these systems keep static state, so the
 * constructor clears it before every test.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class UnitJobsTests : SceneTest
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so this runs before every test
        /// and puts every static these tests read or change back to a known start.
        /// </summary>
        public UnitJobsTests()
        {
            GridManager.ClearAllStaticReferences();
            JETDSpawnSystem.ActiveMainSystem = null;
            JERecyclePool.ClearPools();
            JEBuilderActionPointManager.CurrentActionPoints = 0;
            // A coin factor of 1 keeps coin rewards equal to coinsReceived unless a test adds a
            // preference manager.
            JETDUnitPreferenceManager.globalCoinFactor = 1f;
            SniperHealth.Current = null;
            JESniperAdditiveGameLoading.gameIsActive = false;
            JESniperAdditiveGameLoading.FixedAP = false;
            GlobalStatistics.CurrentLevel = null;
        }

        /// <summary>A lane through the points, its nodes as children.</summary>
        static JETDPath Lane(JETDPath.OnCompletion completion, params Vector3[] points)
        {
            JETDPath path = null;
            PlayerLoop.BuildScene(() =>
            {
                // Nodes are added to path.nodes in argument order, and the tests read
                // lane.locations by the same index.
                path = new GameObject("lane").AddComponent<JETDPath>();
                path.completion = completion;
                foreach (Vector3 p in points)
                {
                    var node = new GameObject("node").AddComponent<JETDPathNode>();
                    node.transform.parent = path.transform;
                    node.transform.position = p;
                    path.nodes.Add(node);
                }
            });
            return path;
        }

        /// <summary>An inactive unit prefab: unit, health, grid entry, finder and rewards.</summary>
        static GameObject UnitPrefab(string name, float speed = 5f, float health = 100f, Globals.TargetExactType exact = Globals.TargetExactType.Zombie)
        {
            // The template is inactive, so Unity runs none of its scripts; only units handed out
            // by JERecyclePool.Create walk, fight or join the grid.
            var go = new GameObject(name);
            go.SetActive(false);
            var unit = go.AddComponent<JETDUnit>();
            unit.baseWalkSpeed = speed;
            unit.baseHealth = health;
            unit.TargetType = (int)Globals.TargetType.Infantry;
            unit.exactType = exact;
            // unitType is the key JEDamageGroup.KillsOfType counts kills by.
            unit.unitType = new JETag.JETagSimple { idx = 2002 };
            go.AddComponent<HealthBase>();
            var grid = go.AddComponent<GridObject>();
            grid.ObjectType = Globals.TargetType.Infantry;
            grid.sizeRadius = 0.5f;
            go.AddComponent<JETDFindClosestPath>();
            var prefs = go.AddComponent<JETDUnitPreferences>();
            // Rewards the asserts rely on: reaching the goal costs 3 lives (base 20 to 17), and a
            // kill pays 2 coins times the coin factor (3 with 1.5) plus 4 action points.
            prefs.owner = unit;
            prefs.lifesTaken = 3;
            prefs.coinsReceived = 2;
            prefs.apsRecievedOnDeath = 4;
            return go;
        }

        static JETDUnitAttack AddAttack(GameObject prefab, float damage, float range = 2f, float time = 1f, GameObject on = null)
        {
            // The attack can live on a child object, but the template's attackSystem always points
            // at the newest attack, so with several calls the last one wins unless it is set
            // again.
            var attack = (on ?? prefab).AddComponent<JETDUnitAttack>();
            attack.targetTypes = new[] { Globals.TargetType.Infantry };
            attack.damage = damage;
            attack.attackRange = range;
            attack.timeBetweenAttacks = time;
            prefab.GetComponent<JETDUnit>().attackSystem = attack;
            return attack;
        }

        static JETDUnit Place(GameObject prefab, Vector3 pos)
        {
            return JERecyclePool.Create(prefab, pos, Quaternion.identity).GetComponent<JETDUnit>();
        }

        static JETDUnit Spawn(GameObject prefab, JETDPath lane, int node = 0)
        {
            // The unit is placed on the chosen node's position, then given the lane and that node
            // as where it starts.
            JETDUnit unit = Place(prefab, lane.locations[node].pos);
            unit.SetNewPathAndStartNode(lane, node);
            return unit;
        }

        static HealthBase Base()
        {
            // The player's base with 20 health, returned as the HealthBase that goal damage
            // lowers.
            return Make<SniperHealth>("base", s => s.gameObject.AddComponent<HealthBase>().MaxHealth = 20f).healthBase;
        }

        static bool OnGrid(Globals.TargetType type, Component c)
        {
            // Gathers the grid entries for one target type, passed as a bit in the mask, then
            // looks for this object's entry. An entry flagged removed does not count, so an object
            // can be listed yet be off the grid.
            var list = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(1 << (int)type, list);
            foreach (GridManager.SphereObject s in list)
                if (s.gameObject == c.gameObject && !s.removed)
                    return true;
            return false;
        }

        static float Health(JETDUnit unit)
        {
            return unit.GetHealth().CurrentHealth;
        }

        [Fact]
        public void SpawnSystemReleasesWavesOntoTheirLanesAndCompletes()
        {
            Base();
            JETDPath main = Lane(JETDPath.OnCompletion.LoseLife, new Vector3(0f, 0f, 0f), new Vector3(10f, 0f, 0f));
            JETDPath side = Lane(JETDPath.OnCompletion.LoseLife, new Vector3(0f, 0f, 5f), new Vector3(10f, 0f, 5f));
            main.laneSiblings.Add(side);
            GameObject zombie = UnitPrefab("zombie");
            JETDSpawnSystem system = null;
            PlayerLoop.BuildScene(() =>
            {
                var first = new GameObject("g1").AddComponent<JETDSpawnGroup>();
                first.paths.Add(new JETDSpawnGroup.PathNode { spawnObjects = { zombie, zombie }, releaseTime = { 0f, 1f } });
                var second = new GameObject("g2").AddComponent<JETDSpawnGroup>();
                second.paths.Add(new JETDSpawnGroup.PathNode());
                second.paths.Add(new JETDSpawnGroup.PathNode { spawnObjects = { zombie }, releaseTime = { 0f } });
                JETDSpawnSystem.Wave Wave(JETDSpawnGroup g, float offset)
                {
                    var wave = new GameObject("wave").AddComponent<JETDSpawnGroupWave>();
                    var list = new JETDSpawnSystem.SpawnGroupList { path = main };
                    list.groups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime { group = g, offsetTime = offset });
                    wave.spawnGroupList = new[] { list };
                    return new JETDSpawnSystem.Wave { wave = wave, additonalOutroTime = 2f };
                }
                system = new GameObject("spawns").AddComponent<JETDSpawnSystem>();
                system.waves = new[] { Wave(first, 0.5f), Wave(second, 0f) };
            });
            Assert.Same(system, JETDSpawnSystem.ActiveMainSystem);

            // 10 frames (0.33 s) is before the first group's 0.5 s offset, so nothing is alive; at
            // 20 frames (0.67 s) the first zombie, with release time 0, is out.
            PlayerLoop.Run(10);
            Assert.Equal(0, system.aliveZombies);
            PlayerLoop.Run(10);
            Assert.Equal(1, system.aliveZombies);
            JETDUnit[] walking = Object.FindObjectsOfType<JETDUnit>();
            Assert.InRange(walking[0].transform.position.x, 0f, 1f);
            // At 50 frames (1.67 s) the second zombie, released at 0.5 + 1 = 1.5 s, has joined.
            PlayerLoop.Run(30);
            Assert.Equal(2, system.aliveZombies);
            JETDUnit late = Object.FindObjectsOfType<JETDUnit>().Single(u => u != walking[0]);
            // Killing the late zombie drops the alive count at once, not on the next frame.
            late.GetHealth().DoDamage(1000f, Globals.DamageType.Normal);
            Assert.Equal(1, system.aliveZombies);

            // By frame 95 (3.17 s) the first zombie, out since 0.5 s, has covered main's 10 units
            // at speed 5 in 2 s; it reached the LoseLife end and was deactivated.
            PlayerLoop.Run(45);
            Assert.Equal(0, system.aliveZombies);
            Assert.False(walking[0].gameObject.activeSelf);
            // currentWave is still 0 at frame 95 and 1 by frame 115; each wave has an
            // additonalOutroTime of 2.
            Assert.Equal(0, system.currentWave);
            PlayerLoop.Run(20);
            Assert.Equal(1, system.currentWave);
            // The second group's zombie sits in its second path entry, and the test expects it on
            // side, main's first lane sibling, not on main.
            JETDUnit onSide = Object.FindObjectsOfType<JETDUnit>().Single();
            Assert.Same(side, onSide.lane);
            Assert.False(system.Completed);

            // 70 more frames (2.33 s) cover side's 10 units at speed 5; with the last wave
            // released and nobody alive, the system reports Completed.
            PlayerLoop.Run(70);
            Assert.Equal(new Vector3(10f, 0f, 5f), onSide.transform.position);
            Assert.Equal(0, system.aliveZombies);
            Assert.True(system.Completed);
        }

        [Fact]
        public void UnitAtTheGoalCostsLivesAndAKilledUnitPaysCoinsAndActionPoints()
        {
            JESniperAdditiveGameLoading.gameIsActive = true;
            HealthBase player = Base();
            // A preference manager with coinFactor 1.5 turns a kill's 2 coins into 3.
            Make<JETDUnitPreferenceManager>("prefs", m => m.coinFactor = 1.5f);
            JETDPath lane = Lane(JETDPath.OnCompletion.LoseLife, Vector3.zero, new Vector3(5f, 0f, 0f));
            GameObject zombie = UnitPrefab("zombie");
            int coins = GlobalStatistics.AllaMynt;

            JETDUnit runner = Spawn(zombie, lane);
            // 40 frames (1.33 s) are more than the 1 s that 5 units at speed 5 take; at the
            // LoseLife end the base loses lifesTaken 3, going from 20 to 17.
            PlayerLoop.Run(40);
            Assert.Equal(17f, player.CurrentHealth);
            // Unity's bool conversion is false for the runner, so it was destroyed; it paid no
            // coins and counted no kill.
            Assert.False(runner);
            Assert.Equal(coins, GlobalStatistics.AllaMynt);
            Assert.Equal(0, JEDamageGroup.KillsOfType(runner.unitType));

            JETDUnit victim = Spawn(zombie, lane);
            PlayerLoop.Frame();
            int points = JEBuilderActionPointManager.CurrentActionPoints;
            // 500 damage against 100 health kills it: coins rise by 2 × 1.5 = 3, action points
            // rise by 4, the kill counter for its unitType rises by 1, and the base is untouched.
            victim.GetHealth().DoDamage(500f, Globals.DamageType.Normal);
            Assert.Equal(coins + 3, GlobalStatistics.AllaMynt);
            Assert.Equal(points + 4, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.Equal(1, JEDamageGroup.KillsOfType(victim.unitType));
            Assert.Equal(17f, player.CurrentHealth);
        }

        [Fact]
        public void ClosestUsableBeaconIsFoundByTypeExcludesAndExactType()
        {
            // Both units stand at the origin; soldier has exact type Soldier, and zombie keeps the
            // template's default Zombie.
            JETDUnit soldier = Place(UnitPrefab("soldier", exact: Globals.TargetExactType.Soldier), Vector3.zero);
            JETDUnit zombie = Place(UnitPrefab("zombie"), Vector3.zero);
            JETDUnitBeacon Beacon(float x, Globals.TargetType type, JETDUnitBeacon.Group[] excludes = null, Globals.TargetExactType exact = Globals.TargetExactType.None)
            {
                return Make<JETDUnitBeacon>("beacon", b =>
                {
                    b.transform.position = new Vector3(x, 0f, 0f);
                    b.targets = new[] { type };
                    b.groupExcludes = excludes;
                    b.targetExactType = exact;
                });
            }
            // Beacons on the x axis: Building-only at 1, infantry except Zombie at 2, Zombie-only
            // at 3 and anyone at 9.
            JETDUnitBeacon buildings = Beacon(1f, Globals.TargetType.Building);
            JETDUnitBeacon noZombies = Beacon(2f, Globals.TargetType.Infantry, new[] { new JETDUnitBeacon.Group { excludes = Globals.TargetType.Infantry, excludesExact = Globals.TargetExactType.Zombie } });
            JETDUnitBeacon zombiesOnly = Beacon(3f, Globals.TargetType.Infantry, exact: Globals.TargetExactType.Zombie);
            JETDUnitBeacon anyone = Beacon(9f, Globals.TargetType.Infantry);
            PlayerLoop.Frame();

            Assert.False(buildings.BeaconUsable(soldier));
            Assert.True(noZombies.BeaconUsable(soldier));
            Assert.False(noZombies.BeaconUsable(zombie));
            Assert.False(zombiesOnly.BeaconUsable(soldier));
            // From the origin the soldier skips the building beacon at 1 and gets noZombies at 2;
            // the zombie skips noZombies and gets zombiesOnly at 3.
            Assert.Same(noZombies, GridManager.FindClosestBeacon(soldier));
            Assert.Same(zombiesOnly, GridManager.FindClosestBeacon(zombie));
            // From x = 10 the soldier can reach noZombies 8 away and anyone 1 away, since
            // zombiesOnly is closed to it, so anyone wins.
            soldier.transform.position = new Vector3(10f, 0f, 0f);
            Assert.Same(anyone, GridManager.FindClosestBeacon(soldier));
        }

        [Fact]
        public void FlierGetsANewRouteInItsHeightBandAtEachPathEnd()
        {
            var center = new GameObject("center");
            center.transform.position = new Vector3(4f, 0f, 0f);
            GameObject prefab = UnitPrefab("bat", 2f);
            var flight = prefab.AddComponent<JETDUnitFlightController>();
            flight.center = center;
            // minimumDistance and maxDistance are both 1 around the center at x = 4.
            flight.minimumDistance = flight.maxDistance = 1f;
            JETDPath lane = Lane(JETDPath.OnCompletion.None, new Vector3(0f, 2f, 0f), new Vector3(4f, 2f, 0f));
            JETDUnit bat = Spawn(prefab, lane);
            int ends = 0;
            bat.OnPathCompletion += (u, c) => ends++;
            float low = float.MaxValue, high = float.MinValue, far = 0f;

            // 900 frames are 30 s; the loop tracks the lowest and highest height and the furthest
            // distance from center.
            for (int i = 0; i < 900; i++)
            {
                PlayerLoop.Frame();
                low = Mathf.Min(low, bat.transform.position.y);
                high = Mathf.Max(high, bat.transform.position.y);
                far = Mathf.Max(far, Vector3.Distance(bat.transform.position, center.transform.position));
            }

            // The flier must reach a path end at least three times, stay between heights 0.9 and
            // 3.1, stray more than 1 but less than 8 from center, and finish with a walk speed
            // between 1 and 4 against its base speed of 2.
            Assert.True(ends >= 3, "ends " + ends);
            Assert.True(low >= 0.9f && high <= 3.1f, low + " " + high);
            Assert.True(far > 1f && far < 8f, "far " + far);
            Assert.InRange(bat.walkSpeed, 1f, 4f);
        }

        [Fact]
        public void ForcedPathTakesTheUnitOnFromTheClosestNode()
        {
            JETDPath road = Lane(JETDPath.OnCompletion.None, Vector3.zero, new Vector3(20f, 0f, 0f));
            JETDPath detour = Lane(JETDPath.OnCompletion.None, new Vector3(0f, 0f, 4f), new Vector3(10f, 0f, 4f), new Vector3(20f, 0f, 4f));
            JETDUnit unit = Spawn(UnitPrefab("tank"), road);
            var ends = new List<JETDPath.OnCompletion>();
            unit.OnPathCompletion += (u, c) => ends.Add(c);
            // 30 frames at speed 5 take the tank to about x = 5 on the road, between the detour's
            // nodes at x = 0 and 10.
            PlayerLoop.Run(30);

            // Creating the force component switches lanes at once: the unit is on the detour,
            // aimed at node 1 (x = 10) and not node 0 behind it, and flagged forcedToFollowPath.
            Make<JETDUnitForceNewPath>("force", f => { f.unit = unit; f.forcePathOnUnit = detour; });
            Assert.Same(detour, unit.lane);
            Assert.Equal(1, unit.LaneNode);
            Assert.True(unit.forcedToFollowPath);
            PlayerLoop.Run(10);
            // After 10 more frames it has started moving towards the detour's z = 4.
            Assert.True(unit.transform.position.z > 0.5f);
            // 100 more frames finish the detour at (20,0,4); only one completion is recorded, so
            // leaving the road did not report the road's end.
            PlayerLoop.Run(100);

            Assert.Equal(new Vector3(20f, 0f, 4f), unit.transform.position);
            Assert.Equal(new[] { JETDPath.OnCompletion.None }, ends);
        }

        [Fact]
        public void SpawnSystemAtAUnitForksIntoTheUnitsLane()
        {
            var main = Make<JETDSpawnSystem>("main");
            JETDPath lane = Lane(JETDPath.OnCompletion.None, Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(20f, 0f, 0f), new Vector3(30f, 0f, 0f));
            GameObject minion = UnitPrefab("minion");
            var spawner = new GameObject("spawner");
            // The spawner template is inactive, so its own JETDSpawnSystem never runs; only the
            // copy made by the creator spawns.
            spawner.SetActive(false);
            var system = spawner.AddComponent<JETDSpawnSystem>();
            var waveObject = new GameObject("wave");
            waveObject.transform.parent = spawner.transform;
            var wave = waveObject.AddComponent<JETDSpawnGroupWave>();
            var group = new GameObject("group").AddComponent<JETDSpawnGroup>();
            group.paths.Add(new JETDSpawnGroup.PathNode { spawnObjects = { minion }, releaseTime = { 0f } });
            var list = new JETDSpawnSystem.SpawnGroupList();
            list.groups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime { group = group });
            wave.spawnGroupList = new[] { list };
            system.waves = new[] { new JETDSpawnSystem.Wave { wave = wave } };
            // The boss has speed 0, so it stays at lane node 1 (x = 10) while its summon runs.
            GameObject bossPrefab = UnitPrefab("boss", 0f);
            var summon = new GameObject("summon");
            summon.transform.parent = bossPrefab.transform;
            // The summon child starts inactive; activating it on the live boss is what creates the
            // new spawn system.
            summon.SetActive(false);
            var creator = summon.AddComponent<JETDUnitSpawnSystemCreator>();
            creator.unit = bossPrefab.GetComponent<JETDUnit>();
            creator.createSpawnSystemPrefab = spawner;

            JETDUnit boss = Spawn(bossPrefab, lane, 1);
            boss.GetComponentsInChildren<JETDUnitSpawnSystemCreator>(true).Single().gameObject.SetActive(true);

            // The created system is registered with main and is not the template itself.
            JETDSpawnSystem made = main.connectedSystems.Single();
            Assert.NotSame(system, made);
            // The connection lane starts at the boss's position, and its second location forks
            // into the boss's lane at node index 2, (20,0,0), the node after the boss.
            JETDPath connection = made.GetComponentInChildren<JETDSpawnGroupWave>().spawnGroupList[0].path;
            Assert.Equal(new Vector3(10f, 0f, 0f), connection.locations[0].pos);
            Assert.Same(lane, connection.locations[1].fork.path);
            Assert.Equal(2, connection.locations[1].fork.nodeIndex);
            Assert.Equal(new Vector3(20f, 0f, 0f), connection.locations[1].pos);

            // Within 3 frames the minion is out and counted by the created system.
            PlayerLoop.Run(3);
            JETDUnit spawned = Object.FindObjectsOfType<JETDUnit>().Single(u => u != boss);
            Assert.Equal(1, made.aliveZombies);
            // 130 frames (4.33 s) cover 10 units along the connection plus 10 along the lane at
            // speed 5 (4 s), ending at the lane's last node.
            PlayerLoop.Run(130);
            Assert.Same(lane, spawned.lane);
            Assert.Equal(new Vector3(30f, 0f, 0f), spawned.transform.position);
            // main must not count as Completed after its connected system's minion has finished.
            Assert.False(main.Completed);
        }

        [Fact]
        public void AttackSwitchSwapsAttackAndClipsAndEndsAfterItsDuration()
        {
            // The target has 1000 health so hits can be counted: each knife hit takes 5 and each
            // rifle hit takes 20.
            JETDUnit zombie = Place(UnitPrefab("zombie", health: 1000f), new Vector3(1f, 0f, 0f));
            GameObject prefab = UnitPrefab("soldier", exact: Globals.TargetExactType.Soldier);
            prefab.AddComponent<Animation>();
            var idle = new AnimationClip { name = "rifleIdle" };
            var change = new AnimationClip { name = "change" };
            var knife = new GameObject("knife");
            knife.transform.parent = prefab.transform;
            var rifle = new GameObject("rifle");
            rifle.transform.parent = prefab.transform;
            // Each attack lives on its own child; AddAttack leaves attackSystem on the rifle, so
            // the line after these sets it back to the knife.
            JETDUnitAttack knifeAttack = AddAttack(prefab, 5f, on: knife);
            JETDUnitAttack rifleAttack = AddAttack(prefab, 20f, 3f, on: rifle);
            prefab.GetComponent<JETDUnit>().attackSystem = knifeAttack;
            var switching = new GameObject("switch");
            switching.transform.parent = prefab.transform;
            // The switch child starts inactive; activating it on the live soldier starts the
            // switch.
            switching.SetActive(false);
            var swap = switching.AddComponent<JETDUnitSwitchAttack>();
            swap.unit = prefab.GetComponent<JETDUnit>();
            swap.newAttack = rifleAttack;
            swap.forceSwitchAnimation = change;
            swap.forceIdleAnimation = idle;

            JETDUnit soldier = Place(prefab, Vector3.zero);
            var animation = soldier.GetComponent<Animation>();
            // Clips are added to the live instance's Animation by name, because the asserts look
            // them up by those names.
            animation.AddClip(idle, idle.name);
            animation.AddClip(change, change.name);
            JETDUnitAttack knifeNow = soldier.attackSystem, rifleNow = soldier.GetComponentsInChildren<JETDUnitAttack>().Single(a => a != knifeNow);
            int kills = 0;
            knifeNow.OnTargetKilled = u => kills++;
            // The first frame gives one knife hit: 1000 − 5 = 995.
            PlayerLoop.Frame();
            Assert.Equal(995f, Health(zombie));
            knifeNow.SetForcedTarget(zombie.GetComponent<GridObject>().sphereObject);
            // The forced target is set on the knife before the switch, so the asserts can see it
            // carried over.
            soldier.GetComponentsInChildren<JETDUnitSwitchAttack>(true).Single().gameObject.SetActive(true);

            // The switch hands the rifle the knife's forced target and kill callback, and
            // registers itself as the unit's activeSwitch.
            Assert.Same(rifleNow, soldier.attackSystem);
            Assert.Same(knifeNow.forcedTarget, rifleNow.forcedTarget);
            Assert.Same(knifeNow.OnTargetKilled, rifleNow.OnTargetKilled);
            Assert.NotNull(soldier.activeSwitch);
            // By frame 11 the change clip is playing and the rifle has hit once: 995 − 20 = 975.
            PlayerLoop.Run(10);
            Assert.True(animation["change"].enabled);
            Assert.Equal(975f, Health(zombie));
            // By frame 36 the switch has ended: activeSwitch is cleared, its object is turned off,
            // and a second rifle hit leaves 955.
            PlayerLoop.Run(25);
            Assert.Null(soldier.activeSwitch);
            Assert.False(soldier.GetComponentsInChildren<JETDUnitSwitchAttack>(true).Single().gameObject.activeSelf);
            Assert.Equal(955f, Health(zombie));
            // One more frame returns the unit to the forceIdleAnimation clip, and change stops.
            PlayerLoop.Frame();
            Assert.True(animation["rifleIdle"].enabled);
            Assert.False(animation["change"].enabled);
        }

        [Fact]
        public void UnitSwitchSetsSpeedAndIdleClip()
        {
            var clip = new AnimationClip { name = "stand" };
            JETDUnit unit = null;
            PlayerLoop.BuildScene(() =>
            {
                GameObject go = UnitPrefab("runner", 2f);
                // Activated inside BuildScene so the unit and its switch child start together.
                go.SetActive(true);
                unit = go.GetComponent<JETDUnit>();
                go.AddComponent<Animation>().AddClip(clip, clip.name);
                var change = new GameObject("switch").AddComponent<JETDUnitSwitch>();
                change.transform.parent = go.transform;
                change.unit = unit;
                change.speed = 7f;
                change.idleClip = new JETDUnit.AnimationClipTime { clip = clip, time = 1f };
            });
            // After one frame the switch has set walkSpeed to 7 over the base 2, replaced
            // idleClips with its one clip and started playing it.
            PlayerLoop.Frame();

            Assert.Equal(7f, unit.walkSpeed);
            Assert.Same(clip, unit.idleClips.Single().clip);
            Assert.True(unit.GetComponent<Animation>()["stand"].enabled);
        }

        [Fact]
        public void RecycledUnitRejoinsTheGridWhenHandedOutAgain()
        {
            GameObject prefab = UnitPrefab("zombie");
            JETDUnit first = Place(prefab, Vector3.zero);
            // One frame puts the unit on the grid; deactivating it then takes it off.
            PlayerLoop.Frame();
            first.gameObject.SetActive(false);
            Assert.False(OnGrid(Globals.TargetType.Infantry, first));

            // The pool hands back the same deactivated instance, and handing it out again must put
            // it back on the grid.
            JETDUnit again = Place(prefab, new Vector3(3f, 0f, 0f));
            Assert.Same(first, again);
            Assert.True(OnGrid(Globals.TargetType.Infantry, again));
        }

        [Fact]
        public void DisabledAttacksKeepTheUnitOffTheGridUntilDisabledUnlessDead()
        {
            JETDUnit zombie = Place(UnitPrefab("zombie"), new Vector3(1f, 0f, 0f));
            PlayerLoop.Frame();
            // The burrow component targets the zombie, which is 1 unit from the soldier placed
            // next and inside its 2-unit range.
            var hide = Make<JETDUnitDisableAttacks>("burrow", d => d.unit = zombie);
            GameObject soldierPrefab = UnitPrefab("soldier", exact: Globals.TargetExactType.Soldier);
            AddAttack(soldierPrefab, 10f);
            Place(soldierPrefab, Vector3.zero);
            // Within 5 frames the zombie is listed only as NotAttackable, so the soldier cannot
            // pick it and it keeps 100 health.
            PlayerLoop.Run(5);
            Assert.False(OnGrid(Globals.TargetType.Infantry, zombie));
            Assert.True(OnGrid(Globals.TargetType.NotAttackable, zombie));
            Assert.Equal(100f, Health(zombie));

            // Turning the component off puts the zombie back on the Infantry grid, and within a
            // frame it takes a 10-damage hit, leaving 90.
            hide.enabled = false;
            PlayerLoop.Frame();
            Assert.True(OnGrid(Globals.TargetType.Infantry, zombie));
            Assert.False(OnGrid(Globals.TargetType.NotAttackable, zombie));
            Assert.Equal(90f, Health(zombie));

            // If the zombie dies while hidden, turning the component off must not put the dead
            // unit back on the Infantry grid.
            hide.enabled = true;
            zombie.GetHealth().DoDamage(500f, Globals.DamageType.Normal);
            hide.enabled = false;
            Assert.False(OnGrid(Globals.TargetType.Infantry, zombie));
        }

        [Fact]
        public void PrefabGeneratorSpawnsOverItsDurationNearTheLanesThenCompletes()
        {
            // The only lane runs along the x axis at z = 0, so staying within 2 of it means |z| ≤
            // 2.
            Lane(JETDPath.OnCompletion.None, Vector3.zero, new Vector3(20f, 0f, 0f));
            var rock = new GameObject("rock");
            // The rock template is inactive, and FindObjectsOfType returns only active objects, so
            // Rocks() never counts the template.
            rock.SetActive(false);
            var gate = new GameObject("gate");
            gate.SetActive(false);
            // done activates gate 0.5 s after it is triggered.
            var done = Make<OnTriggerInteraction>("done", r => r.activate.Add(new JEOnTriggerInteraction.JETrigger { triggerObject = gate, time = 0.5f }));
            Make<JEPrefabGenerator>("generator", g =>
            {
                // The generator is centred at z = 10 with a z spread of 6, so rocks can only end
                // within 2 of the lane at z = 0 through useKeepOnPath.
                g.transform.position = new Vector3(10f, 0f, 10f);
                g.randomPrefabs.Add(rock);
                g.useKeepOnPath = true;
                g.maxDistanceFromPath = 2f;
                g.maxSpreadAroundPosition = new Vector3(6f, 0f, 6f);
                g.duration = new JETimer(1f);
                g.onCompleted = done;
            });
            GameObject[] Rocks() => Object.FindObjectsOfType<GameObject>().Where(o => o.name == "rock").ToArray();

            // The first frame places one rock at once.
            PlayerLoop.Frame();
            Assert.Single(Rocks());
            // At frame 16, about halfway through the 1 s duration, there are 2 to 4 rocks and done
            // has not fired.
            PlayerLoop.Run(15);
            Assert.InRange(Rocks().Length, 2, 4);
            Assert.False(done.triggered);
            // At frame 31 the duration is over: done has been triggered and exactly 5 rocks exist,
            // each on the ground and within 2 of the lane.
            PlayerLoop.Run(16);

            Assert.True(done.triggered);
            Assert.Equal(5, Rocks().Length);
            Assert.All(Rocks(), r => Assert.True(Mathf.Abs(r.transform.position.z) <= 2f && r.transform.position.y == 0f));
            // 16 more frames pass done's 0.5 s delay, so gate is now active.
            PlayerLoop.Run(16);
            Assert.True(gate.activeSelf);
        }

        [Fact]
        public void WalkToALocationWaitsItsStartDelayThenTellsTheUnitOnArrival()
        {
            JETDUnit unit = Place(UnitPrefab("soldier"), Vector3.zero);
            var ends = new List<JETDPath.OnCompletion>();
            unit.OnPathCompletion += (u, c) => ends.Add(c);
            // The unit is sent to (5,0,0), facing right, with 1 as the start delay the test name
            // refers to.
            unit.GetComponent<JETDFindClosestPath>().GotoLocation(new Vector3(5f, 0f, 0f), Vector3.right, 1f, true);

            // 29 frames are just under 1 s, so the unit has not moved yet.
            PlayerLoop.Run(29);
            Assert.Equal(Vector3.zero, unit.transform.position);
            // 69 frames (2.3 s) cover the 1 s delay plus 5 units at speed 5 (1 s); the arrival is
            // reported as a None completion.
            PlayerLoop.Run(40);
            Assert.Equal(new Vector3(5f, 0f, 0f), unit.transform.position);
            Assert.Equal(new[] { JETDPath.OnCompletion.None }, ends);
        }

        [Fact]
        public void ClosestPointOnPathProjectsOntoTheNearestSegment()
        {
            JETDPath lane = Lane(JETDPath.OnCompletion.None, Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f));
            Vector3 direction;
            int node;

            // (4,0,3) projects straight onto the first segment at (4,0,0). The direction is that
            // segment's, right, and node is 1, the index of the segment's end node.
            Assert.Equal(new Vector3(4f, 0f, 0f), JETDFindClosestPath.ClosestPointOnPath(new Vector3(4f, 0f, 3f), lane, out direction, out node));
            Assert.Equal((Vector3.right, 1), (direction, node));
            // (13,0,6) is nearest the second segment, landing at (10,0,6) with direction forward
            // and node 2.
            Assert.Equal(new Vector3(10f, 0f, 6f), JETDFindClosestPath.ClosestPointOnPath(new Vector3(13f, 0f, 6f), lane, out direction, out node));
            Assert.Equal((Vector3.forward, 2), (direction, node));
            // A point behind the start, (-5,0,1), is clamped to the first node at the origin, with
            // node still 1.
            Assert.Equal(Vector3.zero, JETDFindClosestPath.ClosestPointOnPath(new Vector3(-5f, 0f, 1f), lane, out direction, out node));
            Assert.Equal(1, node);
            // For a point past the last node, with the extra true argument, the answer is the end
            // node (10,0,10) and node 2.
            Assert.Equal(new Vector3(10f, 0f, 10f), JETDFindClosestPath.ClosestPointOnPath(new Vector3(12f, 0f, 15f), lane, out direction, out node, true));
            Assert.Equal(2, node);
        }

        [Fact]
        public void UnitTakesALanesForkAndEndsOnTheForkedLane()
        {
            JETDPath road = Lane(JETDPath.OnCompletion.LoseLife, Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(20f, 0f, 0f));
            // The branch crosses the road at its own node 1, (10,0,0), the same spot as road node
            // 1.
            JETDPath branch = Lane(JETDPath.OnCompletion.None, new Vector3(10f, 0f, -10f), new Vector3(10f, 0f, 0f), new Vector3(10f, 0f, 10f));
            // Road location 1 forks onto the branch at node index 1, with 1f as the third value.
            road.locations[1].SetFork(new JETDPathNode.PathNodeData.JETDPathInfo(branch, 1, 1f));
            JETDUnit unit = Spawn(UnitPrefab("zombie"), road);
            var ends = new List<JETDPath.OnCompletion>();
            unit.OnPathCompletion += (u, c) => ends.Add(c);
            float furthest = 0f;

            // 150 frames are 5 s, more than the 4 s the forked route of 20 units at speed 5 needs.
            for (int i = 0; i < 150; i++)
            {
                PlayerLoop.Frame();
                furthest = Mathf.Max(furthest, unit.transform.position.x);
            }

            // The unit never goes past x = 10, so it left the road at the fork and ended at the
            // branch's far node. It reported only the branch's None, not the road's LoseLife.
            Assert.Equal(10f, furthest);
            Assert.Equal(new Vector3(10f, 0f, 10f), unit.transform.position);
            Assert.Same(branch, unit.lane);
            Assert.Equal(new[] { JETDPath.OnCompletion.None }, ends);
        }

        [Fact]
        public void AttackHitsTheNearestTargetEveryTimeBetweenAttacks()
        {
            GameObject zombie = UnitPrefab("zombie", health: 50f);
            // Targets sit at x = 2.2 (far), x = -1.5 (near) and z = 4 (outside), around a soldier
            // at the origin with range 2, 30 damage and 1 s between attacks.
            JETDUnit far = Place(zombie, new Vector3(2.2f, 0f, 0f));
            JETDUnit near = Place(zombie, new Vector3(-1.5f, 0f, 0f));
            JETDUnit outside = Place(zombie, new Vector3(0f, 0f, 4f));
            GameObject soldierPrefab = UnitPrefab("soldier", exact: Globals.TargetExactType.Soldier);
            AddAttack(soldierPrefab, 30f);
            JETDUnitAttack attack = Place(soldierPrefab, Vector3.zero).attackSystem;
            var killed = new List<JETDUnit>();
            attack.OnTargetKilled = u => killed.Add(u);

            // The first frame hits the nearest target: 50 − 30 = 20.
            PlayerLoop.Frame();
            Assert.Equal(20f, Health(near));
            // At frame 29, still inside the 1 s interval, near keeps 20 while the attack stays
            // active.
            PlayerLoop.Run(28);
            Assert.Equal(20f, Health(near));
            Assert.True(attack.IsAttacking);
            // By frame 33 the second hit kills near; OnTargetKilled receives the attacking unit,
            // and far is still untouched.
            PlayerLoop.Run(4);
            Assert.Equal(new[] { attack.GetComponent<JETDUnit>() }, killed);
            Assert.True(near.GetHealth().IsDead);
            Assert.Equal(50f, Health(far));
            // After 31 more frames far has been hit once, while outside, 4 away, never is.
            PlayerLoop.Run(31);

            Assert.Equal(20f, Health(far));
            Assert.Equal(50f, Health(outside));
            // totalDamage counts only health actually removed: 30 + 20 (near had 20 left) + 30 =
            // 80; dps is 30, the same as damage 30 over timeBetweenAttacks 1.
            Assert.Equal(80f, attack.totalDamage);
            Assert.Equal(30f, attack.dps);
        }

        [Fact]
        public void TwoAttackersKillAZombieOnceAndOnlyTheKillerReportsIt()
        {
            JESniperAdditiveGameLoading.gameIsActive = true;
            // The zombie has 10 health, so one 10-damage hit from either soldier, each 2 away,
            // kills it.
            JETDUnit zombie = Place(UnitPrefab("zombie", health: 10f), Vector3.zero);
            GameObject soldierPrefab = UnitPrefab("soldier", exact: Globals.TargetExactType.Soldier);
            AddAttack(soldierPrefab, 10f);
            JETDUnitAttack left = Place(soldierPrefab, new Vector3(-2f, 0f, 0f)).attackSystem;
            JETDUnitAttack right = Place(soldierPrefab, new Vector3(2f, 0f, 0f)).attackSystem;
            int reports = 0;
            left.OnTargetKilled = right.OnTargetKilled = u => reports++;
            int coins = GlobalStatistics.AllaMynt;

            // The zombie is already dead after 3 frames; calling OnDeath and dealing lethal damage
            // again must not pay or count a second time.
            PlayerLoop.Run(3);
            zombie.OnDeath();
            zombie.GetHealth().DoDamage(10f, Globals.DamageType.Normal);

            // Expected totals: one report, 10 damage from both attacks together, 2 coins at coin
            // factor 1, 4 action points from 0, and one kill.
            Assert.Equal(1, reports);
            Assert.Equal(10f, left.totalDamage + right.totalDamage);
            Assert.Equal(coins + 2, GlobalStatistics.AllaMynt);
            Assert.Equal(4, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.Equal(1, JEDamageGroup.KillsOfType(zombie.unitType));
        }

        [Fact]
        public void ForcedTargetOutOfRangeIsWalkedToAndAttackedBeforeNearerOnes()
        {
            GameObject zombie = UnitPrefab("zombie", health: 100f);
            // near, 1.5 from the soldier, is in range; chased, at x = -8, is not.
            JETDUnit near = Place(zombie, new Vector3(1.5f, 0f, 0f));
            JETDUnit chased = Place(zombie, new Vector3(-8f, 0f, 0f));
            PlayerLoop.Frame();
            GameObject soldierPrefab = UnitPrefab("soldier", 3f, exact: Globals.TargetExactType.Soldier);
            AddAttack(soldierPrefab, 10f);
            JETDUnit soldier = Place(soldierPrefab, Vector3.zero);
            bool dead = false;
            // Forcing chased makes the soldier ignore near and walk towards chased at speed 3; the
            // callback fires when chased dies.
            soldier.attackSystem.SetForcedTarget(chased.GetComponent<GridObject>().sphereObject, () => dead = true);

            // After 30 frames (1 s, about 3 units) the soldier is between x = -4 and -2 and not
            // yet attacking.
            PlayerLoop.Run(30);
            Assert.False(soldier.attackSystem.IsAttacking);
            Assert.InRange(soldier.transform.position.x, -4f, -2f);
            PlayerLoop.Run(60);

            // By frame 90 it has stopped near x = -5.5, 2.5 short of chased, has attacked it, and
            // has left near untouched.
            Assert.InRange(soldier.transform.position.x, -5.6f, -5.4f);
            Assert.Equal(100f, Health(near));
            Assert.True(Health(chased) < 100f);
            // Killing chased and running one frame fires the callback and clears forcedTarget.
            chased.GetHealth().DoDamage(500f, Globals.DamageType.Normal);
            PlayerLoop.Frame();
            Assert.True(dead);
            Assert.Null(soldier.attackSystem.forcedTarget);
        }
    }
}
