/*
 * Tests a whole sniper level built as the game scene would hold it. They cover fire-button input
 * and drag cancel, scope zoom and held breath, automatic and volley fire, headshots with piercing,
 * the kill-cam slow motion, hit counting, forced reload, special ammo and consumable items, and
 * the touch zoom slider. Scene wires every part through the Sniper record and runs the first
 * frame. Aim, Shoot and Zombie then drive a test by setting inputs and stepping PlayerLoop.
 * Results are read from global statistics, component state, relays and counts of active named
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Base;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Math;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class SniperJobsTests : SceneTest
    {
        /// <summary>The parts of a sniper level that the tests touch.</summary>
        class Sniper
        {
            /// <summary>
            /// Direct handles to the scene parts the tests drive or assert on, filled by Scene.
            /// </summary>
            public SniperScope scope;
            public SniperFireController fire;
            public ButtonClicked button;
            public SniperWeapon rifle;
            public SniperGUIInteraction gui;
            public SniperTravelBullet bullets;
            public Camera camera;
            /// <summary>
            /// Relays in the scope's aim and bullet-follow event slots, so a test can check which
            /// events fired.
            /// </summary>
            public OnTriggerInteraction aimOn, aimOff, followStarted, followEnded;
        }

        /// <summary>
        /// A bare relay whose triggered flag records that the event it was wired to fired.
        /// </summary>
        static OnTriggerInteraction Relay(string name)
        {
            return new GameObject(name).AddComponent<OnTriggerInteraction>();
        }

        /// <summary>A UI part far below the shooting range, so no bullet crosses it.</summary>
        static GameObject UiPart(string name, GameObject parent = null)
        {
            // The main camera sits at the origin facing +z, so parts placed 500 units below never
            // meet a shot's ray.
            var go = new GameObject(name);
            go.transform.position = new Vector3(0f, -500f, 0f);
            if (parent != null) go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// A sniper level as its scene holds it: the camera with the mouse aim, the fire button, a rifle
        /// (stats from its store container: 10 damage, 0.1 s fire pause, clip of 3, 1 s reload, zoom 40 and
        /// 20 degrees) with its ammo GUI and bullets, and the scope, and the parts a test adds; the level has
        /// run its first frame.
        /// </summary>
        static Sniper Scene(Action<Weapon> weapon = null, Action<Sniper> parts = null)
        {
            // Static state from an earlier test is reset here, because a test that slows time or
            // registers a scope would otherwise affect the next.
            SniperScope.instance = null;
            SniperMouse.Singleton = null;
            Time.timeScale = 1f;
            JERecyclePool.ClearPools();
            // A fresh material dictionary keeps impact material managers from an earlier test from
            // being looked up.
            Globals.MaterialDictionary = new JEMaterialManager.MaterialDictionary();
            GridManager.ClearAllStaticReferences();
            // Shots start without bullet tracking, so no kill cam interferes. Kill-cam tests
            // switch it on after aiming.
            SniperTravelBullet.allowBulletTracking = false;
            var s = new Sniper();
            PlayerLoop.BuildScene(() =>
            {
                s.camera = new GameObject("Main Camera").AddComponent<Camera>();
                s.camera.gameObject.AddComponent<SniperMouse>();
                var ui = UiPart("UI Camera").AddComponent<Camera>();
                // The UI camera sits below and behind the shooting line, with the other UI parts,
                // and is registered as UICamera's current camera.
                ui.transform.position = new Vector3(0f, -500f, -10f);
                UICamera.currentCamera = ui;
                var cameras = new GameObject("Cameras").AddComponent<JECameraManager>();
                cameras.gameCamera = s.camera;
                cameras.uiCamera = ui;
                new GameObject("Player").AddComponent<SniperHealth>().vignette = UiPart("Vignette").AddComponent<UIWidget>();

                s.fire = UiPart("Fire").AddComponent<SniperFireController>();
                s.button = UiPart("Fire Button", s.fire.gameObject).AddComponent<ButtonClicked>();
                s.fire.buttonClicked = s.button;
                s.fire.activationObjects = new GameObject[0];
                s.fire.activationTweens = new UITweener[0];
                var fade = UiPart("Fade").AddComponent<TweenAlpha>();
                fade.duration = 0.1f;
                s.fire.fadeTweens = new UITweener[] { fade };
                // The fire button area has a radius of 20 and drags are limited to a radius of 60.
                // A touch dragged farther than the limit cancels the shot.
                s.fire.collisionButton = UiPart("Button Area").AddComponent<SphereCollider>();
                s.fire.collisionButton.radius = 20f;
                s.fire.collisionLimit = UiPart("Drag Limit").AddComponent<SphereCollider>();
                s.fire.collisionLimit.radius = 60f;

                var stats = new GameObject("Rifle Stats").AddComponent<JESniperWeaponAttackInfo>();
                // Container stats: 10 damage and fire rate 6 (0.1 s pause between shots), a clip
                // of 3 with a 1 s reload, and zoom 3.
                stats.info = new JESniperWeaponAttackInfo.Info { damage = 10f, fireRate = 6f, reload = 1f, clipSize = 3, zoom = 3 };
                stats.gameObject.AddComponent<JESniperWeaponContainer>().baseStats = stats;

                s.gui = UiPart("Sniper GUI").AddComponent<SniperGUIInteraction>();
                s.gui.reloadAnimation = UiPart("Reload", s.gui.gameObject);
                UiPart("Reload Bar", s.gui.reloadAnimation).AddComponent<UISlider>();
                s.gui.reloadButton = UiPart("Reload Button").AddComponent<ButtonClicked>();
                s.gui.bulletSprite = UiPart("Bullet Icon");
                s.gui.emptyBulletSprite = UiPart("Empty Icon");
                s.gui.bulletNbr = UiPart("Bullets").AddComponent<UILabel>();
                s.gui.useBulletTextRepresentation = true;
                s.gui.crosshairSpring = new JESpring();
                s.gui.centerCrosshair = UiPart("Crosshair");

                s.bullets = new GameObject("Rifle Bullets").AddComponent<SniperTravelBullet>();
                var rifle = new GameObject("Rifle");
                var w = rifle.AddComponent<Weapon>();
                w.muzzleEffect = new GameObject("Muzzle Flash");
                w.muzzleEffect.SetActive(false);
                w.muzzleFollowCamEffect = new GameObject("Follow Flash");
                w.muzzleFollowCamEffect.SetActive(false);
                w.muzzlePosition = new GameObject("Muzzle");
                w.muzzlePosition.transform.position = new Vector3(0.2f, -0.3f, 1f);
                // The weapon callback runs before the SniperWeapon is added, so fire mode and
                // pellet count are set before the rifle reads them.
                weapon?.Invoke(w);
                s.rifle = rifle.AddComponent<SniperWeapon>();
                s.rifle.guiInteraction = s.gui;
                s.rifle.bulletCode = s.bullets;
                s.rifle.chargeMode = SniperWeapon.ChargeSetting.AimUpOnly;
                s.rifle.aimUp = false; // no power charge: shots deal their plain damage
                s.rifle.extraTrigger = new SniperWeapon.AWeaponTrigger[0];
                s.rifle.vignetteZoomAlpha = new[] { 0.5f, 0.8f };
                // Two zoom levels: 40 degrees at level 0 and 20 at level 1, each with its
                // sensitivity, vignette alpha and spring factor.
                s.rifle.ZoomLevels = new[] { 40f, 20f };
                s.rifle.sensitivity = new[] { 4f, 2f };
                s.rifle.springMovementFactorZoom = new[] { 1f, 1f };
                s.rifle.zoomTransitionSpeed = 30f;
                // The falloff curve is 1 from 0 to 1000 units, so a bullet deals its plain 10
                // damage at any distance a test uses.
                s.rifle.damageDistanceFallOff = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1000f, 1f));

                s.scope = new GameObject("Scope").AddComponent<SniperScope>();
                s.fire.sniperScope = s.gui.sniperScope = s.scope;
                s.scope.guiFireButton = s.fire;
                s.scope.mainCamera = s.scope.scopeCamera = s.camera;
                s.scope.joystickControl = UiPart("Joystick");
                s.scope.joystickControl.AddComponent<UIJoystick>();
                s.scope.JEGUICamera = UiPart("GUI Camera").AddComponent<Camera>();
                var rig = new GameObject("Follow Rig");
                s.scope.bulletFollowCam = new GameObject("Follow Camera").AddComponent<Camera>();
                s.scope.bulletFollowCam.transform.parent = rig.transform;
                // The follow camera's rig starts inactive, so the bullet-follow camera is off
                // until a tracked shot turns it on.
                rig.SetActive(false);
                s.scope.bulletFollowCamStartPosition = new GameObject("Follow Start");
                s.scope.bulletCatchUpCurve = new AnimationCurve();
                s.scope.speedUpCurve = new AnimationCurve();
                s.scope.slowDownCurve = new AnimationCurve();
                s.scope.onEnableAim = s.aimOn = Relay("Aim On");
                s.scope.onDisableAim = s.aimOff = Relay("Aim Off");
                s.scope.onBulletFollowStarted = s.followStarted = Relay("Follow Started");
                s.scope.onBulletFollowEnded = s.followEnded = Relay("Follow Ended");
                // Runs last inside BuildScene, so any extra parts a test adds exist before the
                // level's first frame.
                parts?.Invoke(s);
            });
            PlayerLoop.Frame();
            return s;
        }

        /// <summary>The player's scope button: the scope comes up on the next frame.</summary>
        static void Aim(Sniper s)
        {
            // Setting the click flag stands in for the scope button. The scope comes up during the
            // next frame, and the second frame lets the zoom start.
            s.scope.enableAimClick = true;
            PlayerLoop.Run(2);
        }

        /// <summary>A touch on the fire button held for a frame and let go, then the fire pause.</summary>
        static void Shoot(Sniper s)
        {
            // The press and the release both land on the fire button at the same screen point, so
            // no drag is seen. The six frames after release cover the 0.1 s fire pause before the
            // next shot.
            UICamera.Press(s.button.gameObject, true, new Vector2(100f, 100f));
            PlayerLoop.Frame();
            UICamera.Press(s.button.gameObject, false, new Vector2(100f, 100f));
            PlayerLoop.Run(6);
        }

        /// <summary>A zombie standing on the line of fire z units out, its body collider on it.</summary>
        static HealthBase Zombie(string name, float z, float radius = 1f, Action<GameObject> parts = null)
        {
            HealthBase health = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                // The zombie stands on the z axis, the line of the unmoved main camera's aim, so a
                // straight shot reaches it.
                go.transform.position = new Vector3(0f, 0f, z);
                health = go.AddComponent<HealthBase>();
                go.AddComponent<JETDUnit>().TargetType = (int)Globals.TargetType.Infantry;
                go.AddComponent<SphereCollider>().radius = radius;
                parts?.Invoke(go);
            });
            return health;
        }

        static JEMaterial Flesh(GameObject go)
        {
            // Marks the object's surface as flesh. Impacts on it use the flesh material manager's
            // stopping power and effects.
            var surface = go.AddComponent<JEMaterial>();
            surface.material = JEMaterialManager.MaterialType.Flesh;
            return surface;
        }

        static int Active(string name)
        {
            // Unity's FindObjectsOfType skips inactive objects, so this counts only active objects
            // with that exact name.
            return Object.FindObjectsOfType<Transform>().Count(t => t.name == name);
        }

        [Fact]
        public void FireButtonTurnsMouseAndTouchIntoAShotAndADragPastItsLimitCancelsIt()
        {
            var s = Scene();
            Aim(s);
            // Mouse button 0 works as a press on the fire button. The shot goes out only after
            // release and the pause frames, so no shot is counted while the button is held.
            Input.SetMouseButton(0, true);
            PlayerLoop.Frame();
            Assert.True(s.fire.isPushed);
            Assert.Equal(0, GlobalStatistics.AllSniperShotsFired);
            Input.SetMouseButton(0, false);
            PlayerLoop.Run(6);
            Assert.False(s.fire.isPushed);
            Assert.Equal(1, GlobalStatistics.AllSniperShotsFired);

            UICamera.Press(s.button.gameObject, true, new Vector2(100f, 100f));
            PlayerLoop.Frame();
            // Drags 70 units from the press point, beyond the drag limit radius of 60. The fade
            // tween finishes, and releasing at the dragged point fires nothing, so the count stays
            // at 1.
            UICamera.Drag(s.button.gameObject, new Vector2(70f, 0f));
            PlayerLoop.Run(5);
            Assert.Equal(1f, s.fire.fadeTweens[0].tweenFactor);
            UICamera.Press(s.button.gameObject, false, new Vector2(170f, 100f));
            PlayerLoop.Run(2);

            Assert.Equal(1, GlobalStatistics.AllSniperShotsFired);
        }

        [Fact]
        public void ScopeComesUpZoomsInHoldsBreathAndFiresOnRelease()
        {
            var s = Scene();
            // The first frame is expected to fire the aim-off relay and not the aim-on one.
            Assert.True(s.aimOff.triggered);
            Assert.False(s.aimOn.triggered);
            // Zoom level 1 aims for 20 degrees. Two frames after aiming, the transition is
            // expected to have moved the view only from 40 to 38.
            s.rifle.currentZoomLevel = 1;

            Aim(s);
            Assert.True(s.scope.enableAim && s.aimOn.triggered);
            Assert.Equal(38f, s.camera.fieldOfView, 3);

            // Holding the fire button for three frames starts breath-holding, with the breath
            // modifier partway between 0.1 and 0.9, and no shot yet.
            UICamera.Press(s.button.gameObject, true, Vector2.zero);
            PlayerLoop.Run(3);
            Assert.True(s.scope.holdBreath);
            Assert.InRange(s.scope.breathInOutModifier, 0.1f, 0.9f);
            Assert.Equal(0, GlobalStatistics.AllSniperShotsFired);

            // Release fires one shot and ends breath-holding. 60 more frames let the field of view
            // settle at level 1's 20 degrees.
            UICamera.Press(s.button.gameObject, false, Vector2.zero);
            PlayerLoop.Frame();
            Assert.Equal(1, GlobalStatistics.AllSniperShotsFired);
            Assert.False(s.scope.holdBreath);
            PlayerLoop.Run(60);
            Assert.Equal(20f, s.camera.fieldOfView, 3);
        }

        [Fact]
        public void AutomaticWeaponFiresWhileHeldUntilItsClipIsEmpty()
        {
            // Held for 15 frames in automatic mode, the rifle fires all 3 rounds of its clip,
            // which then runs one reload.
            var s = Scene(w => w.fireMode = Weapon.FireType.Automatic);
            Aim(s);
            UICamera.Press(s.button.gameObject, true, Vector2.zero);
            PlayerLoop.Run(15);

            Assert.Equal(3, GlobalStatistics.AllSniperShotsFired);
            Assert.Equal(1, GlobalStatistics.Reloads);
        }

        [Fact]
        public void VolleySendsEveryPelletWithItsDamageFlashesAndKicksTheAimUp()
        {
            // Three pellets per shot each count as one fired shot. The zombie's radius of 3
            // catches all of them: 3 × 10 = 30 damage, so 100 leaves 70.
            var s = Scene(w => w.bulletsFiredPerShot = 3);
            HealthBase zombie = Zombie("zombie", 20f, 3f);
            Aim(s);
            float pitch = s.camera.transform.forward.y;

            Shoot(s);

            Assert.Equal(70f, zombie.CurrentHealth, 3);
            Assert.Equal(3, GlobalStatistics.AllSniperShotsFired);
            // Only one muzzle flash object is active for a three-pellet volley. The camera's
            // forward vector points higher after the shot, which is the kick.
            Assert.Equal(1, Active("Muzzle Flash"));
            Assert.True(s.camera.transform.forward.y > pitch);
        }

        [Fact]
        public void HeadshotKillsWithCriticalAndKillShotAndPiercesTheFleshIntoTheNext()
        {
            var s = Scene();
            var blood = new GameObject("Blood");
            blood.SetActive(false);
            // The flesh material manager spawns a blood object per impact and gives flesh a
            // stopping power of 50. Its prefab starts inactive, so only spawned copies are counted
            // as active.
            Make<JEMaterialManager>("Flesh Hits", m =>
            {
                m.material = JEMaterialManager.MaterialType.Flesh;
                m.stoppingPower = 50f;
                m.particleEffects = new List<GameObject> { blood };
                m.bulletDecals = new List<GameObject>();
                m.bulletHitSounds = new List<JESoundClip>();
            });
            JEMaterial surface = null;
            HealthBase first = Zombie("first", 20f, 1f, go =>
            {
                // The body collider is moved 3 units down, off the line of fire. Only the head
                // collider at the unit's center is hit, and that counts as a headshot.
                go.GetComponent<SphereCollider>().center = new Vector3(0f, -3f, 0f);
                go.GetComponent<JETDUnit>().baseHealth = 80f;
                surface = Flesh(go);
                surface.onBulletImpact = Relay("impact");
                var head = new GameObject("Head");
                head.transform.parent = go.transform;
                head.transform.localPosition = Vector3.zero;
                var zones = go.AddComponent<JETDUnitDamageLocations>();
                zones.locations.Add(new JETDUnitDamageLocations.Location { place = head, damageType = Globals.DamageType.Headshot, collider = head.AddComponent<SphereCollider>() });
            });
            HealthBase second = Zombie("second", 40f, 1f, go => Flesh(go));
            // Forces a critical hit with a multiplier of exactly 2 and makes the shot a kill shot.
            // The first zombie must die even though it has 80 base health.
            s.scope.nextHitCritical = true;
            s.scope.criticalStrikeMin = s.scope.criticalStrikeMax = 2f;
            s.scope.killShot = true;
            Aim(s);
            // Counts the headshot death descriptors already recorded, so the assertion can expect
            // exactly one more after this kill.
            int headshots = GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.None, Globals.TargetExactType.None, Globals.DamageType.Headshot, true).Count;

            Shoot(s);
            // Extra frames let the bullet travel past the first zombie and reach the second at z
            // 40.
            PlayerLoop.Run(5);

            Assert.True(first.IsDead);
            Assert.Equal(headshots + 1, GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.None, Globals.TargetExactType.None, Globals.DamageType.Headshot, true).Count);
            Assert.True(surface.onBulletImpact.triggered);
            // One blood effect per flesh impact, on the first and on the second zombie. The second
            // is left at 60 after the bullet has passed through the first.
            Assert.Equal(2, Active("Blood"));
            Assert.Equal(60f, second.CurrentHealth, 3);
        }

        [Fact]
        public void KillCamSlowsTimeWhileTheBulletFliesAndRestoresItAfterTheHit()
        {
            var s = Scene();
            HealthBase zombie = Zombie("zombie", 9f);
            Aim(s);
            // Tracking is enabled after aiming, so only the shot itself starts the kill cam.
            SniperTravelBullet.allowBulletTracking = true;

            Shoot(s);
            // As soon as a tracked shot leaves, time is slowed to 0.01 and the game camera is
            // disabled for the follow camera.
            Assert.True(s.followStarted.triggered);
            Assert.Equal(0.01f, Time.timeScale);
            Assert.False(JECameraManager.GameCamera.enabled);
            // 30 frames later the bullet has hit the zombie 9 units away, dealing 10 damage, and
            // time runs at 0.25 during the hold on the hit.
            PlayerLoop.Run(30);
            Assert.Equal(90f, zombie.CurrentHealth, 3);
            Assert.Equal(0.25f, Time.timeScale);

            // After 90 more frames the follow has ended, time is back to normal and the game
            // camera is enabled again.
            PlayerLoop.Run(90);
            Assert.True(s.followEnded.triggered);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(JECameraManager.GameCamera.enabled);
        }

        [Theory]
        [InlineData(1, 4f)]
        [InlineData(3, 11f)]
        public void KillCamHoldsOnTheHitOnceForAPointBlankShotOrAVolley(int pellets, float distance)
        {
            // Either a single pellet at point-blank 4 units or a three-pellet volley at 11 units.
            // In both cases the hold on the hit must happen only once, so time stays at 1 for the
            // extra 60 frames.
            var s = Scene(w => w.bulletsFiredPerShot = pellets);
            Zombie("zombie", distance, 3f);
            Aim(s);
            SniperTravelBullet.allowBulletTracking = true;

            Shoot(s);
            PlayerLoop.Run(30);
            Assert.Equal(0.25f, Time.timeScale);
            PlayerLoop.Run(90);
            Assert.Equal(1f, Time.timeScale);
            PlayerLoop.Run(60);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void ABulletPiercingTwoCountedTargetsCountsOneHit()
        {
            var s = Scene();
            // Both zombies carry SniperCountHit and stand on the same line. One bullet passing
            // through both must raise the hit total by one, not two.
            Zombie("first", 20f, 1f, go => go.AddComponent<SniperCountHit>());
            Zombie("second", 40f, 1f, go => go.AddComponent<SniperCountHit>());
            Aim(s);

            Shoot(s);
            PlayerLoop.Run(5);

            Assert.Equal(1, GlobalStatistics.TotalHits);
        }

        [Fact]
        public void ForcedReloadRefillsTheClipOverItsTimeWhileTheHudFollowsAndAFullClipStays()
        {
            var s = Scene();
            Aim(s);
            Assert.Equal("3", s.gui.bulletNbr.text);
            // R with a full clip of 3 does nothing: no reload is counted and none starts.
            Input.PressKey(KeyCode.R);
            PlayerLoop.Run(2);
            Assert.Equal(0, GlobalStatistics.Reloads);
            Assert.False(s.gui.IsReloading);

            Shoot(s);
            Assert.Equal("2", s.gui.bulletNbr.text);
            // After one shot the clip holds 2, and R starts a reload. 15 frames into the
            // one-second reload, the bar is partway and the crosshair hidden. The label still
            // shows 2, because rounds are added only when the reload ends.
            Input.PressKey(KeyCode.R);
            PlayerLoop.Run(15);
            Assert.Equal(1, GlobalStatistics.Reloads);
            Assert.True(s.gui.reloadAnimation.activeSelf);
            Assert.InRange(s.gui.reloadAnimation.GetComponentInChildren<UISlider>().value, 0.3f, 0.7f);
            Assert.False(s.gui.centerCrosshair.activeSelf);
            Assert.Equal("2", s.gui.bulletNbr.text);

            // 20 more frames complete the reload. The label shows the full 3, the crosshair
            // returns, and the reload count stays at 1.
            PlayerLoop.Run(20);
            Assert.False(s.gui.IsReloading);
            Assert.Equal("3", s.gui.bulletNbr.text);
            Assert.True(s.gui.centerCrosshair.activeSelf);
            Assert.Equal(1, GlobalStatistics.Reloads);
        }

        /// <summary>An item button of the HUD with its count label and binder, in the scope's item lists as the level's item bar fills them.</summary>
        static ButtonClicked ItemButton(Sniper s, GlobalStatistics.JEItem item, SniperTravelBullet bullet, out UILabel count, out JEGUIItemBinder binder)
        {
            // Adds one entry to each of the scope's five item lists. Calling this keeps them at
            // the same length, so index i in every list refers to the same item.
            var button = UiPart("Item").AddComponent<ButtonClicked>();
            count = UiPart("Item Count").AddComponent<UILabel>();
            binder = UiPart("Item Binder").AddComponent<JEGUIItemBinder>();
            binder.onConsumed = Relay("consumed");
            binder.onEmpty = Relay("empty");
            s.scope.itemsBound.Add(item);
            s.scope.bulletCodes.Add(bullet);
            s.scope.itemNbrLabel.Add(count);
            s.scope.itemButtonSelection.Add(button);
            s.scope.guiItemBinder.Add(binder);
            return button;
        }

        [Fact]
        public void SpecialAmmoIsSpentPerShotUntilItRunsOutAndItsCountFollows()
        {
            ButtonClicked button = null, grenadeButton = null;
            UILabel count = null;
            JEGUIItemBinder binder = null, grenadeBinder = null;
            GameObject round = null, blast = null;
            var s = Scene(parts: p =>
            {
                round = new GameObject("Explosive Round");
                round.SetActive(false);
                var explosive = new GameObject("Explosive Bullets").AddComponent<SniperTravelBullet>();
                explosive.bulletPrefab = round;
                // The ammo item has 2 rounds on the level and fires through the explosive bullet
                // code, whose round prefab is inactive, so only fired rounds count as active.
                button = ItemButton(p, new GlobalStatistics.JEItem { usage = GlobalStatistics.JEItem.UsageForm.Ammo, itemsOnLevel = 2 }, explosive, out count, out binder);
                var grenade = new GameObject("Grenade").AddComponent<JEConsumeItem>();
                grenade.effect = blast = new GameObject("Blast");
                blast.SetActive(false);
                // The grenade is a consumable with one use. Its button is registered with the same
                // explosive bullet code, but clicking it consumes the item, not ammo.
                grenadeButton = ItemButton(p, new GlobalStatistics.JEItem { usage = GlobalStatistics.JEItem.UsageForm.Consume, itemsOnLevel = 1, throwItem = grenade.gameObject }, explosive, out UILabel grenades, out grenadeBinder);
            });
            Aim(s);
            Assert.Equal("2", count.text);

            // Using the only grenade shows its blast and fires both consumed and empty on its
            // binder.
            UICamera.Click(grenadeButton.gameObject);
            Assert.True(blast.activeSelf);
            Assert.True(grenadeBinder.onConsumed.triggered && grenadeBinder.onEmpty.triggered);
            // Selects the explosive ammo. Each shot spends one round, so the label goes 2, 1, 0
            // and the binder reports empty.
            UICamera.Click(button.gameObject);
            Shoot(s);
            Assert.Equal("1", count.text);
            Shoot(s);
            Assert.Equal("0", count.text);
            Assert.True(binder.onEmpty.triggered);
            // With the special ammo used up, the third shot goes out as a normal bullet. That
            // gives 3 shots: 2 explosive rounds and 1 plain bullet active.
            Shoot(s);

            Assert.Equal(3, GlobalStatistics.AllSniperShotsFired);
            Assert.Equal(2, Active("Explosive Round"));
            Assert.Equal(1, Active("Bullet"));
        }

        /// <summary>A weapon add-on of another kind than the zoom switch; it does nothing.</summary>
        public class Lamp : SniperWeapon.AWeaponTrigger
        {
            /// <summary>
            /// Every hook is empty; the class only occupies a slot in the trigger array.
            /// </summary>
            public override void WeaponFired(bool followCam) { }
            public override void WeaponReloadStarted() { }
            public override void WeaponReloadEnded() { }
            public override void FireButtonPressed() { }
            public override void FireButtonReleased() { }
            public override void WeaponActive() { }
            public override void WeaponInActive() { }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ZoomSliderPushedUpSwitchesToTouchZoomAndBackToZeroSwitchesOut(bool lampToo)
        {
            UISlider slider = null;
            UILabel label = null;
            var s = Scene(parts: p =>
            {
                // Three zoom levels, at 40, 30 and 20 degrees, with matching sensitivities of 4, 3
                // and 2.
                p.rifle.ZoomLevels = new[] { 40f, 30f, 20f };
                p.rifle.sensitivity = new[] { 4f, 3f, 2f };
                p.rifle.vignetteZoomAlpha = p.rifle.springMovementFactorZoom = new[] { 1f, 1f, 1f };
                p.rifle.touchZoomSlider = slider = UiPart("Zoom Slider").AddComponent<UISlider>();
                slider.value = 0f;
                p.rifle.touchZoomJoystick = UiPart("Zoom Stick").AddComponent<UIJoystick>();
                p.rifle.zoomTextLabel = label = UiPart("Zoom").AddComponent<UILabel>();
                // The handgun trigger is the zoom switch. In the lamp case another trigger is put
                // before it, so the switch is not the first entry of the array.
                p.rifle.extraTrigger = new SniperWeapon.AWeaponTrigger[] { UiPart("Zoom Switch").AddComponent<JEWeaponHandgunTriggers>() };
                if (lampToo) p.rifle.extraTrigger = p.rifle.extraTrigger.Prepend(UiPart("Lamp").AddComponent<Lamp>()).ToArray();
            });
            Aim(s);
            // At the widest level the label shows 40 / 40 as "x1.0".
            Assert.Equal("x1.0", label.text);

            // Pushing the slider halfway switches to touch zoom at the middle level. Sensitivity
            // becomes 3, and 40 / 30 ≈ 1.33 shows as "x1.3".
            slider.value = 0.5f;
            PlayerLoop.Run(2);
            Assert.True(s.rifle.enableTouchZoom);
            Assert.Equal(3f, SniperMouse.Singleton.sensitivty);
            Assert.Equal("x1.3", label.text);
            // A full slider selects the last level: sensitivity 2, a field of view of 20 after the
            // transition frames, and 40 / 20 shown as "x2".
            slider.value = 1f;
            PlayerLoop.Run(30);
            Assert.Equal(2f, SniperMouse.Singleton.sensitivty);
            Assert.Equal("x2", label.text);
            Assert.Equal(20f, s.camera.fieldOfView, 3);

            // Moving the slider back to zero leaves touch zoom, restores the "x1.0" label and
            // hides the zoom joystick.
            slider.value = 0f;
            PlayerLoop.Run(2);
            Assert.False(s.rifle.enableTouchZoom);
            Assert.Equal("x1.0", label.text);
            Assert.False(s.rifle.touchZoomJoystick.gameObject.activeSelf);
        }
    }
}
