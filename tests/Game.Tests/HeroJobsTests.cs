/*
 * Drives the tower-defence hero and defender features in a simulated scene: defender huts, hero
 * movement and rally points, fleeing units, path search timing, placed and passive skills, the tap
 * smash, and the hero party screens with saved xp, purchases and slots. The helpers build a small
 * level (board, path squares and a lane), units as active scene objects or inactive prefabs, and
 * the builder menu with its camera. Tests then step frames through PlayerLoop and send presses and
 * clicks through UICamera. Many of these systems keep static singletons, counters and lists, so
 * the constructor clears them before each test.
 */
using System.Linq;
using Assets.Scripts.Algorithm;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;
using Type = Globals.TargetType;

namespace Game.Tests
{
    public class HeroJobsTests : SceneTest
    {
        /// <summary>
        /// xUnit creates one instance per test, so this runs before each one. It clears the grid's
        /// static references, the pools, the active spawn system, menu and selection GUI, the
        /// recalculation list and the alive-defender count, gives the searcher a new search worker
        /// and marks the game active. Nothing built by an earlier test stays reachable through
        /// static state.
        /// </summary>
        public HeroJobsTests()
        {
            GridManager.ClearAllStaticReferences();
            JERecyclePool.ClearPools();
            JETDSpawnSystem.ActiveMainSystem = null;
            JESniperAdditiveGameLoading.gameIsActive = true;
            JETDCommonSelectionObject.objectsToRecalculate.Clear();
            JETDUnitPlayerController.Searcher._searchWorker = new JEThreadedSearchWorker();
            JETDDefenderSpawn.totalAlive = 0;
            JEBuilderMenu.Active = null;
            JETDHeroSelectionGUI.activeGUI = null;
            JETDHeroAttachFollowTarget.hasDialogActive = false;
        }

        /// <summary>
        /// A point on the ground plane (y 0). Positions are compared in x and z.
        /// </summary>
        static Vector3 At(float x, float z)
        {
            return new Vector3(x, 0f, z);
        }

        /// <summary>A 10 by 10 board whose rows 0-2 are path squares (z 0 to 6), with a lane along z 3.</summary>
        static JETDPath Level()
        {
            // Each path square's position comes from TileSelector.GridPositionToWorldPosition, so
            // the squares line up with the grid's world coordinates.
            Make<Tiles>("tiles", t =>
            {
                t.gameBoardSizeX = t.gameBoardSizeY = 10;
                for (int x = 0; x < 10; x++)
                    for (int y = 0; y < 3; y++)
                        t.pathSquareList.Add(new Tiles.Square(x, y) { position = TileSelector.GridPositionToWorldPosition(x, y) });
            });
            // The lane runs from (1, 3) to (19, 3), across the board and inside the path rows.
            JETDPath lane = Lane("lane", At(1f, 3f), At(19f, 3f));
            // One frame lets the board and lane start before any unit is added.
            PlayerLoop.Frame();
            return lane;
        }

        static JETDPath Lane(string name, params Vector3[] points)
        {
            JETDPath lane = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                lane = go.AddComponent<JETDPath>();
                // Nodes are added in the order given, so the first point is where the lane begins.
                foreach (Vector3 p in points)
                {
                    var node = new GameObject("node").AddComponent<JETDPathNode>();
                    node.transform.parent = go.transform;
                    node.transform.position = p;
                    lane.nodes.Add(node);
                }
            });
            return lane;
        }

        /// <summary>A unit as a prefab (inactive) or in the scene, attacking the given types; a hero has its controller on it.</summary>
        static JETDUnit Unit(string name, Type type, Vector3 at, bool active = true, float health = 100f, Type[] targets = null, bool hero = false)
        {
            JETDUnit unit = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                go.transform.position = at;
                // The active state is set before any component is added. A prefab built with
                // active false therefore gets its components without starting them.
                go.SetActive(active);
                unit = go.AddComponent<JETDUnit>();
                unit.TargetType = (int)type;
                unit.baseHealth = health;
                go.AddComponent<HealthBase>();
                GridObject grid = go.AddComponent<GridObject>();
                grid.ObjectType = type;
                grid.sizeRadius = 0.5f;
                // Every unit can switch to the nearest lane.
                go.AddComponent<JETDFindClosestPath>().ChangeCurrentPath = true;
                unit.attackSystem = go.AddComponent<JETDUnitAttack>();
                // Without targets the array is empty, so a plain zombie attacks nothing.
                unit.attackSystem.targetTypes = targets ?? new Type[0];
                if (hero)
                {
                    // Only a hero gets an active path finder and a player controller with its own
                    // rally flag. returnTimeAfterKill is 1.
                    go.GetComponent<JETDFindClosestPath>().FinderPathActive = true;
                    var control = go.AddComponent<JETDUnitPlayerController>();
                    control.unitToControl = unit;
                    control.rallyPoint = new GameObject("flag");
                    control.returnTimeAfterKill = 1f;
                }
            });
            return unit;
        }

        /// <summary>
        /// Ten health and no targets, so any defender hit is easy to see in the asserts.
        /// </summary>
        static JETDUnit Zombie(Vector3 at, float health = 10f)
        {
            return Unit("zombie", Type.Infantry, at, true, health);
        }

        /// <summary>
        /// DistanceXZ leaves the height out of the distance.
        /// </summary>
        static float Distance(Component a, Vector3 b)
        {
            return a.transform.position.DistanceXZ(b);
        }

        /// <summary>
        /// Levels that switch no objects on or off, so an upgrade only changes the level number.
        /// </summary>
        static JEBuilderObject.ObjectLevel BuildLevel()
        {
            return new JEBuilderObject.ObjectLevel { activate = new GameObject[0], deactivate = new GameObject[0] };
        }

        /// <summary>
        /// Every group spawns at the door and has a range of 8.
        /// </summary>
        static JETDDefenderSpawn.DefenderGroup Group(JETDUnit prefab, int max, GameObject door)
        {
            return new JETDDefenderSpawn.DefenderGroup { defenderPrefab = new[] { prefab.gameObject }, maxDefenders = max, spawnPos = new[] { door }, range = 8f };
        }

        /// <summary>A hut at (9, 9) of range 8 with soldiers (2 at most), then veterans (3 at most).</summary>
        static JETDDefenderSpawn Hut(out JEBuilderObject building)
        {
            // Inactive prefabs that attack Infantry: soldiers with 50 health and veterans with 80.
            JETDUnit soldier = Unit("soldier", Type.Building, Vector3.zero, false, 50f, new[] { Type.Infantry });
            JETDUnit veteran = Unit("veteran", Type.Building, Vector3.zero, false, 80f, new[] { Type.Infantry });
            JETDDefenderSpawn hut = null;
            JEBuilderObject builder = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject("hut");
                go.transform.position = At(9f, 9f);
                var door = new GameObject("door");
                door.transform.position = At(9f, 8f);
                builder = go.AddComponent<JEBuilderObject>();
                hut = go.AddComponent<JETDDefenderSpawn>();
                hut.rallyPoint = new GameObject("flag");
                hut.productionSpeed = 1f;
                // The level groups line up with the builder's two levels: level one fields up to 2
                // soldiers, level two up to 3 veterans.
                hut.levelGroups = new[] { Group(soldier, 2, door), Group(veteran, 3, door) };
                builder.objectDefaultRange = 8f;
                builder.tag = new JETag.JETagSimple();
                builder.upgradeables = new JEBuilderObject.UpgradeAbleObject[] { hut };
                builder.levels = new[] { BuildLevel(), BuildLevel() };
                // statObject links the hut back to its builder, and upgradeables lets the
                // builder's Upgrade reach the hut.
                hut.statObject = builder;
            });
            building = builder;
            return hut;
        }

        [Fact]
        public void DefenderHutSpawnsItsTroopsToTheRallyPointFightsInRangeAndReplacesThemOnUpgrade()
        {
            Level();
            JETDUnit near = Zombie(At(13f, 3f)), far = Zombie(At(19f, 3f));
            JEBuilderObject building;
            JETDDefenderSpawn hut = Hut(out building);
            // Two hundred forty frames are enough for both soldiers to be produced and to reach
            // the rally point.
            PlayerLoop.Run(240);

            Assert.Equal(2, hut.aliveDefenders);
            Assert.Equal(2, hut.spawned);
            // The near zombie at (13, 3) is sqrt(16 + 36) ≈ 7.2 from the hut at (9, 9), within
            // range 8. The far one at (19, 3) is sqrt(100 + 36) ≈ 11.7 away and keeps its 10
            // health.
            Assert.True(near.GetHealth().IsDead);
            Assert.Equal(10f, far.GetHealth().CurrentHealth);
            Vector3 rally = hut.GetRallyPoint().transform.position;
            // The default rally point lies straight below the hut, on the lane at z 3.
            Assert.Equal(At(9f, 3f), rally);
            JETDUnit[] soldiers = Object.FindObjectsOfType<JETDUnit>().Where(u => u.name == "soldier" && u.gameObject.activeSelf).ToArray();
            Assert.Equal(2, soldiers.Length);
            Assert.All(soldiers, s => Assert.InRange(Distance(s, rally), 0f, 2.4f));

            bool shown;
            // A point at z 7 is accepted but placed at (5, 5), within the path rows.
            Assert.True(hut.SetRallyPoint(At(5f, 7f), out shown));
            Assert.Equal(At(5f, 5f), hut.GetRallyPoint().transform.position);
            // A point 31 units from the hut is refused, and the rally point stays where it was.
            Assert.False(hut.SetRallyPoint(At(40f, 9f), out shown));
            Assert.Equal(At(5f, 5f), hut.GetRallyPoint().transform.position);

            // The upgrade acts at once: the level-two group counts 3 alive, and the old soldiers
            // are killed.
            building.Upgrade();
            Assert.Equal(3, hut.aliveDefenders);
            Assert.All(soldiers, s => Assert.True(s.GetHealth().IsDead));
            PlayerLoop.Run(120);
            JETDUnit[] veterans = Object.FindObjectsOfType<JETDUnit>().Where(u => u.name == "veteran" && u.gameObject.activeSelf).ToArray();
            Assert.Equal(3, veterans.Length);
            // The veterans gather around the moved rally point, not the old one.
            Assert.All(veterans, v => Assert.InRange(Distance(v, At(5f, 5f)), 0f, 3.6f));
        }

        /// <summary>
        /// A Building-type hero with 200 health that attacks Infantry.
        /// </summary>
        static JETDUnitPlayerController Hero(Vector3 at)
        {
            return Unit("hero", Type.Building, at, true, 200f, new[] { Type.Infantry }, true).GetComponent<JETDUnitPlayerController>();
        }

        [Fact]
        public void HeroWalksToItsRallyPointFightsInRangeReturnsAndGoesToABeaconWhenIdle()
        {
            Level();
            JETDUnitPlayerController control = Hero(At(3f, 3f));
            JETDUnit hero = control.unitToControl;
            PlayerLoop.Frame();

            bool shown;
            Assert.True(control.SetRallyPoint(At(15.4f, 3f), out shown));
            Assert.True(shown);
            // The hero ends exactly on the rally point, not just close to it.
            PlayerLoop.Run(210);
            Assert.Equal(At(15.4f, 3f), hero.transform.position);

            // The zombie is sqrt(3.6² + 2²) ≈ 4.1 from the rally point.
            JETDUnit zombie = Zombie(At(19f, 5f));
            // The beacon targets Building, the hero's own type.
            Make<JETDUnitBeacon>("beacon", b => { b.transform.position = At(7f, 1f); b.targets = new[] { Type.Building }; });
            PlayerLoop.Run(20);
            // After 20 frames the hero has moved 1 to 2 units out from its rally point toward the
            // zombie.
            Assert.InRange(Distance(hero, At(15.4f, 3f)), 1f, 2f);
            PlayerLoop.Run(40);
            Assert.True(zombie.GetHealth().IsDead);
            // After the kill it goes back to exactly its rally point.
            Assert.Equal(At(15.4f, 3f), hero.transform.position);

            // Once idle, the hero has its rally flag moved to the beacon and walks there.
            PlayerLoop.Run(240);
            Assert.Equal(At(7f, 1f), control.rallyPoint.transform.position);
            Assert.Equal(At(7f, 1f), hero.transform.position);
        }

        /// <summary>A zombie at (15, 3) that flees along an escape lane from (3, 1) to (3, -7), and a danger of the radius at (17, 3).</summary>
        static JETDUnitFleeController Fleeing(float radius, out JETDPath escape, out OnTriggerInteraction started)
        {
            escape = Lane("escape", At(3f, 1f), At(3f, -7f));
            // Only Flee lanes are candidates for escape paths.
            escape.pathType = JETDPath.PathType.Flee;
            // With completion None the zombie is expected to stop at the lane's last node, (3,
            // -7).
            escape.completion = JETDPath.OnCompletion.None;
            // The zombie is 2 from the danger at (17, 3), inside a radius of 3.
            JETDUnit zombie = Zombie(At(15f, 3f));
            OnTriggerInteraction relay = started = Make<OnTriggerInteraction>("fleeing");
            JETDUnitFleeController flee = Make<JETDUnitFleeController>("flee", f =>
            {
                // The controller starts disabled. Being enabled on the first frame is what shows
                // the danger was noticed.
                f.enabled = false;
                f.getEscapePaths = JETDPath.PathType.Flee;
                f.onFleeStarted = relay;
                f.unitToControl = zombie;
                // The controller is registered on the zombie's fleeControllers and placed under
                // the zombie's object.
                zombie.fleeControllers.Add(f);
            }, zombie.gameObject);
            Make<JETDUnitFleeTrigger>("danger", t =>
            {
                t.transform.position = At(17f, 3f);
                t.radius = radius;
                t.targets = new[] { Type.Infantry };
            });
            return flee;
        }

        [Fact]
        public void UnitNearADangerFleesToItsEscapeLaneAndAlongIt()
        {
            Level();
            // A second Flee lane near the danger at x 19 that the flee search must pass over.
            Lane("toward the danger", At(19f, 5f), At(19f, 9f)).pathType = JETDPath.PathType.Flee;
            JETDPath escape;
            OnTriggerInteraction started;
            JETDUnitFleeController flee = Fleeing(3f, out escape, out started);
            JETDUnit zombie = flee.unitToControl;
            // Nothing happens before the first frame.
            Assert.False(flee.enabled || started.triggered);

            // One frame enables the controller, fires its relay and picks the escape lane.
            PlayerLoop.Frame();
            Assert.True(flee.enabled && started.triggered);
            Assert.Same(escape, flee.escapePathFound);
            PlayerLoop.Run(30);
            // The zombie moves away from the danger, to x below its start of 15.
            Assert.True(zombie.transform.position.x < 15f);
            PlayerLoop.Run(180);
            Assert.Same(escape, zombie.lane);
            PlayerLoop.Run(150);
            // The zombie stops exactly at the escape lane's end.
            Assert.Equal(At(3f, -7f), zombie.transform.position);
        }

        [Fact]
        public void UnitFleesAgainAfterItsObjectWasTurnedOffWhileFleeing()
        {
            Level();
            JETDPath escape;
            OnTriggerInteraction started;
            JETDUnitFleeController flee = Fleeing(3f, out escape, out started);
            PlayerLoop.Frame();
            // Turning the object off and on in the middle of fleeing must not leave the controller
            // unable to start again.
            flee.unitToControl.gameObject.SetActive(false);
            flee.unitToControl.gameObject.SetActive(true);
            // The relay is cleared so the next frame shows a fresh start.
            started.ResetTrigger();
            PlayerLoop.Frame();
            Assert.True(flee.enabled && started.triggered);
        }

        [Fact]
        public void FleeSearchThatCannotStartKeepsTheWalkUnderWay()
        {
            Level();
            JETDPath escape;
            OnTriggerInteraction started;
            JETDUnit zombie = Fleeing(20f, out escape, out started).unitToControl;
            PlayerLoop.Run(60);
            // The start of the escape lane is blocked on the path grid while the zombie is already
            // under way.
            GridManager.BlockLocation(At(3f, 1f), GridManager.Singleton.pathGrid);
            PlayerLoop.Run(60);
            // A flee search that cannot start does not stop the walk.
            Assert.True(zombie.isWalking);
            PlayerLoop.Run(120);
            Assert.Same(escape, zombie.lane);
        }

        [Fact]
        public void SearchTimeOfALaterLevelAveragesThatLevelsSearchesOnly()
        {
            var searcher = new JETDUnitPlayerController.Searcher();
            // An empty scene, so each LoadScene starts a new level that Level() then rebuilds.
            PlayerLoop.RegisterScene("next", () => { });
            Level();
            searcher.SearchPath(At(1f, 3f), At(19f, 3f)); // a first level takes the slow first run
            PlayerLoop.LoadScene("next");
            Level();
            for (int i = 0; i < 50; i++)
                searcher.SearchPath(At(1f, 3f), At(19f, 3f));
            // The average of the second level's 50 searches, used as the reference.
            float earlier = GridManager.Singleton.averageSearchTime;
            PlayerLoop.LoadScene("next");
            Level();

            searcher.SearchPath(At(1f, 3f), At(19f, 3f));
            // The same search takes about as long, so its time is not divided by the 52 searches run before.
            Assert.True(GridManager.Singleton.averageSearchTime > earlier / 10);
        }

        static OnTriggerInteraction Relay(string name = "relay")
        {
            return Make<OnTriggerInteraction>(name);
        }

        /// <summary>The builder menu with its wheel and RTS controls, whose camera looks down on the board from above (10, 0, 5).</summary>
        static MouseRts Menu()
        {
            // The RTS controls use this camera and touch area to turn screen presses into board
            // points.
            Camera cam = Make<Camera>("camera");
            JEMultiTouchArea touch = Make<JEMultiTouchArea>("touch");
            MouseRts rts = Make<MouseRts>("rts", r => { r.cam = cam; r.touchArea = touch; });
            // The zero position (10, 5) sets where the camera looks down on the board.
            rts.SetZeroPosition(At(10f, 5f));
            JEBuilderWheel wheel = Make<JEBuilderWheel>("wheel", w =>
            {
                w.main = new GameObject("main");
                w.sell = new GameObject("sell");
                w.rallyFollowTarget = new GameObject("follow").AddComponent<JEFollowTarget>();
                w.godSkillsContainer = new GameObject("skills").AddComponent<JETDBuilding>();
                // A null placeholder in the skill container. The last test replaces
                // buttonsCombined[0] with a real button.
                w.godSkillsContainer.buttons.Add(null);
                w.upgradeButton = new GameObject("upgrade").AddComponent<ButtonClicked>();
                w.sellButton = new GameObject("sell button").AddComponent<ButtonClicked>();
                // No rally buttons, and a single button location under the wheel, where Show finds
                // the clone.
                w.rallyButton = new ButtonClicked[0];
                w.buttonLocations = new[] { new GameObject("location") };
                w.buttonLocations[0].transform.parent = w.transform;
            });
            Make<JEBuilderMenu>("menu", m =>
            {
                // The menu starts disabled.
                m.enabled = false;
                m.selectWheel = wheel;
                m.rtsControls = rts;
                m.followTargetCancel = new GameObject("cancel").AddComponent<JEFollowTarget>();
                m.followTargetDone = new GameObject("done").AddComponent<JEFollowTarget>();
            });
            return rts;
        }

        /// <summary>Presses and lets go of the board at a point, a frame each.</summary>
        static void Tap(MouseRts rts, Vector3 at, int held = 1)
        {
            // The board point is turned into a screen position with the RTS camera, so the press
            // lands where that camera shows the point.
            Vector3 screen = rts.cam.WorldToScreenPoint(at);
            // The press goes to the touch area object and is held for the given number of frames.
            UICamera.Press(rts.touchArea.gameObject, true, new Vector2(screen.x, screen.y));
            PlayerLoop.Run(held);
            UICamera.Press(rts.touchArea.gameObject, false, new Vector2(screen.x, screen.y));
            // One more frame after release lets the tap be handled.
            PlayerLoop.Frame();
        }

        /// <summary>Selects the owner: the wheel connects a clone of its skill template to the owner's spike trap entry and shows it.</summary>
        static JEBuilderWheelSkillButton Show(MouseRts rts, JETDCommonSelectionObject owner)
        {
            JEBuilderWheel wheel = JEBuilderMenu.Active.selectWheel;
            // The wheel and a UI camera are moved far away at x -1000, so the wheel's buttons stay
            // clear of the board the RTS camera sees.
            wheel.transform.position = new Vector3(-1000f, 0f, 0f);
            Make<UICamera>("ui camera", u => u.gameObject.AddComponent<Camera>().transform.position = new Vector3(-1000f, 0f, -10f));
            JEBuilderWheelSkillButton template = Make<JEBuilderWheelSkillButton>("skill button", w =>
            {
                w.buttonType = JEBuilderWheelButton.ButtonTypes.Skill;
                w.subType = JETDActivationSkillSelectionButton.SkillSelectionButtonSubType.Sheriff_SpikeTrap;
                w.button = w.gameObject.AddComponent<ButtonClicked>();
                w.parent = w.gameObject;
                // A 10-radius sphere marks an area where no drag is taken.
                w.noDragInArea.Add(w.gameObject.AddComponent<SphereCollider>());
                w.GetComponent<SphereCollider>().radius = 10f;
                w.durationSlider = new GameObject("slider").AddComponent<UISlider>();
                w.onAvailable = Relay("available");
                w.onNotAvailable = Relay("not available");
                w.onSkillActivated = Relay("activated");
                w.onSkillEffectActive = Relay("effect");
                w.onSkillRecharging = Relay("recharging");
                w.onSkillCompleted = Relay("completed");
                // The template joins autoConnectedButtons and is then deactivated. The active copy
                // placed at the button location is returned.
                wheel.autoConnectedButtons.Add(w);
            }, wheel.gameObject);
            template.gameObject.SetActive(false);
            wheel.ActivateAndFollow(rts, null, null, owner);
            return wheel.buttonLocations[0].GetComponentInChildren<JEBuilderWheelSkillButton>();
        }

        static JETDUnitSkillSpawnObject Placed(string name)
        {
            // Each placed object gets a relay named after it, and the object starts inactive as a
            // template.
            JETDUnitSkillSpawnObject placed = Make<JETDUnitSkillSpawnObject>(name, o => o.onActivated = Relay(name + " shown"));
            placed.gameObject.SetActive(false);
            return placed;
        }

        [Fact]
        public void PlacedSkillRunsItsEffectThenRechargesAndItsButtonShowsEachState()
        {
            Level();
            MouseRts rts = Menu();
            JETDUnitPlayerController control = Hero(At(3f, 3f));
            JETDUnitSkillSpawnObject trap = Placed("trap"), miss = Placed("miss");
            JETDUnitObjectSkill skill = Make<JETDUnitObjectSkill>("trap skill", k =>
            {
                k.unitToControl = control.unitToControl;
                k.spawnObjectOnPlacementOk = trap;
                k.spawnObjectOnPlacementFailed = miss;
                // Effect 2, recharge 3, and intro and exit of 0.5 each: the timings the later
                // frame runs step through.
                k.effectDuration = 2f;
                k.rechargeTime = 3f;
                k.introTime = k.exitTime = 0.5f;
            }, control.gameObject);
            JETDActivationSkillSelectionButton button = Make<JETDActivationSkillSelectionButton>("trap", b =>
            {
                b.skillObject = skill;
                b.subType = JETDActivationSkillSelectionButton.SkillSelectionButtonSubType.Sheriff_SpikeTrap;
                control.buttons.Add(b);
            }, control.gameObject);
            JEBuilderWheelSkillButton shown = Show(rts, control);
            Assert.True(shown.onAvailable.triggered);
            Assert.False(shown.onSkillCompleted.triggered);

            // Clicking the shown copy gives focus to the hero's own skill button.
            UICamera.Click(shown.button.gameObject);
            Assert.True(button.hasFocus);
            // (9, 17) is outside the path rows. The miss object appears exactly at the tapped
            // point, no trap is shown, and focus stays for another try.
            Tap(rts, At(9f, 17f));
            Assert.Contains(At(9f, 17f), Object.FindObjectsOfType<JETDUnitSkillSpawnObject>().Where(o => o.name == "miss").Select(o => o.transform.position));
            Assert.DoesNotContain(Object.FindObjectsOfType<JETDUnitSkillSpawnObject>(), o => o.name == "trap" && o.gameObject.activeSelf);
            Assert.True(button.hasFocus);
            // A tap on the path places the active trap at (9, 3), not at the exact tapped point.
            Tap(rts, At(9.5f, 3.5f));
            GameObject placed = Object.FindObjectsOfType<JETDUnitSkillSpawnObject>().Single(o => o.name == "trap" && o.gameObject.activeSelf).gameObject;
            Assert.Equal(At(9f, 3f), placed.transform.position);
            Assert.Equal(JETDUnitSkill.SkillState.EffectRunning, skill.CurrentState);
            JEBuilderMenu.Active.selectWheel.ActivateAndFollow(rts, null, null, control); // placing closed the selection; the hero is selected again
            PlayerLoop.Frame();
            Assert.True(shown.onNotAvailable.triggered && shown.onSkillActivated.triggered && shown.onSkillEffectActive.triggered);
            // While the effect runs, the button neither keeps focus nor regains it from a click.
            Assert.False(button.hasFocus);
            UICamera.Click(shown.button.gameObject);
            Assert.False(button.hasFocus);
            PlayerLoop.Run(30);
            // Thirty frames in, the slider is about halfway through the 2-second effect, and the
            // hero is busy acting or walking.
            Assert.InRange(shown.durationSlider.value, 0.45f, 0.55f);
            Assert.True(control.unitToControl.IsPlayingAction || control.unitToControl.isWalking);

            // After the effect the skill recharges and the placed trap is switched off.
            PlayerLoop.Run(32);
            Assert.Equal(JETDUnitSkill.SkillState.Recharging, skill.CurrentState);
            Assert.True(shown.onSkillRecharging.triggered);
            Assert.False(placed.activeSelf);
            PlayerLoop.Run(45);
            // About halfway through the 3-second recharge, and the completed relay has not fired
            // yet.
            Assert.InRange(shown.durationSlider.value, 0.45f, 0.55f);
            Assert.False(shown.onSkillCompleted.triggered);
            PlayerLoop.Run(47);
            Assert.Equal(JETDUnitSkill.SkillState.Charged, skill.CurrentState);
            Assert.True(shown.onSkillCompleted.triggered);
            // When charged, the hero is at the trap spot playing an action. It later returns to
            // its starting point at (3, 3).
            Assert.Equal(At(9f, 3f), control.unitToControl.transform.position);
            Assert.True(control.unitToControl.IsPlayingAction);
            PlayerLoop.Run(150);
            Assert.Equal(At(3f, 3f), control.unitToControl.transform.position);

            // On the skills wheel, the hero dead but not yet removed: the button turns unavailable once, not on every frame.
            JEBuilderWheel wheel = JEBuilderMenu.Active.selectWheel;
            // The hero's own skill button takes the place of the null entry, so the skills wheel
            // shows it.
            wheel.godSkillsContainer.buttonsCombined[0] = button;
            wheel.ActivateAndFollow(rts, null, null, wheel.godSkillsContainer);
            shown = wheel.buttonLocations[0].GetComponentInChildren<JEBuilderWheelSkillButton>();
            // ForceDead kills the hero without removing it within this frame.
            control.unitToControl.GetHealth().ForceDead(Globals.DamageType.Normal);
            PlayerLoop.Frame();
            Assert.True(shown.onNotAvailable.triggered && shown.onSkillRecharging.triggered);
            // The relays' memory is cleared so a repeat on the next frame would show.
            shown.onNotAvailable.ResetMemory();
            shown.onSkillRecharging.ResetMemory();
            PlayerLoop.Frame();
            Assert.False(shown.onNotAvailable.triggered || shown.onSkillRecharging.triggered);
        }

        [Fact]
        public void PassiveSkillsStrikeCriticallyAndEvadeAtTheirChance()
        {
            Level();
            JETDUnit hero = Hero(At(9f, 3f)).unitToControl;
            OnTriggerInteraction critical = Relay(), evaded = Relay();
            JETDUnitSkillPassive crit = Make<JETDUnitSkillPassive>("critical", k =>
            {
                k.unit = hero;
                k.subType = JETDUnitSkillPassive.PassiveSkill.CriticalStrike;
                // Probability 1 makes both passive skills fire whenever they can.
                k.probability = 1f;
                k.onEvent = critical;
                k.displayEventText = "Critical!";
                // A text display with its HUDText receives displayEventText.
                k.gameObject.AddComponent<Assets.Scripts.GUI.NGUI.JETextDisplay>().hudText = k.gameObject.AddComponent<HUDText>();
            }, hero.gameObject);
            JETDUnitSkillPassive evade = Make<JETDUnitSkillPassive>("evade", k =>
            {
                k.unit = hero;
                k.subType = JETDUnitSkillPassive.PassiveSkill.Evade;
                k.probability = 1f;
                // maximumFrequency limits how often the evade can fire.
                k.maximumFrequency = 1f;
                k.onEvent = evaded;
            }, hero.gameObject);
            JETDUnit zombie = Zombie(At(10f, 3f), 500f);
            // The zombie next to the hero loses 115 in the first two frames, a critical strike.
            PlayerLoop.Run(2);
            Assert.Equal(385f, zombie.GetHealth().CurrentHealth);
            Assert.True(critical.triggered);
            Assert.Equal("Critical!", hero.GetComponentInChildren<HUDText>().entries.Single().text);

            HealthBase health = hero.GetHealth();
            // The first hit is evaded in full and leaves 200.
            health.DoDamage(50f, Globals.DamageType.Normal);
            Assert.Equal(200f, health.CurrentHealth);
            Assert.True(evaded.triggered);
            // A second hit right after lands even at probability 1, which the maximumFrequency
            // limit implies.
            health.DoDamage(50f, Globals.DamageType.Normal);
            Assert.Equal(150f, health.CurrentHealth);
            // At probability 0 and 31 frames later, the hit lands.
            evade.probability = 0f;
            PlayerLoop.Run(31);
            health.DoDamage(50f, Globals.DamageType.Normal);
            Assert.Equal(100f, health.CurrentHealth);

            // Without the critical strike, 30 frames bring exactly one normal hit of 10.
            crit.enabled = false;
            float before = zombie.GetHealth().CurrentHealth;
            PlayerLoop.Run(30);
            Assert.Equal(before - 10f, zombie.GetHealth().CurrentHealth);
        }

        [Fact]
        public void TapKillsTheEnemiesNearItAndTheHeavyOneWhenHeld()
        {
            Level();
            MouseRts rts = Menu();
            // The prefab named Fatty is given to the smash controller. The scene's heavy unit
            // shares that DisplayName.
            JETDUnit heavyPrefab = Unit("heavy", Type.Infantry, Vector3.zero, false, 300f);
            heavyPrefab.DisplayName = "Fatty";
            Make<ZombieSmashController>("smash", z => z.fatZombiePrefab = heavyPrefab);
            JETDUnit a = Zombie(At(9f, 3f)), b = Zombie(At(11f, 5f)), far = Zombie(At(19f, 3f));
            JETDUnit heavy = Unit("heavy", Type.Infantry, At(10f, 4f), true, 300f);
            heavy.DisplayName = "Fatty";
            PlayerLoop.Frame();

            // From the tap at (9.5, 3.5), a is about 0.7 away and b about 2.1, while far is 9.5
            // away.
            Tap(rts, At(9.5f, 3.5f));
            Assert.True(a.GetHealth().IsDead && b.GetHealth().IsDead);
            Assert.False(far.GetHealth().IsDead || heavy.GetHealth().IsDead);
            // An 80-frame hold does not kill the heavy one. A 100-frame hold does, and far stays
            // alive.
            Tap(rts, At(9.5f, 3.5f), 80);
            Assert.False(heavy.GetHealth().IsDead);
            Tap(rts, At(9.5f, 3.5f), 100);
            Assert.True(heavy.GetHealth().IsDead);
            Assert.False(far.GetHealth().IsDead);
        }

        /// <summary>A hero of the party with its prefab: levels at 100, 250 and 500 xp, one placed skill of levels costing 1 and 2 points.</summary>
        static JETDHero PartyHero(JETDHero.Heroes which, int cost = 0)
        {
            // An inactive hero prefab with 200 health and a player controller.
            JETDUnit unit = Unit(which.ToString(), Type.Building, Vector3.zero, false, 200f, null, true);
            JETDUnitPlayerController control = unit.GetComponent<JETDUnitPlayerController>();
            PlayerLoop.BuildScene(() =>
            {
                var skill = unit.gameObject.AddComponent<JETDUnitObjectSkill>();
                skill.unitToControl = unit;
                // Two skill levels costing 1 and 2 points.
                skill.objectlevels = new[] { new JETDUnitObjectSkill.ObjectSkill { cost = 1 }, new JETDUnitObjectSkill.ObjectSkill { cost = 2 } };
                var button = unit.gameObject.AddComponent<JETDActivationSkillSelectionButton>();
                button.skillObject = skill;
                control.buttons.Add(button);
                var prefab = unit.gameObject.AddComponent<JETDHeroPrefab>();
                prefab.cost = cost;
                prefab.portrait = new GameObject("portrait").AddComponent<UISprite>();
                // The sprite name "<hero> face" is the portrait the slot view later shows.
                prefab.portrait.spriteName = which + " face";
                prefab.title.text = which.ToString();
                // Levels change at 100, 250 and 500 xp.
                foreach (float xp in new[] { 100f, 250f, 500f })
                    prefab.levelStats.Add(new JETDHeroPrefab.LevelStats { xpAmountToChange = xp });
            });
            return Make<JETDHero>("hero " + which, h =>
            {
                h.hero = which;
                h.prefab = unit.GetComponent<JETDHeroPrefab>();
                // Each hero gets a distinct level-up tag idx, from which the notification flag is
                // read back.
                h.levelUpTag = new JETag.JETagSimple { idx = 7000 + (int)which };
            });
        }

        [Fact]
        public void HeroSavesItsXpLevelsUpSpendsSkillPointsAndFillsPartySlots()
        {
            JETDHero hero = PartyHero(JETDHero.Heroes.Scout);
            int levelUps = 0;
            hero.OnLevelUp = () => levelUps++;
            Assert.Equal(1, hero.Level);
            Assert.Equal(0, hero.SkillPointsFree());

            // 150 xp passes 100, so one level up to level 2.
            hero.AddXp(150);
            Assert.Equal(1, levelUps);
            Assert.Equal(2, hero.Level);
            // (150 - 100) / (250 - 100) = 1/3 of the way to the next level.
            Assert.Equal(1f / 3f, hero.XPSliderValue, 3);
            // The level up sets a saved notification flag.
            Assert.True(JEDataAccess.GetBool("tagNotification7004", false));
            // A new instance for the same hero reads level 2, so the xp was saved.
            JETDHero again = Make<JETDHero>("again", h => { h.hero = JETDHero.Heroes.Scout; h.prefab = hero.prefab; });
            Assert.Equal(2, again.Level);

            // Level 2 gives 2 free points.
            Assert.Equal(2, hero.SkillPointsFree());
            // The first level costs 1: skill level 0 with 1 point left.
            hero.UpgradeSkill(JETDHero.Skills.Skill1);
            Assert.Equal(0, hero.SkillLevel(JETDHero.Skills.Skill1));
            Assert.Equal(1, hero.SkillPointsFree());
            // The next level costs 2 with only 1 free, so the skill stays at level 0.
            hero.UpgradeSkill(JETDHero.Skills.Skill1);
            Assert.Equal(0, hero.SkillLevel(JETDHero.Skills.Skill1));
            // The reset returns the skill to -1 (not bought) and all 2 points.
            hero.ResetSkillPoints();
            Assert.Equal(-1, hero.SkillLevel(JETDHero.Skills.Skill1));
            Assert.Equal(2, hero.SkillPointsFree());

            // Slot 2 is empty until the hero is put on it.
            Assert.Null(JETDHeroManagerLogic.GetActiveHero(2));
            hero.SetSelectedHero(2);
            Assert.Equal(JETDHero.Heroes.Scout, JETDHeroManagerLogic.GetActiveHero(2).hero);
        }

        static UILabel Label(string name)
        {
            return new GameObject(name).AddComponent<UILabel>();
        }

        static ButtonClicked Button(string name)
        {
            return Make<ButtonClicked>(name);
        }

        [Fact]
        public void HeroScreenShowsTheStatsBuysWithCoinsOnlyAndEquips()
        {
            // Scout costs 300.
            JETDHero scout = PartyHero(JETDHero.Heroes.Scout, 300);
            PartyHero(JETDHero.Heroes.VidaTheArcher);
            // An active 200-health unit used as hiddenCalculationHero, from which the stat labels
            // are read.
            JETDUnit shown = Unit("shown", Type.Building, Vector3.zero, true, 200f);
            // The player holds 200 coins, less than the price.
            GlobalStatistics.AllaMynt = 200;
            JEConfirmDialog confirm = Make<JEConfirmDialog>("buy?", d => d.confirm = Button("yes"));
            JEModalDialog poor = Make<JEModalDialog>("no coins");
            // Both dialogs start hidden.
            confirm.gameObject.SetActive(false);
            poor.gameObject.SetActive(false);
            JETDHeroInfoGUI info = Make<JETDHeroInfoGUI>("info", g =>
            {
                g.hero = JETDHero.Heroes.Scout;
                g.hiddenCalculationHero = shown.gameObject;
                g.level = Label("level");
                g.health = Label("health");
                g.title = new[] { Label("title") };
                g.cost = Label("cost");
                g.dps = Label("dps");
                g.apm = Label("apm");
                g.range = Label("range");
                g.movementSpeed = Label("speed");
                g.locked = Relay("locked");
                g.unlocked = Relay("unlocked");
                g.onPurchased = Relay("bought");
                g.onEquipped = Relay("equipped");
                g.buyConfirm = confirm;
                g.notEnoughMoneyDialog = poor;
                g.buyHero = Button("buy");
                g.equipHero = Button("equip");
            });
            // The labels show level, health, title, cost, dps, apm, range and movement speed as
            // formatted text.
            Assert.Equal(new[] { "1", "200", "Scout", "300", "10.0", "60", "2.0", "2.0" }, new[] { info.level, info.health, info.title[0], info.cost, info.dps, info.apm, info.range, info.movementSpeed }.Select(l => l.text));
            Assert.True(info.locked.triggered);

            // Confirming with 200 of 300 coins opens the not-enough-coins dialog. Nothing is
            // bought and no coins are spent.
            UICamera.Click(info.buyHero.gameObject);
            PlayerLoop.Frame();
            UICamera.Click(confirm.confirm.gameObject);
            Assert.True(poor.gameObject.activeSelf);
            Assert.False(scout.IsBought);
            Assert.Equal(200, GlobalStatistics.AllaMynt);

            // With 500 coins, closing that dialog completes the purchase: 500 - 300 leaves 200.
            GlobalStatistics.AllaMynt = 500;
            poor.Close();
            Assert.True(scout.IsBought && info.onPurchased.triggered);
            Assert.Equal(200, GlobalStatistics.AllaMynt);
            // The unlocked relay fires one frame after the purchase.
            PlayerLoop.Frame();
            Assert.True(info.unlocked.triggered);
            Assert.False(info.onEquipped.triggered);

            // Equipping stores Scout as the selected hero read from slot 0.
            UICamera.Click(info.equipHero.gameObject);
            Assert.True(info.onEquipped.triggered);
            Assert.Equal(JETDHero.Heroes.Scout, JETDHero.ReadSelectedHero(true, 0));
        }

        [Fact]
        public void TwoHeroPanelsLoadingAtOnceEachShowTheirOwnScene()
        {
            JETDHero.Heroes[] heroes = { JETDHero.Heroes.VidaTheArcher, JETDHero.Heroes.Scout };
            foreach (JETDHero.Heroes h in heroes)
            {
                // Each hero's menu scene is named "<hero> menu".
                PartyHero(h).heroMenuLevel = h + " menu";
                // The registered scene holds an object with a JEAdditiveScene.
                PlayerLoop.RegisterScene(h + " menu", () => new GameObject(h + " menu").AddComponent<JEAdditiveScene>());
            }
            JETDHeroInfoGUI[] panels = heroes.Select(h => Make<JETDHeroInfoGUI>(h + " panel", g =>
            {
                g.hero = h;
                g.loadScene = Button(h + " show");
                g.uiSceneRoot = new GameObject(h + " root");
            })).ToArray();

            // The second click comes one frame after the first, so both scenes load at the same
            // time.
            UICamera.Click(panels[0].loadScene.gameObject);
            PlayerLoop.Frame();
            UICamera.Click(panels[1].loadScene.gameObject);
            PlayerLoop.Run(3);
            // Each loaded scene ends under its own panel's root.
            foreach (JETDHeroInfoGUI panel in panels)
                Assert.Same(panel.uiSceneRoot.transform, GameObject.Find(panel.hero + " menu").transform.parent);
        }

        /// <summary>The slot dialog with a gallery entry per hero, and the slot views of slots 1 and 2.</summary>
        static JETDHeroSelectionGUI SlotDialog(out JETDHeroSelectSlotGUI second, out JETDHeroSelectSlotGUI third, params JETDHero.Heroes[] heroes)
        {
            // One gallery entry per hero, in the given order, each with its select button and
            // relays.
            JETDHeroSelectionGUI dialog = Make<JETDHeroSelectionGUI>("select", d =>
            {
                d.title = Label("title");
                foreach (JETDHero.Heroes h in heroes)
                    d.heroes.Add(new JETDHeroSelectionGUI.HeroGallery { heroTag = h, portrait = new GameObject("face").AddComponent<UISprite>(), select = Button(h.ToString()), unlocked = Relay(), available = Relay(), notAvailable = Relay() });
            });
            // The views of slots 1 and 2.
            second = Slot(1);
            third = Slot(2);
            return dialog;
        }

        static JETDHeroSelectSlotGUI Slot(int slot)
        {
            return Make<JETDHeroSelectSlotGUI>("slot " + slot, s =>
            {
                s.heroSlot = slot;
                s.selectHeroOnSlot = Button("open " + slot);
                s.currentPortrait = new GameObject("portrait").AddComponent<UISprite>();
                s.onEmpty = Relay();
                s.onHeroSet = Relay();
            });
        }

        [Fact]
        public void SlotScreenPicksABoughtHeroForTheSlot()
        {
            // Mechanic is the only hero not bought.
            foreach (JETDHero.Heroes h in new[] { JETDHero.Heroes.VidaTheArcher, JETDHero.Heroes.Scout, JETDHero.Heroes.Mechanic })
                PartyHero(h).IsBought = h != JETDHero.Heroes.Mechanic;
            JETDHeroSelectSlotGUI second, third;
            JETDHeroSelectionGUI dialog = SlotDialog(out second, out third, JETDHero.Heroes.VidaTheArcher, JETDHero.Heroes.Scout, JETDHero.Heroes.Mechanic);
            PlayerLoop.Frame();

            // Opening slot 1 sets the dialog title for the second slot.
            UICamera.Click(second.selectHeroOnSlot.gameObject);
            Assert.Equal("Select the hero on the second slot", dialog.title.text);
            // Only Vida is not available, as she already holds slot 0.
            Assert.Equal(new[] { true, false, false }, dialog.heroes.Select(h => h.notAvailable.triggered));
            // Only the bought heroes are unlocked.
            Assert.Equal(new[] { true, true, false }, dialog.heroes.Select(h => h.unlocked.triggered));
            Assert.True(dialog.heroes[1].available.triggered);

            // Picking Scout puts him on slot 1, and slot 0 keeps Vida.
            UICamera.Click(dialog.heroes[1].select.gameObject);
            PlayerLoop.Frame();
            Assert.Equal(JETDHero.Heroes.Scout, JETDHeroManagerLogic.GetActiveHero(1).hero);
            Assert.True(second.onHeroSet.triggered);
            // The slot view shows the portrait sprite from Scout's prefab.
            Assert.Equal("Scout face", second.currentPortrait.spriteName);
            Assert.Equal(JETDHero.Heroes.VidaTheArcher, JETDHeroManagerLogic.GetActiveHero(0).hero);
        }

        [Fact]
        public void HeroChosenForAnEmptySlotLeavesItsOldSlot()
        {
            foreach (JETDHero.Heroes h in new[] { JETDHero.Heroes.VidaTheArcher, JETDHero.Heroes.Scout })
                PartyHero(h).IsBought = true;
            // Scout starts on slot 1.
            JETDHero.SetSelectedHero(1, JETDHero.Heroes.Scout);
            JETDHeroSelectSlotGUI second, third;
            JETDHeroSelectionGUI dialog = SlotDialog(out second, out third, JETDHero.Heroes.VidaTheArcher, JETDHero.Heroes.Scout);
            PlayerLoop.Frame();

            // Scout is picked for the empty slot 2.
            UICamera.Click(third.selectHeroOnSlot.gameObject);
            UICamera.Click(dialog.heroes[1].select.gameObject);
            PlayerLoop.Frame();
            Assert.Equal(JETDHero.Heroes.Scout, JETDHeroManagerLogic.GetActiveHero(2).hero);
            // His old slot is emptied, so the hero is never on two slots at once.
            Assert.Null(JETDHeroManagerLogic.GetActiveHero(1));
            Assert.True(second.onEmpty.triggered && third.onHeroSet.triggered);
        }

        [Fact]
        public void BubbleFollowsTheHeroOfItsSlotAndTellsWhetherItWalks()
        {
            Level();
            JETDHero vida = PartyHero(JETDHero.Heroes.VidaTheArcher);
            // A head object 2 above the prefab's root serves as the chat bubble location.
            PlayerLoop.BuildScene(() =>
            {
                var head = new GameObject("head");
                head.transform.parent = vida.prefab.transform;
                head.transform.localPosition = new Vector3(0f, 2f, 0f);
                vida.prefab.GetComponent<JETDUnitPlayerController>().chatBubbleLocation = head;
            });
            JETDHeroAttachFollowTarget bubble = Make<JETDHeroAttachFollowTarget>("bubble", b =>
            {
                b.followTarget = b.gameObject.AddComponent<JEFollowTarget>();
                b.onHeroFound = Relay("found");
                b.onMoving = Relay("moving");
                b.onStandingStill = Relay("still");
            });
            // The hero manager at (3, 3) spawns the slot 0 hero there.
            Make<JETDHeroManager>("hero spot", m => m.transform.position = At(3f, 3f));
            PlayerLoop.Run(2);
            Assert.True(bubble.onHeroFound.triggered && bubble.onStandingStill.triggered);
            // (3, 2, 3) is the spawn point plus the head's offset of 2.
            Assert.Equal(new Vector3(3f, 2f, 3f), bubble.transform.position);

            JETDUnitPlayerController hero = JETDHeroManager.GetSpawnedHero(0).GetComponent<JETDUnitPlayerController>();
            bool shown;
            // The hero walks toward (9, 3).
            hero.SetRallyPoint(At(9f, 3f), out shown);
            PlayerLoop.Run(30);
            Assert.True(bubble.onMoving.triggered);
            // While walking, the bubble follows the head.
            Assert.Equal(hero.transform.position + new Vector3(0f, 2f, 0f), bubble.transform.position);
            // After arriving, the hero is reported standing still again.
            bubble.onStandingStill.ResetTrigger();
            PlayerLoop.Run(90);
            Assert.True(bubble.onStandingStill.triggered);
        }

        [Fact]
        public void BubbleWaitsForTheHeroToSpawnAndStaysQuietWhenItIsGone()
        {
            Level();
            JETDHero vida = PartyHero(JETDHero.Heroes.VidaTheArcher);
            // The bubble location is the prefab's root object.
            vida.prefab.GetComponent<JETDUnitPlayerController>().chatBubbleLocation = vida.prefab.gameObject;
            Make<JETDHeroManager>("hero spot", m => m.transform.position = At(3f, 3f));
            JETDHeroAttachFollowTarget bubble = Make<JETDHeroAttachFollowTarget>("bubble", b =>
            {
                b.followTarget = b.gameObject.AddComponent<JEFollowTarget>();
                b.onHeroFound = Relay("found");
            });
            PlayerLoop.Run(2);
            Assert.True(bubble.onHeroFound.triggered);

            // 1000 damage kills the hero, which has 200 health.
            JETDHeroManager.GetSpawnedHero(0).GetHealth().DoDamage(1000f, Globals.DamageType.Normal);
            bubble.onHeroFound.ResetTrigger();
            PlayerLoop.Run(3);
            // The dead hero is removed. Following it afterwards logs no errors, and it is not
            // reported found again.
            Assert.True(JETDHeroManager.GetSpawnedHero(0) == null);
            Assert.Empty(PlayerLoop.errors);
            Assert.False(bubble.onHeroFound.triggered);
        }
    }
}
