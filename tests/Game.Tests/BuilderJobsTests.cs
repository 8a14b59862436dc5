/*
 * Exercises the builder game end to end: scenes are assembled in code, stepped one frame at a time
 * through PlayerLoop, and driven with UICamera presses and clicks or with Input mouse and key
 * state, after which the facts read action points, grid blocking, triggered relays and which level
 * parts are active. The constructor resets the static state that every scene shares, Building
 * assembles a levelled prefab, Level wires a builder menu around prefabs and runs one frame, and
 * TurretOn and Target set up combat pieces. A fact must build its scene before it presses
 * anything, and it sets static values such as the point budget before Level so that the first
 * frame already sees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit makes a new instance for every fact, so the constructor below runs before each one.
    /// </summary>
    public class BuilderJobsTests : SceneTest
    {
        /// <summary>A button of a selected building, as a hero's skill button is.</summary>
        class Choice : JETDCommonSelectionButton
        {
        }

        /// <summary>
        /// Resets statics that outlive a scene; a fact that leaves Time.timeScale at 2,
        /// AllowFastForward false or input switched on would otherwise change the next fact's
        /// results.
        /// </summary>
        public BuilderJobsTests()
        {
            // Empties what an earlier scene left in statics: grid references, recycle pools and
            // objects queued for recalculation.
            GridManager.ClearAllStaticReferences();
            JERecyclePool.ClearPools();
            JETDCommonSelectionObject.objectsToRecalculate.Clear();
            // Each fact that spends points sets its own budget after this.
            JEBuilderActionPointManager.CurrentActionPoints = 0;
            JESniperAdditiveGameLoading.maxBuildings = -1;
            JESniperAdditiveGameLoading.gameIsActive = true;
            JESniperAdditiveGameLoading.ZeroHeight = 0f;
            // Input actions stay off unless a fact switches them on, as the loadout fact does for
            // its R hotkey.
            JEInputManagerLogic.IsActive = false;
            JEEnginePause.SystemPaused = false;
            // The speed-button fact changes timeScale, and its time checks assume a start of 1.
            Time.timeScale = 1f;
            JEBuilderMenu.AllowFastForward = true;
        }

        /// <summary>
        /// Prefabs, templates and markers that must not run yet are made inactive, since Unity runs
        /// no Awake or Start on an inactive object.
        /// </summary>
        static GameObject Go(string name, GameObject parent = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            go.SetActive(active);
            return go;
        }

        /// <summary>
        /// The facts read the relay's triggered flag to tell that an event fired.
        /// </summary>
        static OnTriggerInteraction Relay(string name)
        {
            return Go(name).AddComponent<OnTriggerInteraction>();
        }

        static T Part<T>(string name, GameObject parent = null) where T : Component
        {
            return Go(name, parent).AddComponent<T>();
        }

        /// <summary>A building prefab: each level switches on its own part and off the one before.</summary>
        static JEBuilderObject Building(string name, int tag, params int[] costs)
        {
            // The prefab stays inactive so nothing on it starts; facts copy it with Instantiate or
            // let the menu do so, and the copy is what gets activated.
            GameObject go = Go(name, null, false);
            go.AddComponent<PlacementBase>();
            go.AddComponent<MeshRenderer>().material = new Material();
            // One inactive child per cost, in order, so GetChild(i) is the part for level i + 1;
            // the facts check GetChild(0) after building and GetChild(1) after upgrading.
            var parts = costs.Select((c, i) => Go("level " + (i + 1), go, false)).ToArray();
            var b = go.AddComponent<JEBuilderObject>();
            b.tag = new JETag.JETagSimple { idx = tag };
            // Left off so the building waits to be built; the wheel fact turns it on for a tower
            // placed straight into the scene.
            b.buildOnStart = false;
            b.newBuildingMaterial = new Material();
            b.onBuild = Relay("built");
            b.onUpgrade = Relay("upgraded");
            b.onAffordUpgrade = Relay("affords");
            // For Building("tower", 7, 10, 20): level 1 costs 10, is titled tower 1, shows part 0
            // and hides nothing; level 2 costs 20, is titled tower 2, shows part 1 and hides part
            // 0.
            b.levels = costs.Select((c, i) => new JEBuilderObject.ObjectLevel
            {
                cost = c,
                title = new JELocalizeString { text = name + " " + (i + 1) },
                description = new JELocalizeString(),
                activate = new[] { parts[i] },
                deactivate = i > 0 ? new[] { parts[i - 1] } : new GameObject[0],
            }).ToArray();
            return b;
        }

        /// <summary>
        /// The builder level: an 8x8 grid of 2-unit squares, a camera looking straight down at its
        /// middle, the dialogs, the selection wheel and the builder menu with one entry per prefab.
        /// </summary>
        static JEBuilderMenu Level(JEBuilderObject[] prefabs, Action<JEBuilderMenu> inspector = null)
        {
            // The menu is captured in a local because BuildScene takes an action and returns
            // nothing.
            JEBuilderMenu menu = null;
            // Everything is created inside one BuildScene call so the whole level exists before
            // any of it runs a frame.
            PlayerLoop.BuildScene(() =>
            {
                var tiles = Go("tiles").AddComponent<Tiles>();
                // From the facts' coordinates a square's centre is 2 × index + 1, so index 3 is
                // centred at 7 and index 7, the last, at 15.
                tiles.gameBoardSizeX = tiles.gameBoardSizeY = 8;
                GameObject cam = Go("camera");
                // The point below the camera, (8, 8), is the corner where the squares centred at 7
                // and 9 meet.
                cam.transform.position = new Vector3(8f, 20f, 8f);
                cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                cam.AddComponent<Camera>();
                cam.AddComponent<JESwitchCamera>();
                Go("dialogs").AddComponent<JEModalDialogManager>();

                // The wheel gets its panels, rally flag, upgrade and sell buttons and a single
                // button location; the wheel fact looks for its shown button under location 0.
                var wheel = Go("wheel").AddComponent<JEBuilderWheel>();
                wheel.godSkillsContainer = Go("god skills").AddComponent<JETDBuilding>();
                wheel.godSkillsContainer.buttons.Add(null);
                wheel.main = Go("wheel main", wheel.gameObject);
                wheel.sell = Go("wheel sell", wheel.gameObject);
                wheel.rallyFollowTarget = Part<JEFollowTarget>("rally flag");
                wheel.upgradeButton = Part<ButtonClicked>("upgrade", wheel.gameObject);
                wheel.sellButton = Part<ButtonClicked>("sell", wheel.gameObject);
                wheel.buttonLocations = new[] { Go("location 0", wheel.gameObject) };
                wheel.rallyButton = new ButtonClicked[0];

                // The menu draws through the top-down camera and gets a placement controller, a
                // grid display, the wheel, inactive markers for free, blocked and selected
                // squares, and the done, cancel, rotate and speed-up buttons.
                menu = Go("menu").AddComponent<JEBuilderMenu>();
                menu.main = cam.GetComponent<Camera>();
                menu.rtsControls = Go("rts").AddComponent<MouseRts>();
                menu.gridDisplay = Go("grid display").AddComponent<GridDisplay>();
                menu.selectWheel = wheel;
                menu.moveArrowPrefab = Go("arrow", null, false);
                menu.prefabGridAvailable = Go("free square", null, false);
                menu.prefabGridUnavailable = Go("blocked square", null, false);
                menu.prefabGridSelected = Go("selected square", null, false);
                menu.done = Part<ButtonClicked>("done");
                menu.cancel = Part<ButtonClicked>("cancel");
                menu.rotate = Part<ButtonClicked>("rotate");
                menu.speedUpButton = Part<ButtonClicked>("speed up");
                // Starts inactive; the speed fact expects it shown only while fast-forward is
                // held.
                menu.fastForwardModal = Go("fast forward", null, false).AddComponent<JEModalDialog>();
                menu.onFastForwardEnabled = Relay("faster");
                menu.onNotEnoughAPs = Relay("not enough");
                menu.followTargetCancel = Part<JEFollowTarget>("cancel follows");
                menu.followTargetDone = Part<JEFollowTarget>("done follows");
                // These two objects are the states the facts read to tell whether the current
                // preview could be placed.
                menu.doneEnabled = Go("done on");
                menu.doneDisabled = Go("done off");
                menu.rangeObjects = new[] { new JEBuilderMenu.JETDTowerRange { startRange = 0f, endRange = 100f, exactRange = 10f, circleObject = Go("circle", null, false) } };
                // One entry per prefab in array order, each selected through a button on its own
                // object, so Pick(menu, i) presses the entry for prefabs[i].
                foreach (JEBuilderObject prefab in prefabs)
                {
                    var entry = Part<JEBuilderMenuObject>(prefab.name + " entry");
                    entry.select = entry.gameObject.AddComponent<ButtonClicked>();
                    entry.buildObjectPrefab = prefab.gameObject;
                    entry.onBuildable = Relay("buildable");
                    entry.onNotEnough = Relay("too dear");
                    menu.objects.Add(entry);
                }
                // Runs last inside the callback, after every entry exists, so it can reach
                // m.objects and change fields before anything starts.
                inspector?.Invoke(menu);
            });
            // One frame lets the menu and its entries start; the first fact reads onBuildable
            // right after this.
            PlayerLoop.Frame();
            return menu;
        }

        /// <summary>
        /// A full press and release of the entry's button at (640, 360), then a frame for the menu
        /// to show its preview.
        /// </summary>
        static void Pick(JEBuilderMenu menu, int entry)
        {
            UICamera.Press(menu.objects[entry].select.gameObject, true, new Vector2(640f, 360f));
            UICamera.Press(menu.objects[entry].select.gameObject, false, new Vector2(640f, 360f));
            PlayerLoop.Frame();
        }

        /// <summary>
        /// Every lookup is at height 0, with x and z given as square centres such as 7 or 9.
        /// </summary>
        static bool Blocked(float x, float z)
        {
            return GridManager.IsLocationBlocked(new Vector3(x, 0f, z), GridManager.Singleton.grid);
        }

        /// <summary>A turret on its building (the building registers on the grid): the ball turns, the shot deals the damage.</summary>
        static Turret TurretOn(string name, Action<Turret> inspector = null)
        {
            // The head sits directly under the object named after the building, so
            // turret.transform.parent is that building, which two facts look for among Building
            // targets.
            Turret turret = null;
            PlayerLoop.BuildScene(() =>
            {
                GameObject head = Go("head", Go(name));
                turret = head.AddComponent<Turret>();
                turret.turretBall = Go("ball", head).transform;
                turret.animationObject = head;
                // Only infantry is targeted, so a target of type Building is ignored.
                turret.TargetTypes = new[] { Globals.TargetType.Infantry };
                turret.damageGroup = new[] { Go("shot", head).AddComponent<JEDamageGroup>() };
                turret.damageGroup[0].muzzlePosition = new GameObject[0];
                // With damage 10 and a 1 second reload the facts expect totalDamage 10, dps 10 and
                // apm 60; a frame is 1/30 s at time scale 1, as the speed fact shows, so one
                // reload lasts 30 frames.
                turret.fireDelay = 0f;
                turret.turnSpeed = 30f;
                turret.reloadTime = 1f;
                turret.damage = 10f;
                // Sight 8 reaches targets 4, 6 or 7 away but not one 20 away.
                turret.sightRange = 8f;
                turret.onFireStarted = Relay("fire started");
                turret.onFire = Relay("fired");
                // The inspector runs before clips are registered, so fire or birth clips it sets
                // end up on the Animation.
                inspector?.Invoke(turret);
                // Each clip is added under its own name so a fact can check Animation["fire"] or
                // Animation["born"]; a null list counts as empty.
                var clips = head.AddComponent<Animation>();
                foreach (AnimationClip clip in (turret.fireAnimation ?? new AnimationClip[0]).Concat(turret.birthAnimation ?? new AnimationClip[0]))
                    clips.AddClip(clip, clip.name);
            });
            return turret;
        }

        /// <summary>
        /// A positioned object with a GridObject of the given type, an ActionBase and a HealthBase;
        /// the facts read its CurrentHealth, which is 100 for an untouched target.
        /// </summary>
        static HealthBase Target(string name, Globals.TargetType type, Vector3 position)
        {
            HealthBase health = null;
            PlayerLoop.BuildScene(() =>
            {
                GameObject go = Go(name);
                go.transform.position = position;
                go.AddComponent<GridObject>().ObjectType = type;
                go.AddComponent<ActionBase>();
                health = go.AddComponent<HealthBase>();
            });
            return health;
        }

        /// <summary>
        /// Budget 15 against a tower costing 10 then 20: building leaves 15 - 10 = 5, adding 20
        /// gives 25, and the upgrade leaves 25 - 20 = 5 again.
        /// </summary>
        [Fact]
        public void PickedEntryPreviewsOnAFreeSquareAndDoneChargesBuildsAndBlocksIt()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 15;
            JEBuilderObject prefab = Building("tower", 7, 10, 20);
            JEBuilderMenu menu = Level(new[] { prefab }, m =>
            {
                // The wheel's upgrade goes through this confirm dialog, so it needs a confirm
                // button.
                m.selectWheel.upgradeConfirmDialog = Go("upgrade?", null, false).AddComponent<JEConfirmDialog>();
                m.selectWheel.upgradeConfirmDialog.confirm = Part<ButtonClicked>("yes", m.selectWheel.upgradeConfirmDialog.gameObject);
            });
            JEBuilderMenuObject entry = menu.objects[0];
            // 15 points cover the level 1 cost of 10, so the entry reports buildable.
            Assert.True(entry.onBuildable.triggered && entry.CanBuild);
            Assert.Equal("tower 1", entry.title);
            // Blocks the square centred at (9, 9), index (4, 4), beside the camera's centre, so
            // the preview is expected on index (3, 3), centred at (7, 7).
            GridManager.BlockLocation(new Vector3(9f, 0f, 9f), GridManager.Singleton.grid);

            Pick(menu, 0);
            PlacementBase preview = menu.rtsControls.CurrentSelection();
            Assert.Equal(new Vector2(3f, 3f), TileSelector.GetGridPositionFromPosition(preview.transform.position));
            // The preview wears the prefab's new-building material; after done the facts expect it
            // replaced.
            Assert.Same(prefab.newBuildingMaterial, preview.GetComponent<Renderer>().material);
            Assert.True(menu.doneEnabled.activeSelf && !menu.doneDisabled.activeSelf);

            UICamera.Click(menu.done.gameObject);
            PlayerLoop.Frame();

            // 15 - 10 = 5 points left, the built square at (7, 7) is now blocked and the menu
            // counts one building.
            Assert.Equal(5, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.True(Blocked(7f, 7f));
            Assert.Equal(1, menu.activeBuildings);
            var built = preview.GetComponent<JEBuilderObject>();
            Assert.True(built.onBuild.triggered && built.transform.GetChild(0).gameObject.activeSelf);
            Assert.NotSame(prefab.newBuildingMaterial, preview.GetComponent<Renderer>().material);
            Assert.Null(menu.rtsControls.CurrentSelection());
            // 5 points no longer cover the cost of 10, so the entry flips to not enough, and a
            // second pick below gives no preview.
            Assert.True(entry.onNotEnough.triggered && !entry.CanBuild);

            Pick(menu, 0);
            Assert.Null(menu.rtsControls.CurrentSelection());

            // A press dragged off the building leaves it; a tap on it opens its wheel, whose upgrade spends the points.
            JEBuilderActionPointManager.CurrentActionPoints += 20;
            // Screen point of the built tower; each pass presses there, moves to the target point
            // and releases.
            Vector3 at = menu.main.WorldToScreenPoint(built.transform.position);
            // The first pass drags 60 pixels right and must leave the tower unselected; the second
            // releases where it pressed and must select it and show the wheel.
            foreach (Vector3 to in new[] { at + new Vector3(60f, 0f, 0f), at })
            {
                Input.mousePosition = at;
                Input.SetMouseButton(0, true);
                PlayerLoop.Frame();
                Input.mousePosition = to;
                PlayerLoop.Frame();
                Input.SetMouseButton(0, false);
                PlayerLoop.Frame();
                Assert.Equal(to == at, built.isSelected && menu.selectWheel.main.activeSelf);
            }
            // An upgrade needs both the wheel button and a confirm click; afterwards the level 2
            // part is on and 25 - 20 = 5 points remain.
            UICamera.Click(menu.selectWheel.upgradeButton.gameObject);
            PlayerLoop.Frame();
            UICamera.Click(menu.selectWheel.upgradeConfirmDialog.confirm.gameObject);
            Assert.True(built.transform.GetChild(1).gameObject.activeSelf);
            Assert.Equal(5, JEBuilderActionPointManager.CurrentActionPoints);
        }

        /// <summary>
        /// Without a preview material the pick must still log no errors and place a free-square
        /// marker; Instantiate names that copy free square(Clone).
        /// </summary>
        [Fact]
        public void PreviewOfABuildingWithoutAPreviewMaterialShowsItsFreeSquares()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 10;
            JEBuilderObject prefab = Building("hut", 7, 10);
            prefab.newBuildingMaterial = null;
            JEBuilderMenu menu = Level(new[] { prefab });
            Pick(menu, 0);
            // A second frame lets the preview update its markers after the pick.
            PlayerLoop.Frame();
            Assert.Empty(PlayerLoop.errors);
            Assert.NotNull(GameObject.Find("free square(Clone)"));
        }

        /// <summary>
        /// A 2 by 1 wall covers two squares side by side in x, so unrotated they share z and after
        /// a 90 degree turn they share x.
        /// </summary>
        [Fact]
        public void CancelReturnsThePreviewAndRotateTurnsIt()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 50;
            JEBuilderObject prefab = Building("wall", 8, 10);
            prefab.GetComponent<PlacementBase>().buildingSize = new Vector2(2f, 1f);
            JEBuilderMenu menu = Level(new[] { prefab });
            Pick(menu, 0);
            PlacementBase preview = menu.rtsControls.CurrentSelection();
            Assert.Equal(preview.locationsToBlock[0].z, preview.locationsToBlock[1].z);

            UICamera.Click(menu.rotate.gameObject);
            PlayerLoop.Frame();
            Assert.Equal(90f, preview.transform.eulerAngles.y, 3);
            Assert.Equal(preview.locationsToBlock[0].x, preview.locationsToBlock[1].x);

            // Cancel deactivates the preview, clears the selection, charges nothing and leaves (9,
            // 9) free; picking again hands back the same preview object.
            UICamera.Click(menu.cancel.gameObject);
            PlayerLoop.Frame();
            Assert.False(preview.gameObject.activeSelf);
            Assert.Null(menu.rtsControls.CurrentSelection());
            Assert.Equal(50, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.False(Blocked(9f, 9f));

            Pick(menu, 0);
            Assert.Same(preview, menu.rtsControls.CurrentSelection());
        }
            /// <summary>
            /// Build and Upgrade called on the object spend no points: the budget is still 100
            /// after Build, and after selling it is 100 + 22 = 122.
            /// </summary>
            [Fact]
        public void BuildingBuildsUpgradesAtItsResearchedCostAndSellsCountingEachPerTag()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 100;
            // Marks tag 42 as set; the cost reduction below is tied to that tag.
            new JETag.JETagSimple { idx = 42 }.Set(true);
            JEBuilderObject prefab = Building("cannon", 9, 10, 20);
            prefab.researchAPCostReductions = new JEBuilderObject.CostReduction { use = true, costReductionResearch = new JETag.JETagSimple { idx = 42 } };
            // Copies the inactive prefab and activates the copy so its components start before
            // Build.
            JEBuilderObject cannon = ((GameObject)UnityEngine.Object.Instantiate(prefab.gameObject)).GetComponent<JEBuilderObject>();
            cannon.gameObject.SetActive(true);
            cannon.Build();
            PlayerLoop.Frame();
            Assert.True(cannon.transform.GetChild(0).gameObject.activeSelf);
            // With the reduction researched, the upgrade to the level 2 cost of 20 is expected at
            // 18, which 100 points afford.
            Assert.Equal(18, cannon.CurrentCost());
            Assert.True(cannon.onAffordUpgrade.triggered);
            Assert.Equal(100, JEBuilderActionPointManager.CurrentActionPoints);

            cannon.Upgrade();
            Assert.False(cannon.transform.GetChild(0).gameObject.activeSelf);
            Assert.True(cannon.transform.GetChild(1).gameObject.activeSelf && cannon.onUpgrade.triggered);
            // After the upgrade the sell value is 22, the amount Sell adds back.
            Assert.Equal(22, cannon.SellValue());

            cannon.Sell();
            Assert.False(cannon.gameObject.activeSelf);
            Assert.Equal(122, JEBuilderActionPointManager.CurrentActionPoints);
            // The counters are read per tag, so a fresh JETagSimple with the prefab's idx 9 finds
            // one build, one upgrade and one sale.
            var tag = new JETag.JETagSimple { idx = 9 };
            Assert.Equal(new[] { 1, 1, 1 }, new[] { JEBuilderObject.TimesBuilt(tag), JEBuilderObject.TimesUpgraded(tag), JEBuilderObject.TimesSold(tag) });
        }

        /// <summary>
        /// Tower costs 10, 20 and 5 with 30 points: the upgrade to level 2 costs 20, leaving 10,
        /// and selling returns 24, making 34.
        /// </summary>
        [Fact]
        public void SelectedBuildingOpensTheWheelWhoseUpgradeAndSellActOnIt()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 30;
            JEBuilderObject prefab = Building("tower", 7, 10, 20, 5);
            // The tower builds and places itself once instantiated, so after one frame its square
            // at (5, 5) is blocked without going through the menu.
            prefab.buildOnStart = true;
            prefab.GetComponent<PlacementBase>().placeOnStartUp = true;
            // A Sell choice under the tower, listed in its JETDBuilding buttons, is what the wheel
            // pairs with its own Sell template.
            var choice = Go("choice", prefab.gameObject).AddComponent<Choice>();
            choice.buttonType = JEBuilderWheelButton.ButtonTypes.Sell;
            prefab.gameObject.AddComponent<JETDBuilding>().buttons.Add(choice);
            JEBuilderMenu menu = Level(new JEBuilderObject[0], m =>
            {
                // The wheel copies this template for Sell choices; its second follow marker is
                // checked inactive on the shown copy.
                var template = Go("sell template", null, false).AddComponent<JEBuilderWheelButton>();
                template.buttonType = JEBuilderWheelButton.ButtonTypes.Sell;
                template.parent = template.gameObject;
                template.button = template.gameObject.AddComponent<ButtonClicked>();
                template.worldFollowTarget = new[] { null, Part<JEFollowTarget>("marker") };
                m.selectWheel.autoConnectedButtons.Add(template);
                m.selectWheel.upgradeConfirmDialog = Go("upgrade?", null, false).AddComponent<JEConfirmDialog>();
                m.selectWheel.sellConfirmDialog = Go("sell?", null, false).AddComponent<JEConfirmDialog>();
                foreach (JEConfirmDialog d in new[] { m.selectWheel.upgradeConfirmDialog, m.selectWheel.sellConfirmDialog })
                    d.confirm = Part<ButtonClicked>("yes", d.gameObject);
            });
            var tower = (GameObject)UnityEngine.Object.Instantiate(prefab.gameObject, new Vector3(5f, 0f, 5f), Quaternion.identity);
            tower.SetActive(true);
            PlayerLoop.Frame();
            Assert.True(Blocked(5f, 5f));

            // Selects the tower directly rather than by a tap; the wheel opens and the tower
            // reports itself selected.
            menu.SetSelectedObject(tower.GetComponent<PlacementBase>());
            PlayerLoop.Frame();
            JEBuilderWheel wheel = menu.selectWheel;
            Assert.True(wheel.main.activeSelf && tower.GetComponent<JEBuilderObject>().isSelected);
            // The copy placed at location 0 must be the button the tower's choice points to, with
            // its parent shown and its menu set to this menu.
            var shown = wheel.buttonLocations[0].GetComponentInChildren<JEBuilderWheelButton>();
            Assert.Same(shown, tower.GetComponentInChildren<Choice>().connectedButton);
            Assert.True(shown.parent.activeSelf);
            Assert.Same(menu, shown.menu);
            Assert.False(shown.worldFollowTarget[1].gameObject.activeSelf);

            wheel.Initialize();
            UICamera.Click(wheel.upgradeButton.gameObject);
            PlayerLoop.Frame();
            UICamera.Click(wheel.upgradeConfirmDialog.confirm.gameObject);
            Assert.Equal(2, tower.GetComponent<JEBuilderObject>().CurrentLevel());
            Assert.Equal(10, JEBuilderActionPointManager.CurrentActionPoints);

            // Selling frees the square and hides both the tower and the wheel's sell panel; 10 +
            // 24 = 34 points.
            UICamera.Click(wheel.sellButton.gameObject);
            PlayerLoop.Frame();
            UICamera.Click(wheel.sellConfirmDialog.confirm.gameObject);
            PlayerLoop.Frame();
            Assert.False(tower.activeSelf || Blocked(5f, 5f));
            Assert.Equal(34, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.False(wheel.sell.activeSelf);
        }
            /// <summary>
            /// Three slots named 500 to 502 each accept both entry tags 2001 and 2002; the loadout
            /// lists nothing, tower, wall, so slot 0 stays empty (-1), slot 1 holds the tower and
            /// slot 2 the wall, and the loadout then disables itself.
            /// </summary>
            [Fact]
        public void LoadoutFillsTheSlotsOnceAndFilledSlotsGetHotkeysInReverse()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 50;
            // Hotkeys act only with input on; the R press below relies on it.
            JEInputManagerLogic.IsActive = true;
            var keys = new List<JETag>();
            JEBuilderOverrideSelectedBuildings loadout = null;
            JEBuilderMenu menu = Level(new[] { Building("tower", 7, 10), Building("wall", 8, 10) }, m =>
            {
                for (int i = 0; i < 3; i++)
                {
                    keys.Add(Go("key " + i).AddComponent<JETag>());
                    var slot = Go("slot " + i).AddComponent<JEDragAndDropTagSlot>();
                    slot.slotName = new JETag.JETagSimple { idx = 500 + i };
                    m.buildObjectContainers.Add(slot);
                }
                for (int i = 0; i < 2; i++)
                {
                    var item = m.objects[i].gameObject.AddComponent<JETag>();
                    item.simple.idx = 2001 + i;
                    m.buildObjectContainers.ForEach(slot => slot.possibleTags.Add(item));
                }
                m.objects[1].select.clickTrigger = KeyCode.R;
                m.slotKeyActionTags = keys.ToArray();
                loadout = Go("loadout").AddComponent<JEBuilderOverrideSelectedBuildings>();
                // Index i of this list fills slot i, and a null leaves that slot empty.
                loadout.buildingTags.AddRange(new[] { null, m.objects[0].GetComponent<JETag>(), m.objects[1].GetComponent<JETag>() });
            });
            PlayerLoop.Frame();

            Assert.False(loadout.enabled);
            Assert.Equal(new[] { -1, 2001, 2002 }, menu.buildObjectContainers.Select(s => JEDragAndDropTagSlot.ReadPlacedTag(s.slotName)));
            // The wall entry is moved under slot 2.
            Assert.Same(menu.buildObjectContainers[2].transform, menu.objects[1].transform.parent);
            // Key tags go to filled slots in reverse: the wall in the last filled slot gets
            // keys[0] and the tower gets keys[1].
            Assert.Same(keys[1], menu.objects[0].select.keyAction);
            Assert.Same(keys[0], menu.objects[1].select.keyAction);

            // The mouse is over world (3, 13), square index (1, 6) since 2 × 1 + 1 = 3 and 2 × 6 +
            // 1 = 13; pressing R previews the wall there.
            Input.mousePosition = menu.main.WorldToScreenPoint(new Vector3(3f, 0f, 13f));
            Input.PressKey(KeyCode.R);
            PlayerLoop.Frame();
            PlacementBase preview = menu.rtsControls.CurrentSelection();
            Assert.Equal("wall", preview.name);
            Assert.Equal(new Vector2(1f, 6f), TileSelector.GetGridPositionFromPosition(preview.transform.position));
        }

        /// <summary>
        /// With factor 2, pressing the button doubles time at once, shows the modal and raises the
        /// relay, and one frame adds 2 × 1/30 s to Time.time; releasing returns to 1, and with
        /// fast-forward disallowed a press changes nothing.
        /// </summary>
        [Fact]
        public void HoldingTheSpeedButtonRunsTimeAtItsFactorUntilReleased()
        {
            JEBuilderMenu menu = Level(new JEBuilderObject[0], m => m.speedFactor = 2f);
            UICamera.Press(menu.speedUpButton.gameObject, true, Vector2.zero);
            Assert.Equal(2f, Time.timeScale);
            Assert.True(menu.onFastForwardEnabled.triggered && menu.fastForwardModal.gameObject.activeSelf);
            float before = Time.time;
            PlayerLoop.Frame();
            Assert.Equal(2f / 30f, Time.time - before, 4);

            UICamera.Press(menu.speedUpButton.gameObject, false, Vector2.zero);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(menu.IsFastForwarding || menu.fastForwardModal.gameObject.activeSelf);

            JEBuilderMenu.AllowFastForward = false;
            UICamera.Press(menu.speedUpButton.gameObject, true, Vector2.zero);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(menu.IsFastForwarding);
        }

        /// <summary>
        /// Blocks every square from the end at (1, 3) to the one at (7.5, 3), which lies in the
        /// square centred at 7: x = 1, 3, 5 and 7 become blocked while 9 and the row at z = 1 stay
        /// free.
        /// </summary>
        [Fact]
        public void BlockedLineWallsEverySquareBetweenItsEndsAndRecalculatesPaths()
        {
            int recalculated = 0;
            Make<Tiles>("tiles", t => t.gameBoardSizeX = t.gameBoardSizeY = 8);
            // Counts path recalculations; ConnectRecalculation hooks the counter up before the
            // fence runs, and exactly one is expected.
            var post = Make<JETDBuilding>("post", b => b.onRecalculatePath = () => recalculated++);
            post.ConnectRecalculation();
            var line = Make<BlockGridSquares>("fence", b =>
            {
                b.location1 = Go("from");
                b.location1.transform.position = new Vector3(1f, 0f, 3f);
                b.location2 = Go("to");
                b.location2.transform.position = new Vector3(7.5f, 0f, 3f);
            });
            // Nothing is blocked when the fence is made; the blocking happens during the following
            // two frames, after which the fence disables itself.
            Assert.False(Blocked(1f, 3f));
            PlayerLoop.Run(2);

            Assert.Equal(new[] { true, true, true, true, false }, new[] { 1f, 3f, 5f, 7f, 9f }.Select(x => Blocked(x, 3f)));
            Assert.False(Blocked(1f, 1f));
            Assert.Equal(1, recalculated);
            Assert.False(line.enabled);
        }

        /// <summary>
        /// The registry maps a tag's idx to the prefab with that tag: 8 gives the wall, 9, which no
        /// prefab has, gives null, and both listed buildings are returned.
        /// </summary>
        [Fact]
        public void BuildingRegistryReturnsThePrefabOfATag()
        {
            JEBuilderObject tower = Building("tower", 7, 10), wall = Building("wall", 8, 10);
            Make<JETDBuildingManagerLogic>("buildings", m => m.buildings.AddRange(new[] { tower, wall }));

            Assert.Same(wall, JETDBuildingManagerLogic.GetBuildingPrefab(new JETag.JETagSimple { idx = 8 }));
            Assert.Null(JETDBuildingManagerLogic.GetBuildingPrefab(new JETag.JETagSimple { idx = 9 }));
            Assert.Equal(2, JETDBuildingManagerLogic.GetAllBuildings().Count);
        }

        /// <summary>
        /// Holding on a spot at (4, 0, 12) moves the camera at once to (4, 20, 2), 20 above and 10
        /// back, aiming along (0, -20, 10), which is (0, -2, 1) scaled; moving the spot to x = 6
        /// moves the camera to x = 6 by the next frame.
        /// </summary>
        [Fact]
        public void CameraHoldsOnItsLocationAndZoomsByItsCurve()
        {
            JEBuilderMenu menu = Level(new JEBuilderObject[0]);
            Transform cam = menu.main.transform;
            GameObject spot = Go("spot");
            spot.transform.position = new Vector3(4f, 0f, 12f);
            var look = Make<JETDCameraLookAtLocation>("look", l => { l.location = spot; l.keep = true; });
            Assert.Equal(new Vector3(4f, 20f, 2f), cam.position);
            spot.transform.position = new Vector3(6f, 0f, 12f);
            PlayerLoop.Frame();
            Assert.Equal(new Vector3(6f, 20f, 2f), cam.position);
            Assert.Equal(0f, Vector3.Angle(cam.forward, new Vector3(0f, -2f, 1f)), 2);
            // Zoom is blocked while the look-at holds and allowed again once it is disabled.
            Assert.False(menu.rtsControls.AllowZoom);
            look.enabled = false;
            Assert.True(menu.rtsControls.AllowZoom);

            // The curve runs from 0 at time 0 to 2 at time 1; the level passes 1 and ends between
            // 1.9 and 2, when the zoom disables itself and allows zoom again.
            var zoom = Make<JETDCameraZoomToLocation>("zoom", z =>
            {
                z.zoomCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 2f));
                z.snapToZoomLevel = true;
                z.disableOnCompleted = true;
            });
            PlayerLoop.Run(16);
            Assert.Equal(1f, menu.rtsControls.currentZoomLevel, 3);
            // At level 1 the offset from the spot doubles: height 20 becomes 40 and z = 12 - 10 =
            // 2 becomes 12 - 20 = -8, still aiming along (0, -2, 1).
            Assert.Equal(new Vector3(6f, 40f, -8f), cam.position);
            PlayerLoop.Run(20);
            Assert.InRange(menu.rtsControls.currentZoomLevel, 1.9f, 2f);
            Assert.False(zoom.enabled);
            Assert.True(menu.rtsControls.AllowZoom);
        }
            /// <summary>
            /// Of three targets only the zombie at (6, 0, 0) counts: the wall is a Building, which
            /// the turret does not target, and the far zombie at 20 lies beyond sight 8.
            /// </summary>
            [Fact]
        public void TurretTurnsToItsNearestTargetOfItsTypesAndFiresOnItsReloadTime()
        {
            HealthBase wall = Target("wall", Globals.TargetType.Building, new Vector3(0f, 0f, 3f));
            HealthBase far = Target("far zombie", Globals.TargetType.Infantry, new Vector3(20f, 0f, 0f));
            HealthBase zombie = Target("zombie", Globals.TargetType.Infantry, new Vector3(6f, 0f, 0f));
            Turret turret = TurretOn("tower", t => t.fireAnimation = new[] { new AnimationClip { name = "fire" } });
            // totalDamage is the damage of 10, dps is 10 / 1 s reload = 10, and apm is 60 / 1 s =
            // 60 shots a minute.
            Assert.Equal(new[] { 10f, 10f, 60f }, new[] { turret.totalDamage, turret.dps, turret.apm });

            PlayerLoop.Run(18);
            // The zombie lies along +x, so the ball must end at yaw 90 degrees.
            Assert.Equal(90f, turret.turretBall.eulerAngles.y, 1);
            // One shot of 10 takes it from 100 to 90; 30 more frames, one 1 s reload, bring the
            // second shot and 80.
            Assert.Equal(90f, zombie.CurrentHealth);
            Assert.True(turret.onFireStarted.triggered && turret.onFire.triggered);
            Assert.True(turret.GetComponent<Animation>()["fire"].enabled);
            PlayerLoop.Run(30);
            Assert.Equal(80f, zombie.CurrentHealth);
            Assert.Equal(new[] { 100f, 100f }, new[] { wall.CurrentHealth, far.CurrentHealth });
            // The turret's parent building must be listed among Building targets on the grid.
            var buildings = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(Globals.SetupBits(new[] { Globals.TargetType.Building }), buildings);
            bool registered = false;
            foreach (GridManager.SphereObject s in buildings)
                registered |= s.gameObject == turret.transform.parent.gameObject;
            Assert.True(registered);
        }

        /// <summary>
        /// The new turret takes the old one's settings and starts its born clip; it must deal no
        /// damage in the first 36 frames and land one 10-point shot within the next 30.
        /// </summary>
        [Fact]
        public void UpgradedTurretHoldsFireThroughItsBirth()
        {
            HealthBase zombie = Target("zombie", Globals.TargetType.Infantry, new Vector3(6f, 0f, 0f));
            // The old turret has no target types, so only the new turret can fire at the zombie.
            Turret old = TurretOn("old tower", t => t.TargetTypes = new Globals.TargetType[0]);
            Turret turret = TurretOn("tower", t =>
            {
                t.birthAnimation = new[] { new AnimationClip { name = "born" } };
                t.birthTime = 1f;
                t.wakeUpTime = 0f;
            });
            turret.UseSettingsFrom(old, false, true);
            Assert.True(turret.GetComponent<Animation>()["born"].enabled);

            PlayerLoop.Run(36);
            Assert.Equal(100f, zombie.CurrentHealth);
            PlayerLoop.Run(30);
            Assert.Equal(90f, zombie.CurrentHealth);
        }

        /// <summary>
        /// Both zombies are within sight 8, at distances 4 and 7; with reTargetClosest set, 120
        /// frames (4 s) of rescans must damage only the near one.
        /// </summary>
        [Fact]
        public void RetargetingTurretKeepsItsClosestTargetAcrossRescans()
        {
            HealthBase near = Target("near zombie", Globals.TargetType.Infantry, new Vector3(4f, 0f, 0f));
            HealthBase far = Target("far zombie", Globals.TargetType.Infantry, new Vector3(-7f, 0f, 0f));
            TurretOn("tower", t => t.reTargetClosest = true);

            PlayerLoop.Run(120);
            Assert.True(near.CurrentHealth < 100f);
            Assert.Equal(100f, far.CurrentHealth);
        }

        /// <summary>
        /// An empty damage group list and an empty fire clip list must not stop the fire-started
        /// and fire relays.
        /// </summary>
        [Fact]
        public void TurretWithoutGroupsOrFireClipsStillStartsFiring()
        {
            Target("zombie", Globals.TargetType.Infantry, new Vector3(6f, 0f, 0f));
            Turret turret = TurretOn("tower", t => { t.damageGroup = new JEDamageGroup[0]; t.fireAnimation = new AnimationClip[0]; });

            PlayerLoop.Run(18);
            Assert.True(turret.onFireStarted.triggered && turret.onFire.triggered);
        }

        /// <summary>
        /// Toggling the head off and on must leave its parent building listed once, not twice,
        /// among Building targets.
        /// </summary>
        [Fact]
        public void ReenabledTurretIsOnTheGridOnceAgain()
        {
            Turret turret = TurretOn("tower");
            PlayerLoop.Frame();
            turret.gameObject.SetActive(false);
            turret.gameObject.SetActive(true);
            PlayerLoop.Frame();

            var buildings = new BetterList<GridManager.SphereObject>();
            GridManager.BetterTargets(Globals.SetupBits(new[] { Globals.TargetType.Building }), buildings);
            int entries = 0;
            foreach (GridManager.SphereObject s in buildings)
                entries += s.gameObject == turret.transform.parent.gameObject ? 1 : 0;
            Assert.Equal(1, entries);
        }

        /// <summary>
        /// The expected values fit adding the banner's base values first and applying its factors
        /// after: health (100 + 50) × 1.5 = 225, walk 2 + 1 = 3, range (8 + 2) × 1.5 = 15, damage
        /// 10 + 5 = 15, and a -0.5 time-between-attacks factor halving the interval so apm goes
        /// from 60 to 120.
        /// </summary>
        [Fact]
        public void AttackInfoTotalsItsActiveModifiersForItsUnitAndTurrets()
        {
            Turret turret = TurretOn("tower");
            JETDUnit unit = null;
            JETDUnitAttackInfo banner = null;
            PlayerLoop.BuildScene(() =>
            {
                GameObject go = Go("soldier");
                go.AddComponent<HealthBase>();
                unit = go.AddComponent<JETDUnit>();
                var info = go.AddComponent<JETDUnitAttackInfo>();
                info.unit = unit;
                // One info object serves both the unit and the turret, so a single banner changes
                // both.
                unit.attackInfo = turret.attackInfo = info;
                info.turrets = new List<Turret> { turret };
                banner = Go("banner", go).AddComponent<JETDUnitAttackInfo>();
                banner.turrets = new List<Turret>();
                banner.baseHealth = 50f;
                banner.baseHealthFactor = 0.5f;
                banner.baseWalkSpeed = 1f;
                banner.baseRange = 2f;
                banner.baseRangeFactor = 0.5f;
                banner.baseDamage = 5f;
                banner.baseTimeBetweenAttacksFactor = -0.5f;
                info.additionals.Add(banner);
            });
            Assert.Equal(new[] { 225f, 3f }, new[] { unit.GetHealth().MaxHealth, unit.walkSpeed });
            Assert.Equal(new[] { 15f, 15f, 120f }, new[] { turret.Range(), turret.totalDamage, turret.apm });

            // Deactivating the banner drops all its changes at once, without a frame: 100 health,
            // walk 2, range 8, damage 10, apm 60.
            banner.gameObject.SetActive(false);
            Assert.Equal(new[] { 100f, 2f }, new[] { unit.GetHealth().MaxHealth, unit.walkSpeed });
            Assert.Equal(new[] { 8f, 10f, 60f }, new[] { turret.Range(), turret.totalDamage, turret.apm });
        }

        /// <summary>
        /// A null entry in additionals is passed over and the banner after it still adds 5, giving
        /// 10 + 5 = 15 damage.
        /// </summary>
        [Fact]
        public void AttackInfoSkipsAnEmptyAdditionalSlot()
        {
            Turret turret = TurretOn("tower");
            PlayerLoop.BuildScene(() =>
            {
                GameObject go = Go("armoury");
                var info = turret.attackInfo = go.AddComponent<JETDUnitAttackInfo>();
                info.turrets = new List<Turret> { turret };
                var banner = Go("banner", go).AddComponent<JETDUnitAttackInfo>();
                banner.turrets = new List<Turret>();
                banner.baseDamage = 5f;
                info.additionals.Add(null);
                info.additionals.Add(banner);
            });
            Assert.Equal(15f, turret.totalDamage);
        }

        /// <summary>
        /// Done on a blocked preview charges nothing, keeps the preview selected and shows done
        /// off; once the square is free, 5 points against a cost of 10 raise not enough and build
        /// nothing.
        /// </summary>
        [Fact]
        public void DoneCostsNothingWhenThePreviewIsBlockedOrThePointsAreShort()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 10;
            JEBuilderMenu menu = Level(new[] { Building("tower", 7, 10) });
            Pick(menu, 0);
            PlacementBase preview = menu.rtsControls.CurrentSelection();
            GridManager.BlockLocation(preview.transform.position, GridManager.Singleton.grid);
            UICamera.Click(menu.done.gameObject);
            PlayerLoop.Frame();
            Assert.Equal(10, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.Same(preview, menu.rtsControls.CurrentSelection());
            Assert.True(menu.doneDisabled.activeSelf && !menu.doneEnabled.activeSelf);

            GridManager.UnBlockLocation(preview.transform.position, GridManager.Singleton.grid);
            JEBuilderActionPointManager.CurrentActionPoints = 5;
            UICamera.Click(menu.done.gameObject);
            Assert.True(menu.onNotEnoughAPs.triggered);
            Assert.Equal(5, JEBuilderActionPointManager.CurrentActionPoints);
            Assert.Equal(0, menu.activeBuildings);
        }

        /// <summary>
        /// A 2 by 1 footprint centred at (10, 9) covers the squares at (9, 9) and (11, 9), so
        /// blocking either one fails placement.
        /// </summary>
        [Fact]
        public void PlacementNeedsEveryCoveredSquareFreeAndOnTheGridTurnedOrNot()
        {
            Make<Tiles>("tiles", t => t.gameBoardSizeX = t.gameBoardSizeY = 8);
            var wide = Make<PlacementBase>("wide", p =>
            {
                p.buildingSize = new Vector2(2f, 1f);
                p.transform.position = new Vector3(10f, 0f, 9f);
            });
            Assert.True(wide.PlacementOk());
            Assert.Equal(new[] { new Vector3(9f, 0f, 9f), new Vector3(11f, 0f, 9f) }, wide.locationsToBlock);
            GridManager.BlockLocation(new Vector3(11f, 0f, 9f), GridManager.Singleton.grid);
            Assert.False(wide.PlacementOk());

            // Turned and centred at (9, 10) it covers (9, 9) and (9, 11); at (9, 16) it would
            // cover (9, 17), index 8, beyond the last index 7 of the 8 by 8 board.
            wide.rotated = true;
            wide.transform.position = new Vector3(9f, 0f, 10f);
            Assert.True(wide.PlacementOk());
            Assert.Equal(new[] { new Vector3(9f, 0f, 9f), new Vector3(9f, 0f, 11f) }, wide.locationsToBlock);
            wide.transform.position = new Vector3(9f, 0f, 16f);
            Assert.False(wide.PlacementOk());
        }

        /// <summary>
        /// Square (5, 5) is blocked by the tiles and (5, 7) is a path square; the 1 by 2 building
        /// at (5, 6) covers both, and unblocking must free (5, 7) and its path node but leave (5,
        /// 5) blocked.
        /// </summary>
        [Fact]
        public void UnblockingFreesOnlyWhatTheBuildingBlocked()
        {
            Make<Tiles>("tiles", t =>
            {
                t.gameBoardSizeX = t.gameBoardSizeY = 8;
                t.blockedSquareList.Add(new Tiles.Square(2, 2) { position = new Vector3(5f, 0f, 5f) });
                t.pathSquareList.Add(new Tiles.Square(2, 3) { position = new Vector3(5f, 0f, 7f) });
            });
            PlayerLoop.Frame();
            var tall = Make<PlacementBase>("tall", p =>
            {
                p.placeOnStartUp = true;
                p.buildingSize = new Vector2(1f, 2f);
                p.transform.position = new Vector3(5f, 0f, 6f);
            });
            PlayerLoop.Frame();
            Assert.True(Blocked(5f, 7f) && GridManager.Singleton.pathGrid[2, 3].IsWall);

            tall.UnBlockSpace();
            Assert.True(Blocked(5f, 5f));
            Assert.False(Blocked(5f, 7f) || GridManager.Singleton.pathGrid[2, 3].IsWall);
        }
            /// <summary>
            /// Even with (9, 9) and (5, 11) blocked, a 2 by 2 keep must get a preview whose covered
            /// squares are all free, so done is enabled.
            /// </summary>
            [Fact]
        public void PreviewOfALargeBuildingCoversOnlyFreeSquares()
        {
            JEBuilderActionPointManager.CurrentActionPoints = 50;
            JEBuilderObject prefab = Building("keep", 7, 10);
            prefab.GetComponent<PlacementBase>().buildingSize = new Vector2(2f, 2f);
            JEBuilderMenu menu = Level(new[] { prefab });
            GridManager.BlockLocation(new Vector3(9f, 0f, 9f), GridManager.Singleton.grid);
            GridManager.BlockLocation(new Vector3(5f, 0f, 11f), GridManager.Singleton.grid);
            Pick(menu, 0);
            PlacementBase preview = menu.rtsControls.CurrentSelection();
            Assert.True(preview.PlacementOk(false));
            Assert.True(menu.doneEnabled.activeSelf);
        }
    }
}
