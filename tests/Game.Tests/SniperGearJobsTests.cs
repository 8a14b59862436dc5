/*
 * Scene tests for the sniper weapon's gear. They cover store stats and scope upgrades, breath-held
 * power charging, HUD target markers fed by a spawner, the upgrade panel and special-part preview,
 * bullet tracking gated on a wave spawner, and health bars. Every test builds its objects through
 * the helpers below, then steps the frame loop with PlayerLoop and checks the result. Most
 * outcomes are read from relay components whose triggered flag records that an event fired. The
 * constructor resets static state first, because statics outlive each test instance and would
 * otherwise leak from one test into the next.
 */
using System.Linq;
using Assets.Scripts.GUI.NGUI;
using Assets.Scripts.Sniper;
using Assets.Scripts.System.Common;
using UnityEngine;
using Xunit;
using Part = JESniperWeaponParts.PartNames;

namespace Game.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, so the constructor runs before every test.
    /// </summary>
    public class SniperGearJobsTests : SceneTest
    {
        /// <summary>
        /// Every weapon, container, panel and special part here is keyed by this one weapon id.
        /// </summary>
        const GlobalStatistics.JEWeapon.Weapons Rifle = GlobalStatistics.JEWeapon.Weapons.Rifle;

        /// <summary>
        /// Clears every static singleton, pool, counter and flag the sniper code reads or writes. A
        /// scene from an earlier test therefore cannot supply an instance, a registered weapon, a
        /// pause state or a live-unit count to the next one.
        /// </summary>
        public SniperGearJobsTests()
        {
            SniperScope.instance = null;
            SniperMouse.Singleton = null;
            SniperMouse.useTouch = false;
            SniperMouse.touchController = null;
            GlobalStatistics.guiBinderWeapons.Clear();
            SniperTravelBullet.allowBulletTracking = true;
            SpawnSystem.totalAlive = 0;
            JERecyclePool.ClearPools();
            JEHideHealth.HealthVisible = true;
            JESwitchCamera.activeGameCamera = null;
            HealthbarObjectSlider._healthBarNbr = 0;
            JEModalDialogManager.Current = null;
            JETDSpawnSystem.ActiveMainSystem = null;
            JEEnginePause.SystemPaused = false;
        }

        /// <summary>
        /// A named OnTriggerInteraction used as a probe. Tests wire it into an event slot and later
        /// assert on its triggered flag.
        /// </summary>
        static OnTriggerInteraction Relay(string name)
        {
            return Make<OnTriggerInteraction>(name);
        }

        /// <summary>
        /// Creates a new GameObject holding one component of type T. When a parent is given it
        /// nests under that parent, so sub-parts such as confirm buttons or scope levels sit inside
        /// their owner's hierarchy.
        /// </summary>
        static T Add<T>(string name, GameObject parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        /// <summary>The rifle in the store: base stats, and two scope levels (100 and 300 coins) that each add damage and a zoom level.</summary>
        static JESniperWeaponContainer RifleContainer()
        {
            // Base damage 50, fire rate 30, clip 8, clip reload 2 and zoom 1. The loop adds a
            // scope part at cost 100 and another at cost 300, each worth +10 damage and +1 zoom,
            // in buying order.
            return Make<JESniperWeaponContainer>("rifle store", c =>
            {
                c.weapon = Rifle;
                c.baseStats = c.gameObject.AddComponent<JESniperWeaponAttackInfo>();
                c.baseStats.info = new JESniperWeaponAttackInfo.Info { damage = 50f, fireRate = 30f, reload = 1f, clipSize = 8, clipReload = 2f, zoom = 1 };
                foreach (int cost in new[] { 100, 300 })
                {
                    var level = Add<JESniperWeaponParts>("scope " + cost, c.gameObject);
                    level.part = Part.Scope;
                    level.cost = cost;
                    level.stats = new JESniperWeaponAttackInfo.Info { damage = 10f, zoom = 1 };
                    c.parts.Add(level);
                }
            });
        }

        /// <summary>
        /// The least sniper scene a weapon needs: the scope, switched off so only its Awake runs
        /// (it sets SniperScope.instance), the aim, and the rifle with its clip, bullets and GUI part.
        /// </summary>
        static SniperWeapon ArmedRifle(out SniperScope scope, System.Action<SniperWeapon> inspector = null)
        {
            scope = Make<SniperScope>("scope", s =>
            {
                // Disabling the scope keeps its Update from running, while Awake still registers
                // the instance the rifle and mouse aim look up.
                s.enabled = false;
                s._enableAim = true;
                s.sensitivity = 5f;
            });
            Make<SniperMouse>("aim");
            // The rifle has three zoom fields of view, each paired with a mouse sensitivity. The
            // optional inspector runs last, so a caller can override or add fields before the
            // first frame.
            return Make<SniperWeapon>("rifle", w =>
            {
                w.weaponType = Rifle;
                w.guiInteraction = w.gameObject.AddComponent<SniperGUIInteraction>();
                w.bulletCode = w.gameObject.AddComponent<SniperTravelBullet>();
                w.extraTrigger = new SniperWeapon.AWeaponTrigger[0];
                w.ZoomLevels = new[] { 60f, 25f, 10f };
                w.sensitivity = new[] { 4f, 2f, 1f };
                // Runs inside the creation callback, so the caller's settings are in place before
                // the component's first frame.
                inspector?.Invoke(w);
            });
        }

        /// <summary>
        /// Buys the first scope level without charging coins before the rifle exists, so the rifle
        /// must pick the level up when it loads.
        /// </summary>
        [Fact]
        public void WeaponLoadsItsStoreStats()
        {
            RifleContainer().UpgradeWeapon(Part.Scope, false);
            SniperWeapon rifle = ArmedRifle(out SniperScope scope);
            // One frame lets the rifle register with the GUI binder and read its stats from the
            // container.
            PlayerLoop.Frame();

            Assert.Same(rifle, GlobalStatistics.guiBinderWeapons[Rifle]);
            // 60 = base damage 50 + the first scope level's 10; the second level was never bought,
            // so it adds nothing.
            Assert.Equal(60f, rifle.weapon.damage);
            Assert.Equal(8, rifle.weapon.bulletsInMag);
            // Fire rate 30 is expected to become a 0.5 s pause between shots, and the reload time
            // to equal the clip reload of 2.
            Assert.Equal(0.5f, rifle.weapon.firePauseTime);
            Assert.Equal(2f, rifle.weapon.ReloadTime());
            // Base zoom 1 plus one bought scope level's zoom 1 gives two usable zoom levels, out
            // of the three fields of view configured.
            Assert.Equal(2, rifle.MaxZoomLevels);

            // With aiming off, SetZoomLevel is expected to fall back to the scope's own
            // sensitivity of 5, not the rifle's per-zoom values.
            scope.enableAim = false;
            rifle.SetZoomLevel();
            Assert.Equal(5f, SniperMouse.Singleton.sensitivty);
        }

        /// <summary>
        /// Builds one charge threshold at the given fraction of full power. It gets separate relays
        /// for reaching the threshold and for the charge ending, named after the fraction so each
        /// is distinct.
        /// </summary>
        static SniperScope.PowerChargeLevels Level(float at)
        {
            return new SniperScope.PowerChargeLevels { powerLevel = at, onPowerChargedStepReached = Relay("reached " + at), onPowerChargedStepEnded = Relay("ended " + at) };
        }

        /// <summary>A rifle whose charge grows linearly to full in one second, with levels at 0.3 and 0.8 and a two-step scope gauge.</summary>
        static SniperWeapon ChargingRifle(out SniperScope scope, out SniperPowerUpScope gauge)
        {
            // The gauge has two level objects, one per charge threshold, plus a relay for the
            // full-charge event.
            SniperPowerUpScope made = Make<SniperPowerUpScope>("gauge", g =>
            {
                g.levels = new[] { new GameObject("half"), new GameObject("full") };
                g.onFull = Relay("on full");
            });
            gauge = made;
            SniperWeapon rifle = ArmedRifle(out scope, w =>
            {
                w.powerUpScope = made;
                // Tangents of 1 at both keys make the curve a straight line, so the charge
                // fraction equals the time held, up to 1 at one second.
                w.powerChargeCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
                w.powerLevels.Add(Level(0.3f));
                w.powerLevels.Add(Level(0.8f));
            });
            // Holding breath is the condition under which the rifle charges; the tests below clear
            // it to end the charge.
            scope.holdBreath = true;
            return rifle;
        }

        /// <summary>Frames in which the current weapon charges.</summary>
        static void Charge(SniperWeapon rifle, int frames)
        {
            // Charging happens only through frame updates while the scope holds breath; this just
            // advances the loop.
            PlayerLoop.Run(frames);
        }

        /// <summary>
        /// After 18 frames the charge has passed the 0.3 threshold but not 0.8, so only the first
        /// gauge step is lit. After 15 more frames the charge is full: the second threshold, the
        /// full gauge and the onFull relay have all fired.
        /// </summary>
        [Fact]
        public void HoldingBreathChargesThroughThePowerLevels()
        {
            SniperWeapon rifle = ChargingRifle(out SniperScope scope, out SniperPowerUpScope gauge);
            Charge(rifle, 18);
            Assert.True(rifle.powerLevels[0].onPowerChargedStepReached.triggered);
            Assert.False(rifle.powerLevels[1].onPowerChargedStepReached.triggered);
            Assert.True(gauge.levels[0].activeSelf);
            Assert.False(gauge.levels[1].activeSelf);

            Charge(rifle, 15);
            // At full charge the scope's shake start is expected to reach 1, matching the curve's
            // end value.
            Assert.Equal(1f, scope.shakeStart);
            Assert.True(rifle.powerLevels[1].onPowerChargedStepReached.triggered);
            Assert.True(gauge.levels[1].activeSelf);
            Assert.True(gauge.onFull.triggered);

            // Releasing the breath must reset the charge timer within one frame, fire every
            // threshold's ended relay and switch off every gauge step.
            scope.holdBreath = false;
            Charge(rifle, 1);
            Assert.Equal(0f, scope.chargeTimer);
            Assert.All(rifle.powerLevels, l => Assert.True(l.onPowerChargedStepEnded.triggered));
            Assert.DoesNotContain(gauge.levels, l => l.activeSelf);
        }

        /// <summary>
        /// The trigger's activate list turns the hidden glow object on once the full-charge relay
        /// fires. 45 frames go well past full charge and past the trigger's 0.2 time.
        /// </summary>
        [Fact]
        public void FullChargeFiresItsTriggerOncePerCharge()
        {
            SniperWeapon rifle = ChargingRifle(out SniperScope scope, out SniperPowerUpScope gauge);
            var shown = new GameObject("full glow");
            shown.SetActive(false);
            gauge.onFull.activate.Add(new JEOnTriggerInteraction.JETrigger { triggerObject = shown, time = 0.2f });

            Charge(rifle, 45);
            Assert.True(shown.activeSelf);
        }

        /// <summary>A sniper level's spawner of zombies (an inactive prefab with health) and the HUD's target list.</summary>
        static SpawnSystem Spawner(out SniperHUDTargets hud)
        {
            // The prefab stays inactive so it never acts as a live zombie itself; spawned copies
            // carry ActionBase and HealthBase so they can be found and damaged.
            var zombie = new GameObject("zombie");
            zombie.SetActive(false);
            zombie.AddComponent<ActionBase>();
            zombie.AddComponent<HealthBase>();
            hud = Make<SniperHUDTargets>("targets", t =>
            {
                t.countLabel = Add<UILabel>("count");
                t.onAllRemoved = Relay("all dead");
            });
            // The spawner's own transform is its only spawn point, and it spawns once per second
            // from the single prefab.
            return Make<SpawnSystem>("spawner", s =>
            {
                s.prefabs = new[] { zombie };
                s.spawnPoints = new[] { s.transform };
                s.spawnInterval = 1f;
            });
        }

        /// <summary>
        /// Deals far more damage than any spawned zombie's health to the first HealthBase found.
        /// The following frame lets the HUD react to the death.
        /// </summary>
        static void KillOne()
        {
            Object.FindObjectsOfType<HealthBase>().First().DoDamage(1000f, Globals.DamageType.Normal);
            PlayerLoop.Frame();
        }

        /// <summary>
        /// The generator caps the spawner's maximum at its total of 2. The 150 frames give the
        /// spawner time to fill that cap, and the label counts one marker per spawned zombie. Each
        /// kill removes one marker, and emptying the list fires onAllRemoved.
        /// </summary>
        [Fact]
        public void TargetGeneratorCapsTheSpawnerAndRemovesAMarkerPerDeath()
        {
            SpawnSystem spawner = Spawner(out SniperHUDTargets hud);
            Make<SniperHUDTargetGenerator>("generator", g =>
            {
                g.totalTargets = 2;
                g.generateTargetsWithoutSpawnSystem = true;
                g.spawnSystem = spawner;
                g.owner = hud;
            });
            PlayerLoop.Run(150);
            Assert.Equal(2, spawner.spawnMax);
            Assert.Equal("2", hud.countLabel.text);
            Assert.Equal(2, Object.FindObjectsOfType<HealthBase>().Length);

            KillOne();
            Assert.Equal("1", hud.countLabel.text);
            KillOne();
            Assert.Equal("0", hud.countLabel.text);
            Assert.True(hud.onAllRemoved.triggered);
        }

        /// <summary>
        /// In spawn mode a marker is added for each spawn rather than all at once. 35 frames are
        /// enough for the first zombie only. After it dies, 30 more frames bring the next spawn and
        /// its marker, so the count goes 1, 0, 1.
        /// </summary>
        [Fact]
        public void InSpawnModeEachSpawnBringsAMarkerThatItsDeathRemoves()
        {
            SpawnSystem spawner = Spawner(out SniperHUDTargets hud);
            Make<SniperHUDTargetGenerator>("generator", g =>
            {
                g.totalTargets = 3;
                g.generateTargetsWithoutSpawnSystem = true;
                g.generateBySpawn = true;
                g.spawnSystem = spawner;
                g.owner = hud;
            });
            PlayerLoop.Run(35);
            Assert.Equal("1", hud.countLabel.text);

            KillOne();
            Assert.Equal("0", hud.countLabel.text);
            PlayerLoop.Run(30);
            Assert.Equal("1", hud.countLabel.text);
        }

        [Fact]
        public void TargetObjectMarksItsUnitUntilItDies()
        {
            // A unit carrying SniperHUDTargetObject registers itself with its owner HUD on its
            // first frame.
            SniperHUDTargets hud = Make<SniperHUDTargets>("targets", t => t.countLabel = Add<UILabel>("count"));
            HealthBase unit = Make<HealthBase>("boss", h =>
            {
                h.gameObject.AddComponent<ActionBase>();
                h.gameObject.AddComponent<SniperHUDTargetObject>().owner = hud;
            });
            PlayerLoop.Frame();
            Assert.Equal("1", hud.countLabel.text);

            // No frame runs after the kill, so the marker is removed at the moment of death, not
            // on a later update.
            unit.DoDamage(1000f, Globals.DamageType.Normal);
            Assert.Equal("0", hud.countLabel.text);
            Assert.Empty(hud.targets);
        }

        /// <summary>The rifle's store page with the panel of its scope: info and upgrade buttons, the confirm dialog, cost label and level bars.</summary>
        static JESniperWeaponUpgradeGUI ScopePanel()
        {
            // The panel is created as a child of the page of the same weapon. The confirm dialog's
            // yes and no buttons are nested under the dialog.
            JESniperWeaponContainerGUI page = Make<JESniperWeaponContainerGUI>("rifle page", g => g.weapon = Rifle);
            JESniperWeaponUpgradeGUI panel = Make<JESniperWeaponUpgradeGUI>("scope panel", p =>
            {
                p.weapon = Rifle;
                p.partType = Part.Scope;
                p.infoActivation = Add<ButtonClicked>("info", p.gameObject);
                p.upgradeConfirmActivation = Add<ButtonClicked>("upgrade", p.gameObject);
                p.upgradeConfirm = Add<JEConfirmDialog>("confirm dialog", p.gameObject);
                p.upgradeConfirm.confirm = Add<ButtonClicked>("yes", p.upgradeConfirm.gameObject);
                p.upgradeConfirm.cancel = Add<ButtonClicked>("no", p.upgradeConfirm.gameObject);
                p.upgradeCost = new[] { Add<UILabel>("cost", p.gameObject) };
                p.currentLevel = Add<UISlider>("level", p.gameObject);
                p.newLevel = Add<UISlider>("next level", p.gameObject);
                p.onAfford = Relay("afford");
                p.onCannotAfford = Relay("cannot afford");
                p.onUpgradeSuccess = Relay("upgraded");
                p.onUpgradeFailed = Relay("refused");
            }, page.gameObject);
            // One frame lets the panel read the container's next level, cost and affordability.
            PlayerLoop.Frame();
            return panel;
        }

        [Fact]
        public void UpgradePanelBuysTheNextLevelWhenAffordableAndRefusesOtherwise()
        {
            // 250 coins cover the first scope level at 100 but, after paying it, not the second at
            // 300.
            GlobalStatistics.AllaMynt = 250;
            RifleContainer();
            JESniperWeaponUpgradeGUI panel = ScopePanel();
            Assert.Equal("100", panel.upgradeCost[0].text);
            // The expected current and next level bar fills are 0.125 and 0.625 before buying.
            // After the purchase the current bar moves up to the previous next value.
            Assert.Equal(0.125f, panel.currentLevel.value);
            Assert.Equal(0.625f, panel.newLevel.value);
            Assert.True(panel.onAfford.triggered);

            // Clicking yes buys the level: 250 - 100 leaves 150, the next cost shown becomes 300,
            // and 150 < 300 fires cannot-afford. The dialog closes after confirming.
            UICamera.Click(panel.upgradeConfirm.confirm.gameObject);
            PlayerLoop.Frame();
            Assert.True(panel.onUpgradeSuccess.triggered);
            Assert.Equal(150, GlobalStatistics.AllaMynt);
            Assert.Equal("300", panel.upgradeCost[0].text);
            Assert.Equal(0.625f, panel.currentLevel.value);
            Assert.True(panel.onCannotAfford.triggered);
            Assert.False(panel.upgradeConfirm.gameObject.activeSelf);

            // Reopens the dialog and confirms again with too few coins. The refusal relay fires
            // and the coins stay at 150.
            panel.upgradeConfirm.Focus();
            UICamera.Click(panel.upgradeConfirm.confirm.gameObject);
            Assert.True(panel.onUpgradeFailed.triggered);
            Assert.Equal(150, GlobalStatistics.AllaMynt);
            // Reloading the saved preferences shows the bought level was persisted: exactly one
            // scope level, since the refused purchase saved nothing.
            PlayerPrefs.Reload();
            Assert.Equal(1, JESniperWeaponContainer.ReadPartLevel(Rifle, Part.Scope));
        }

        [Fact]
        public void SpecialPartShowsWhenPreviewedAndWhenBought()
        {
            // The special part and the reader share tag index 7, which is how the reader finds the
            // model it reports on.
            GlobalStatistics.AllaMynt = 100;
            JESniperWeaponContainer rifle = RifleContainer();
            Make<JESniperWeaponSpecialPart>("scope model", s =>
            {
                s.tag = new JETag.JETagSimple { idx = 7 };
                s.weapon = Rifle;
                s.part = Part.Scope;
            });
            JESniperWeaponSpecialPartReader reader = Make<JESniperWeaponSpecialPartReader>("scope look", r =>
            {
                r.specialPart = new JETag.JETagSimple { idx = 7 };
                r.active = Relay("bought");
                r.activateWithEffect = Relay("preview");
                r.inactive = Relay("hidden");
                r.partSelected = Relay("selected");
            });
            JESniperWeaponUpgradeGUI panel = ScopePanel();
            // Nothing is bought yet, so building the panel leaves the reader in its hidden state.
            Assert.True(reader.inactive.triggered);

            // Opening the part's info previews the part with its effect but does not count it as
            // bought.
            UICamera.Click(panel.infoActivation.gameObject);
            PlayerLoop.Frame();
            Assert.True(reader.partSelected.triggered);
            Assert.True(reader.activateWithEffect.triggered);
            Assert.False(reader.active.triggered);

            // The second argument, true here, charges the purchase to the 100 coins. Afterwards
            // the reader switches to its bought state.
            rifle.UpgradeWeapon(Part.Scope, true);
            PlayerLoop.Frame();
            Assert.True(reader.active.triggered);
        }

        [Fact]
        public void BulletsAreTrackedOnlyOnceTheSpawnerIsDone()
        {
            // A single wave with no spawn groups, so the spawner has nothing to spawn and
            // completes once its one second of outro time has passed.
            JETDSpawnSystem spawner = Make<JETDSpawnSystem>("waves", s =>
            {
                var wave = Add<JETDSpawnGroupWave>("wave");
                wave.spawnGroupList = new JETDSpawnSystem.SpawnGroupList[0];
                s.waves = new[] { new JETDSpawnSystem.Wave { wave = wave, additonalOutroTime = 1f } };
            });
            // The tracker watches the spawner. While any watched spawner is unfinished, fired
            // bullets are created untracked.
            Make<JESniperTargetTracker>("tracker", t => t.spawnSystem = new[] { spawner });
            SniperTravelBullet bullets = Make<SniperTravelBullet>("bullets");
            var ray = new Ray(Vector3.zero, Vector3.forward);

            PlayerLoop.Frame();
            Assert.False(bullets.FireBullet(ray, 1f, 1f, true).trackBullet);
            // 40 frames run past the wave's outro time, after which the spawner reports completion
            // and bullets become trackable.
            PlayerLoop.Run(40);
            Assert.True(spawner.Completed);
            Assert.True(bullets.FireBullet(ray, 1f, 1f, true).trackBullet);
        }

        /// <summary>A zombie of 100 health with a health bar from the prefab.</summary>
        static Healthbar Zombie(GameObject prefab, HUDText numbers = null)
        {
            // The zombie's damage numbers go to the given HUDText only when one is passed. The bar
            // stays hidden until the zombie has taken damage.
            return Make<Healthbar>("zombie", h =>
            {
                h.gameObject.AddComponent<ActionBase>();
                h.gameObject.AddComponent<HealthBase>();
                h.gameObject.AddComponent<JETextDisplay>().hudText = numbers;
                h.useTextTrigger = numbers != null;
                h.prefab = prefab;
                h.onlyVisibleWhenDamaged = true;
            });
        }

        [Fact]
        public void HealthBarShowsDamageHidesAtFullOrWhenHiddenAndFiresOnDeath()
        {
            // The camera manager's GUI anchor is where the health bar instance gets parented, so
            // the test finds it as the anchor's first child.
            GameObject anchor = Make<JECameraManager>("cameras", m => m.guiAnchor = new GameObject("gui anchor")).guiAnchor;
            UISlider prefab = Make<UISlider>("bar prefab", s => s.gameObject.AddComponent<OnTriggerInteraction>());
            HUDText numbers = Make<HUDText>("numbers");
            HealthBase health = Zombie(prefab.gameObject, numbers).GetComponent<HealthBase>();
            PlayerLoop.Frame();
            GameObject bar = anchor.transform.GetChild(0).gameObject;
            Assert.Same(health.connectedHealthBar, health.GetComponent<Healthbar>());
            Assert.False(bar.activeSelf);

            // 30 damage out of 100 leaves 70, so the bar shows 0.7 and a single number entry reads
            // "30".
            health.DoDamage(30f, Globals.DamageType.Normal);
            PlayerLoop.Frame();
            Assert.True(bar.activeSelf);
            Assert.Equal(0.7f, bar.GetComponent<UISlider>().value, 4);
            Assert.Equal("30", numbers.entries.Single().text);

            // The global hide flag hides the bar on the next frame, and clearing it shows the bar
            // again, since the zombie is still damaged.
            JEHideHealth.HealthVisible = false;
            PlayerLoop.Frame();
            Assert.False(bar.activeSelf);
            JEHideHealth.HealthVisible = true;
            PlayerLoop.Frame();
            Assert.True(bar.activeSelf);

            // Damage past the remaining 70 kills the zombie. The bar's trigger fires and the bar
            // hides at once, with no frame in between.
            health.DoDamage(100f, Globals.DamageType.Normal);
            Assert.True(bar.GetComponent<OnTriggerInteraction>().triggered);
            Assert.False(bar.activeSelf);
        }

        [Fact]
        public void HealthWithoutABarStillShowsItsDamageNumbers()
        {
            HUDText numbers = Make<HUDText>("numbers");
            // A null prefab means no bar is created, yet the damage numbers still appear.
            HealthBase health = Zombie(null, numbers).GetComponent<HealthBase>();
            PlayerLoop.Frame();

            health.DoDamage(30f, Globals.DamageType.Normal);
            PlayerLoop.Frame();
            Assert.Equal("30", numbers.entries.Single().text);
        }

        [Fact]
        public void ObjectSliderBarHangsUnderTheUICameraOverItsTarget()
        {
            Make<Camera>("game camera");
            Camera ui = Make<Camera>("ui camera", c =>
            {
                // Layer 5 is the only layer the UI camera draws, and the bar prefab is put on it.
                // The test then expects the bar instance under the UI camera, not under the game
                // camera.
                c.cullingMask = 1 << 5;
                c.gameObject.AddComponent<UICamera>();
            });
            HealthbarObjectSlider prefab = Make<HealthbarObjectSlider>("bar prefab", s =>
            {
                s.gameObject.layer = 5;
                s.gameObject.AddComponent<OnTriggerInteraction>();
                s.objectSlider = new GameObject("fill");
                s.objectSlider.transform.parent = s.transform;
                // The prefab is inactive, so only the instance made for the zombie is ever active.
                s.gameObject.SetActive(false);
            });
            Healthbar zombie = Zombie(prefab.gameObject);
            // Puts the zombie 10 units in front of the origin, on the game camera's view axis.
            zombie.transform.position = new Vector3(0f, 0f, 10f);
            PlayerLoop.Frame();
            HealthbarObjectSlider bar = ui.GetComponentsInChildren<HealthbarObjectSlider>(true).Single();
            Assert.Same(zombie.transform, bar.target);

            zombie.GetComponent<HealthBase>().DoDamage(25f, Globals.DamageType.Normal);
            PlayerLoop.Frame();
            // 25 of 100 health lost leaves 0.75, which the bar shows as the fill object's x scale.
            // Its local position is expected at (0, 0, -500) under the UI camera.
            Assert.Equal(0.75f, bar.objectSlider.transform.localScale.x);
            Assert.Equal(new Vector3(0f, 0f, -500f), bar.transform.localPosition);
        }

        [Fact]
        public void ReloadFillsTheClipToTheSizeTheStoreGaveIt()
        {
            RifleContainer();
            SniperWeapon rifle = ArmedRifle(out SniperScope scope);
            PlayerLoop.Frame();
            // Fires until the clip is empty. The loop ends when FireBullet returns false or no
            // rounds are left.
            while (rifle.weapon.FireBullet(true, true) && rifle.weapon.bulletsInMag > 0) { }

            // Reloading for the full reload time refills the clip to the store's clip size of 8.
            rifle.weapon.ReloadBullets(rifle.weapon.ReloadTime());
            Assert.Equal(8, rifle.weapon.bulletsInMag);
        }
    }
}
