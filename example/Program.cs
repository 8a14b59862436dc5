// The start: plays Unity's part. It registers the level scenes (built in code, since scenes are not
// shipped), loads them, runs the player loop, moves and presses like a player and prints what the
// game's own code did. It holds no game logic.
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.System.Level;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Drives a scripted play session from start to finish. Main registers two builder methods with
/// PlayerLoop, loads the level, and steps frames until the spawn system reports completion or
/// MaxFrames runs out. During the wave it reacts to game state: it buys a hut through the builder
/// menu, then saves the level record, loads the sniper scene and plays it through PlaySniper before
/// pressing quit. BuildLevel and BuildSniper create every object and set every field a saved scene
/// would hold, using Go, Unit and Ui as shorthands. The statics that Main reads are taken only
/// after the load and a frame, and the exit code is 0 only if PlayerLoop.errors stays empty.
/// </summary>
public static class Program
{
    /// <summary>
    /// Caps the wave loop so it ends even if the wave never completes; the summary then prints NOT
    /// completed.
    /// </summary>
    const int MaxFrames = 3000;
    /// <summary>
    /// These indices tie the level relation data and the zombie's unitType to the kill look-ups in
    /// Main; JETagManager.GetItem returns null for an index it never read, and Main reads .item
    /// from the result.
    /// </summary>
    static readonly JETag.JETagSimple LevelTag = new JETag.JETagSimple { idx = 1001 }, Walker = new JETag.JETagSimple { idx = 2001 };
    /// <summary>
    /// Used both as the hut level's cost and as the action points each zombie grants on death, so
    /// the first kill pays for the hut.
    /// </summary>
    const int HutCost = 5;

    public static int Main()
    {
        PlayerLoop.Reset();
        PlayerLoop.RegisterScene("Level", BuildLevel);
        PlayerLoop.RegisterScene("Sniper", BuildSniper);
        PlayerLoop.LoadScene("Level");
        // The first frame runs before CurrentLevel and the singletons below are read, so the
        // loaded scene's scripts have had a chance to set them.
        PlayerLoop.Frame();
        JELevelData level = GlobalStatistics.CurrentLevel;
        Console.WriteLine("Loaded '" + level.name + "', level tag " + LevelTag.idx + " ('" + JETagManager.GetItem(LevelTag.idx).item + "' in the tags file).");
        Console.WriteLine("Record found: " + Record(level));

        // Stays null until the builder menu places a hut; the null check in the loop makes the
        // purchase happen at most once.
        JETDDefenderSpawn hut = null;
        HealthBase player = SniperHealth.Current.healthBase;
        JETDSpawnSystem system = JETDSpawnSystem.ActiveMainSystem;
        // Coins and the saved Walker kill count are baselines compared with their end values in
        // the summary; the other counters only count what the loop observed.
        int coins = GlobalStatistics.AllaMynt, kills = JEDamageGroup.KillsOfType(Walker), spawned = 0, killed = 0, reached = 0, frame = 0, troopKills = 0;
        // Zombies already announced; FindObjectsOfType returns every live zombie each frame, and
        // HashSet.Add returning false keeps each one to a single message.
        var walking = new HashSet<JETDUnit>();
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Completed is tested first, so frame is not incremented on the exit that completion
        // causes; if the limit is hit instead, the test that fails at 3000 still increments, and
        // the summary reports 3001 frames.
        while (!system.Completed && frame++ < MaxFrames)
        {
            // A player's frames take their time, and the hut keeps its target list by the wall clock.
            while (clock.Elapsed.TotalSeconds < frame * PlayerLoop.frameDuration) System.Threading.Thread.Sleep(1);
            // Health is read before the frame so that a drop during Frame can be attributed to a
            // zombie reaching the base.
            float health = player.CurrentHealth;
            PlayerLoop.Frame();
            // The prefix uses game time after the step, so every message of this frame carries the
            // same timestamp.
            string at = "  " + Time.time.ToString("F1") + " s: ";
            // A unit that becomes inactive or dies is forgotten, so if the same object later walks
            // alive again it is announced as a new spawn.
            walking.RemoveWhere(u => !u.gameObject.activeInHierarchy || u.GetHealth().IsDead);
            foreach (JETDUnit u in Object.FindObjectsOfType<JETDUnit>())
                if (u.exactType == Globals.TargetExactType.Zombie && !u.GetHealth().IsDead && walking.Add(u))
                    Console.WriteLine(at + "zombie " + ++spawned + " walks the lane from " + u.transform.position + ".");
            // The count of recorded zombie deaths is cumulative; killed jumps to the new total, so
            // one message can cover several kills made in the same frame.
            int dead = GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.None, Globals.TargetExactType.Zombie, Globals.DamageType.None, true).Count;
            if (dead > killed) Console.WriteLine(at + "zombies killed: " + (killed = dead) + "; coins " + GlobalStatistics.AllaMynt + ".");
            // A single subscriber means only the hut has hooked the event so far; adding the
            // host's handler raises the count to two, so it is never added twice to the same
            // troop.
            foreach (JETDUnitAttack a in Object.FindObjectsOfType<JETDUnitAttack>()) // a troop reports its kills to its hut; the host listens too
                if (a.OnTargetKilled != null && a.OnTargetKilled.GetInvocationList().Length == 1) a.OnTargetKilled += u => Console.WriteLine("  " + Time.time.ToString("F1") + " s: a defender killed a zombie (" + ++troopKills + ").");
            // Several hits landing in one frame still count as one reach, because only the drop
            // across the frame is compared.
            if (player.CurrentHealth < health) Console.WriteLine(at + "a zombie reached the base (" + ++reached + "); its health is " + player.CurrentHealth + ".");
            // With each zombie granting HutCost points, the first kill makes this true; the hut
            // null check stops a second purchase.
            if (hut == null && JEBuilderActionPointManager.CurrentActionPoints >= HutCost)
            {
                // The kill paid the action points for a hut: the player picks it in the builder menu and presses Done.
                JEBuilderMenu menu = Object.FindObjectOfType<JEBuilderMenu>();
                // objects[0] is the hut entry added at the end of BuildLevel.
                GameObject entry = menu.objects[0].select.gameObject;
                // A press and release on the same object at screen centre acts as a tap on the
                // entry; the frame after lets the menu react before Done is clicked.
                UICamera.Press(entry, true, new Vector2(Screen.width / 2f, Screen.height / 2f));
                UICamera.Press(entry, false, new Vector2(Screen.width / 2f, Screen.height / 2f));
                PlayerLoop.Frame();
                UICamera.Click(menu.done.gameObject);
                PlayerLoop.Frame();
                // Looked up only after the frame that follows Done; the spawner sits on the
                // Barracks child, which the hut level switches on.
                hut = Object.FindObjectOfType<JETDDefenderSpawn>();
                Console.WriteLine(at + "the builder menu built a defender hut at " + hut.transform.position + "; action points left: " + JEBuilderActionPointManager.CurrentActionPoints + ".");
            }
        }
        // Sums the damage of every troop attack component still present at the end of the wave.
        float troops = Object.FindObjectsOfType<JETDUnitAttack>().Sum(a => a.totalDamage);
        Console.WriteLine("Wave " + (system.Completed ? "completed" : "NOT completed") + " after " + frame + " frames: " + spawned + " zombies spawned, " + killed + " killed, " + reached + " reached the base.");
        Console.WriteLine("The turret hits for " + Object.FindObjectOfType<Turret>().totalDamage + " a shot; the hut sent out " + hut.spawned + " troops, who dealt " + troops + " damage.");
        // Turret kills are derived rather than counted: 6 zombie deaths with 2 reported by troops
        // gives the turret 4.
        Console.WriteLine("Kills: the turret " + (killed - troopKills) + ", the hut's troops " + troopKills + ".");
        Console.WriteLine("Coins " + coins + " -> " + GlobalStatistics.AllaMynt + " (" + level.CoinsCollected + " this level); base health " + player.MaxHealth + " -> " + player.CurrentHealth + ".");
        Console.WriteLine("Kills saved for '" + JETagManager.GetItem(Walker.idx).item + "': " + kills + " -> " + JEDamageGroup.KillsOfType(Walker) + ".");

        // No script holds the level's end screen, so the host records the end as such a screen would.
        level.LevelCompleted = true;
        // The wave's kill count is written as the current high score before WriteAllData persists
        // the record.
        level.currentHighScore = killed;
        level.WriteAllData(true);
        // The record is read through a new JELevelData built from the level name, not through the
        // object just written, so the printout shows what was saved.
        Console.WriteLine("Record saved: " + Record(new JELevelData(level.name, null)));

        // The print after the load checks whether the store controller and ad system created in
        // the level scene still exist.
        PlayerLoop.LoadScene("Sniper");
        Console.WriteLine("Loaded '" + Application.loadedLevelName + "'; kept through the load: store controller " + (JESniperStoreController.Current != null) + ", ad system " + (JEVungleAds.adSystem != null) + ".");
        PlaySniper();

        // OnClick activates the inactive Quit object that carries JEApplicationQuit; one frame
        // then lets it run before quitRequested is read.
        GameObject.Find("Quit Button").GetComponent<EnableDisableButton>().OnClick();
        PlayerLoop.Frame();
        Console.WriteLine(Application.quitRequested ? "Quit." : "Still running.");
        foreach (Exception e in PlayerLoop.errors) Console.WriteLine("Script error: " + e);
        // Any script error caught by PlayerLoop during the run turns the exit code to 1.
        return PlayerLoop.errors.Count == 0 ? 0 : 1;
    }

    /// <summary>
    /// Formats the saved fields of a level record on one line for the before and after prints.
    /// </summary>
    static string Record(JELevelData d) =>
        "completed " + d.LevelCompleted + ", best score " + d.bestHighScore + ", best time " + d.bestCompletionTime + " s, retries " + d.Retries + ".";

    /// <summary>
    /// Parents first, then sets the world position to (x, 0, z), and sets the active state last;
    /// inactive objects serve as prefabs to instantiate or as parts switched on later.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null, float x = 0f, float z = 0f, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent.transform;
        go.transform.position = new Vector3(x, 0f, z);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Gives the object a JETDUnit with its target type, exact type and base health, plus a
    /// HealthBase; callers add movement, paths or attacks.
    /// </summary>
    static JETDUnit Unit(GameObject go, Globals.TargetType type, Globals.TargetExactType exact, float health)
    {
        var unit = go.AddComponent<JETDUnit>();
        unit.TargetType = (int)type;
        unit.exactType = exact;
        unit.baseHealth = health;
        go.AddComponent<HealthBase>();
        return unit;
    }

    /// <summary>
    /// Builds the tower-defence level in code: the managers, a top-down camera, the board, the base
    /// and the lane, two zombie kinds and their wave, the turret, the hut prefab with its soldier,
    /// and the builder wheel and menu.
    /// </summary>
    static void BuildLevel()
    {
        Go("Level Loader").AddComponent<JELevelLoader>();
        Go("Game").AddComponent<JESniperAdditiveGameLoading>();
        Go("Levels").AddComponent<JELevelList>().levels.Add(new JELevelData.JELevelRelationData { title = "Farm", levelName = "Level", tagName = LevelTag });
        Go("Tags").AddComponent<JETagManager>();
        Go("Store").AddComponent<JESniperStoreController>();
        Go("Ads").AddComponent<JEVungleAds>();
        // The camera sits over (13, 9) and is raised 20 units, then turned 90 degrees to look
        // straight down on the board.
        var camera = Go("Main Camera", null, 13f, 9f).AddComponent<Camera>();
        camera.transform.position += new Vector3(0f, 20f, 0f);
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        camera.gameObject.AddComponent<JESwitchCamera>();
        Go("Cameras").AddComponent<JECameraManager>().gameCamera = camera;
        Go("Dialogs").AddComponent<JEModalDialogManager>();
        Go("Preferences").AddComponent<JETDUnitPreferenceManager>().coinFactor = 1.5f;
        var tiles = Go("Tiles").AddComponent<Tiles>();
        tiles.gameBoardSizeX = tiles.gameBoardSizeY = 16;
        // Rows 0 to 2 of all 16 columns give 48 path squares, each placed at its grid cell's world
        // position.
        for (int x = 0; x < 16; x++)
            for (int y = 0; y < 3; y++)
                tiles.pathSquareList.Add(new Tiles.Square(x, y) { position = TileSelector.GridPositionToWorldPosition(x, y) }); // the ground troops walk on
        GameObject home = Go("Base");
        home.AddComponent<HealthBase>().MaxHealth = 20f;
        home.AddComponent<SniperHealth>();
        var lane = Go("Lane").AddComponent<JETDPath>();
        // The three lane nodes lie at z = 3, at x = 1, 9 and 19.
        foreach (float x in new[] { 1f, 9f, 19f })
            lane.nodes.Add(Go("Node", lane.gameObject, x, 3f).AddComponent<JETDPathNode>());
        // The zombie stays inactive as a prefab; the spawn group copies it.
        GameObject zombie = Go("Zombie", null, 0f, 0f, false);
        JETDUnit unit = Unit(zombie, Globals.TargetType.Infantry, Globals.TargetExactType.Zombie, 20f);
        unit.baseWalkSpeed = 3f;
        unit.unitType = Walker;
        zombie.AddComponent<GridObject>().ObjectType = Globals.TargetType.Infantry;
        zombie.AddComponent<JETDFindClosestPath>();
        var prefs = zombie.AddComponent<JETDUnitPreferences>();
        prefs.owner = unit;
        prefs.lifesTaken = 3;
        prefs.coinsReceived = 2;
        // Granting HutCost on death is what lets Main afford the hut after one kill.
        prefs.apsRecievedOnDeath = HutCost;
        // The copy is taken after every zombie component is configured, so the runner inherits
        // type, preferences and path finding, and only speed and health change.
        var runner = Object.Instantiate(zombie);
        runner.GetComponent<JETDUnit>().baseWalkSpeed = 6f;
        runner.GetComponent<JETDUnit>().baseHealth = 60f;
        var group = Go("Group").AddComponent<JETDSpawnGroup>();
        // Objects pair with release times by index: four zombies at 0, 1.2, 2.4 and 3.6 s, then
        // runners at 4.8 and 5 s.
        group.paths.Add(new JETDSpawnGroup.PathNode { spawnObjects = { zombie, zombie, zombie, zombie, runner, runner }, releaseTime = { 0f, 1.2f, 2.4f, 3.6f, 4.8f, 5f } });
        var list = new JETDSpawnSystem.SpawnGroupList { path = lane };
        // The group starts 1 s into the wave, on the lane path.
        list.groups.Add(new JETDSpawnSystem.TDSpawnGroupWithTime { group = group, offsetTime = 1f });
        var wave = Go("Wave").AddComponent<JETDSpawnGroupWave>();
        wave.spawnGroupList = new[] { list };
        Go("Spawns").AddComponent<JETDSpawnSystem>().waves = new[] { new JETDSpawnSystem.Wave { wave = wave, additonalOutroTime = 1f } };

        // The head is a child of a tower placed at (7, 7); Go sets its world position, so it too
        // sits at (0, 0, 0).
        GameObject head = Go("Head", Go("Tower", null, 7f, 7f));
        var turret = head.AddComponent<Turret>();
        turret.turretBall = Go("Ball", head).transform;
        turret.animationObject = head;
        head.AddComponent<Animation>();
        // The turret targets Infantry, the type given to the zombies.
        turret.TargetTypes = new[] { Globals.TargetType.Infantry };
        turret.damageGroup = new[] { Go("Shot", head).AddComponent<JEDamageGroup>() };
        turret.damageGroup[0].muzzlePosition = new GameObject[0];
        // A fresh tag object is assigned so that the field is not null.
        turret.damageGroup[0].damageType = new JETag.JETagSimple(); // a serialized field: never null in a saved scene
        turret.fireDelay = 0f;
        turret.turnSpeed = 30f;
        turret.damage = 10f;
        // Sight range 8 with damage 10: a walker with 20 health takes two hits, a runner with 60
        // takes six.
        turret.sightRange = 8f;

        GameObject soldier = Go("Soldier", null, 0f, 0f, false);
        // The soldier is typed Building, unlike the Infantry zombies that its attack targets.
        JETDUnit trooper = Unit(soldier, Globals.TargetType.Building, Globals.TargetExactType.Soldier, 50f);
        trooper.baseWalkSpeed = 5f;
        soldier.AddComponent<GridObject>().ObjectType = Globals.TargetType.Building;
        soldier.AddComponent<JETDFindClosestPath>().ChangeCurrentPath = true;
        trooper.attackSystem = soldier.AddComponent<JETDUnitAttack>();
        trooper.attackSystem.targetTypes = new[] { Globals.TargetType.Infantry };
        // The inactive hut prefab is what the menu entry places; its level data is on the
        // JEBuilderObject below.
        GameObject hutPrefab = Go("Hut", null, 0f, 0f, false);
        hutPrefab.AddComponent<PlacementBase>();
        hutPrefab.AddComponent<MeshRenderer>().material = new Material();
        var builder = hutPrefab.AddComponent<JEBuilderObject>();
        GameObject barracks = Go("Barracks", hutPrefab, 0f, 0f, false); // the part that the hut's first level switches on
        var hut = barracks.AddComponent<JETDDefenderSpawn>();
        hut.rallyPoint = Go("Flag");
        hut.productionSpeed = 1f;
        hut.checkForMovement = true; // the rally point follows the hut to where the menu places it
        // Each hut level group sends out up to two soldiers from the Door, 3 units behind the
        // hut's origin, within range 8.
        hut.levelGroups = new[] { new JETDDefenderSpawn.DefenderGroup { defenderPrefab = new[] { soldier }, maxDefenders = 2, spawnPos = new[] { Go("Door", hutPrefab, 0f, -3f) }, range = 8f } };
        hut.statObject = builder;
        builder.objectDefaultRange = 8f;
        builder.tag = new JETag.JETagSimple();
        builder.buildOnStart = false;
        builder.newBuildingMaterial = new Material();
        builder.upgradeables = new JEBuilderObject.UpgradeAbleObject[] { hut };
        // The single level costs HutCost and activates Barracks, which switches the hut's spawner
        // on once the hut is built.
        builder.levels = new[] { new JEBuilderObject.ObjectLevel { cost = HutCost, title = new JELocalizeString { text = "Hut" }, description = new JELocalizeString(), activate = new[] { barracks }, deactivate = new GameObject[0] } };

        var wheel = Go("Wheel").AddComponent<JEBuilderWheel>();
        wheel.godSkillsContainer = Go("God Skills").AddComponent<JETDBuilding>();
        wheel.godSkillsContainer.buttons.Add(null);
        wheel.main = Go("Wheel Main", wheel.gameObject);
        wheel.sell = Go("Wheel Sell", wheel.gameObject);
        wheel.rallyFollowTarget = Go("Rally Follow").AddComponent<JEFollowTarget>();
        wheel.upgradeButton = Ui<ButtonClicked>("Upgrade");
        wheel.sellButton = Ui<ButtonClicked>("Sell");
        wheel.rallyButton = new ButtonClicked[0];
        wheel.buttonLocations = new[] { Go("Wheel Slot", wheel.gameObject) };
        var menu = Go("Builder Menu").AddComponent<JEBuilderMenu>();
        menu.main = camera;
        menu.rtsControls = Go("RTS").AddComponent<MouseRts>();
        menu.gridDisplay = Go("Grid Display").AddComponent<GridDisplay>();
        menu.selectWheel = wheel;
        menu.moveArrowPrefab = Go("Arrow", null, 0f, 0f, false);
        menu.prefabGridAvailable = Go("Free Square", null, 0f, 0f, false);
        menu.prefabGridUnavailable = Go("Blocked Square", null, 0f, 0f, false);
        menu.prefabGridSelected = Go("Selected Square", null, 0f, 0f, false);
        menu.done = Ui<ButtonClicked>("Done");
        menu.cancel = Ui<ButtonClicked>("Cancel");
        menu.rotate = Ui<ButtonClicked>("Rotate");
        menu.speedUpButton = Ui<ButtonClicked>("Speed Up");
        menu.fastForwardModal = Go("Fast Forward", null, 0f, 0f, false).AddComponent<JEModalDialog>();
        menu.followTargetCancel = Go("Cancel Follows").AddComponent<JEFollowTarget>();
        menu.followTargetDone = Go("Done Follows").AddComponent<JEFollowTarget>();
        menu.doneEnabled = Go("Done On");
        menu.doneDisabled = Go("Done Off");
        menu.rangeObjects = new[] { new JEBuilderMenu.JETDTowerRange { endRange = 100f, exactRange = 10f, circleObject = Go("Range Circle", null, 0f, 0f, false) } };
        // The hut entry is the only menu object, so Main's objects[0] refers to it.
        var entry = Ui<JEBuilderMenuObject>("Hut Entry");
        entry.select = entry.gameObject.AddComponent<ButtonClicked>();
        entry.buildObjectPrefab = hutPrefab;
        menu.objects.Add(entry);
    }

    /// <summary>A part of the interface, far below the shooting range.</summary>
    static T Ui<T>(string name, GameObject parent = null) where T : Component => Go(name, parent, 0f, -500f).AddComponent<T>();

    /// <summary>
    /// Builds the sniper scene: cameras, the fire control, a rifle with three zoom steps, the
    /// scope, a target zombie with a collider at (2, 10), and a quit button that activates a
    /// quitting object.
    /// </summary>
    static void BuildSniper()
    {
        var camera = Go("Main Camera").AddComponent<Camera>();
        camera.gameObject.AddComponent<SniperMouse>();
        var cameras = Go("Cameras").AddComponent<JECameraManager>();
        cameras.gameCamera = camera;
        // The same camera becomes the manager's UI camera and UICamera.currentCamera.
        cameras.uiCamera = UICamera.currentCamera = Ui<Camera>("UI Camera");
        Go("Player").AddComponent<SniperHealth>().vignette = Ui<UIWidget>("Vignette");

        var fire = Ui<SniperFireController>("Fire");
        fire.buttonClicked = Ui<ButtonClicked>("Fire Button", fire.gameObject);
        fire.activationObjects = new GameObject[0];
        fire.activationTweens = fire.fadeTweens = new UITweener[0];
        fire.collisionButton = Ui<SphereCollider>("Button Area");
        fire.collisionButton.radius = 20f;
        fire.collisionLimit = Ui<SphereCollider>("Drag Limit");
        fire.collisionLimit.radius = 60f;
        var stats = Go("Rifle Stats").AddComponent<JESniperWeaponAttackInfo>();
        // Three rounds a clip, 25 damage a shot: one hit kills the 20-health target zombie.
        stats.info = new JESniperWeaponAttackInfo.Info { damage = 25f, fireRate = 6f, reload = 1f, clipSize = 3, zoom = 3 };
        stats.gameObject.AddComponent<JESniperWeaponContainer>().baseStats = stats;
        var gui = Ui<SniperGUIInteraction>("Sniper GUI");
        gui.reloadAnimation = Go("Reload", gui.gameObject, 0f, -500f);
        Ui<UISlider>("Reload Bar", gui.reloadAnimation);
        gui.reloadButton = Ui<ButtonClicked>("Reload Button");
        gui.bulletNbr = Ui<UILabel>("Bullets");
        gui.useBulletTextRepresentation = true;
        gui.bulletSprite = Go("Bullet Icon", null, 0f, -500f);
        gui.emptyBulletSprite = Go("Empty Icon", null, 0f, -500f);
        var weapon = Go("Rifle").AddComponent<Weapon>();
        weapon.muzzleEffect = weapon.muzzleFollowCamEffect = Go("Muzzle Flash", null, 0f, 0f, false);
        weapon.muzzlePosition = Go("Muzzle");
        var rifle = weapon.gameObject.AddComponent<SniperWeapon>();
        rifle.guiInteraction = gui;
        rifle.bulletCode = Go("Rifle Bullets").AddComponent<SniperTravelBullet>();
        rifle.extraTrigger = new SniperWeapon.AWeaponTrigger[] { Ui<JEWeaponHandgunTriggers>("Zoom Switch") };
        rifle.touchZoomSlider = Ui<UISlider>("Zoom Slider");
        // The slider starts at 0; PlaySniper later pushes it to 1.
        rifle.touchZoomSlider.value = 0f;
        rifle.touchZoomJoystick = Ui<UIJoystick>("Zoom Stick");
        rifle.zoomTextLabel = Ui<UILabel>("Zoom Label");
        rifle.ZoomLevels = new[] { 40f, 30f, 20f };
        rifle.sensitivity = new[] { 4f, 3f, 2f };
        rifle.vignetteZoomAlpha = new[] { 0.5f, 0.65f, 0.8f };
        var scope = Go("Scope").AddComponent<SniperScope>();
        fire.sniperScope = gui.sniperScope = scope;
        scope.guiFireButton = fire;
        scope.mainCamera = scope.scopeCamera = camera;
        scope.joystickControl = Ui<UIJoystick>("Joystick").gameObject;
        scope.JEGUICamera = Ui<Camera>("GUI Camera");
        scope.bulletFollowCam = Go("Follow Camera", Go("Follow Rig", null, 0f, 0f, false)).AddComponent<Camera>();
        scope.bulletFollowCamStartPosition = Go("Follow Start");
        // One AnimationCurve instance is shared by all three curve fields.
        scope.bulletCatchUpCurve = scope.speedUpCurve = scope.slowDownCurve = new AnimationCurve();

        GameObject zombie = Go("Target Zombie", null, 2f, 10f);
        Unit(zombie, Globals.TargetType.Infantry, Globals.TargetExactType.Zombie, 20f);
        zombie.AddComponent<SphereCollider>().radius = 1f;

        GameObject quit = Go("Quit", null, 0f, 0f, false);
        quit.AddComponent<JEApplicationQuit>();
        var button = Ui<EnableDisableButton>("Quit Button");
        // Clicking the button activates the inactive Quit object; nothing is deactivated and there
        // are no delays.
        button.activate = new Object[] { quit };
        button.delayActivate = button.delayDeactivate = new float[0];
        button.deactivate = new Object[0];
    }

    /// <summary>
    /// Plays the sniper scene like a player: aims by moving the mouse, fires one shot, waits out
    /// the kill, then pushes the zoom slider and lets 40 frames run.
    /// </summary>
    static void PlaySniper()
    {
        SniperScope scope = SniperScope.instance;
        PlayerLoop.Frame();
        scope.enableAimClick = true;
        HealthBase target = GameObject.Find("Target Zombie").GetComponent<HealthBase>();
        Camera camera = JECameraManager.GameCamera;
        // The player moves the mouse until the zombie is under the crosshair.
        for (int i = 0; i < 200 && camera.WorldToScreenPoint(target.transform.position).x > Screen.width / 2f + 4f; i++)
        {
            // Each step moves the mouse 20 pixels right; the loop ends once the target's screen x
            // is no more than 4 pixels right of centre, or after 200 steps.
            Input.mousePosition = Input.mousePosition + new Vector3(20f, 0f, 0f);
            PlayerLoop.Frame();
        }
        Console.WriteLine("Scope up: the mouse turned the aim " + camera.transform.eulerAngles.y.ToString("F1") + " degrees onto the zombie at " + target.transform.position + " (health " + target.CurrentHealth + ").");
        // The shot counter is read before firing, so the printed difference counts only this shot.
        int shots = GlobalStatistics.AllSniperShotsFired;
        // The button is held down for exactly one frame, then released.
        Input.SetMouseButton(0, true);
        PlayerLoop.Frame();
        Input.SetMouseButton(0, false);
        // Waits up to 300 frames until the target is dead and the time scale is back at 1.
        for (int i = 0; i < 300 && !(target.IsDead && Time.timeScale == 1f); i++) PlayerLoop.Frame();
        Console.WriteLine("Shots fired: " + (GlobalStatistics.AllSniperShotsFired - shots) + "; the zombie " + (target.IsDead ? "is dead" : "has " + target.CurrentHealth + " health") + "; the kill cam is over (time scale " + Time.timeScale + ").");
        SniperWeapon rifle = scope.CurrentWeapon;
        rifle.touchZoomSlider.value = 1f; // the player pushes the zoom slider up
        PlayerLoop.Run(40);
        Console.WriteLine("Zoom slider pushed up: touch zoom " + rifle.enableTouchZoom + ", " + rifle.zoomTextLabel.text + ", field of view " + camera.fieldOfView + ".");
    }
}
