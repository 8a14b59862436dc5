/*
 * Tests the cloud save panel: sign-in on launch, the hourly autosave and the save button, offering
 * and loading a newer cloud save, and the resets a level scene makes when it starts. The
 * constructor resets the panel's statics through reflection, sets up the Play Games platform and
 * clears the level and store statics. Cloud() builds the panel with its buttons and relays; the
 * tests press buttons with UICamera.Click and check the relays' triggered flags. Loading a save
 * goes through the registered "TD_Cloud" scene and then "Menu", and CloudTexts reads every saved
 * game back as text.
 */
using System;
using System.Reflection;
using System.Text;
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;
using Assets.Scripts.System.UI;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CloudJobsTests : SceneTest
    {
        public CloudJobsTests()
        {
            // Some of these statics are not public, so they are reset by reflection: bool fields
            // to false, all others to null. Every name must match a static field, because the
            // FieldInfo is used without a check.
            foreach (string name in new[] { "initialized", "newerCloudSaveAvailable", "LastCloudData", "clouDataToWrite", "windowsCloudSave", "windowsCloudLoad" })
            {
                FieldInfo field = typeof(JENewCloudSaveLoad).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                field.SetValue(null, field.FieldType == typeof(bool) ? (object)false : null);
            }
            PlayGamesPlatform.InitializeInstance(new PlayGamesClientConfiguration());
            GlobalStatistics.levelList = null;
            GlobalStatistics.CurrentLevel = null;
            GlobalStatistics.CurrentLevelTagName = null;
            JEStartLevel.isActive = false;
            JEEnginePause.SystemPaused = false;
            JESniperStoreController.Current = null;
            // The bought-items table is static and would carry purchases from one test into the
            // next.
            JESniperStoreController.ItemsBought.Clear();
        }

        /// <summary>The cloud panel with its buttons and relays, as the menu holds it.</summary>
        static JENewCloudSaveLoad Cloud()
        {
            return Make<JENewCloudSaveLoad>("cloud", c =>
            {
                c.signInButton = Button("sign in");
                c.signOutButton = Button("sign out");
                c.loadData = Button("load");
                c.loadNewerData = Button("load newer");
                c.saveData = Button("save");
                c.isSignedIn = Relay("signed in");
                c.isSignedOut = Relay("signed out");
                c.newerSaveAvailable = Relay("newer");
                c.dataSavedSuccessTrigger = Relay("saved");
                c.onLoadingEnded = Relay("load ended");
            });
        }

        static ButtonClicked Button(string name)
        {
            return new GameObject(name).AddComponent<ButtonClicked>();
        }

        static OnTriggerInteraction Relay(string name)
        {
            return new GameObject(name).AddComponent<OnTriggerInteraction>();
        }

        static JETag.JETagSimple Tag(int idx)
        {
            return new JETag.JETagSimple { idx = idx };
        }

        /// <summary>The saved games' texts, oldest first, as the cloud holds them.</summary>
        static string[] CloudTexts()
        {
            ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
            var texts = new System.Collections.Generic.List<string>();
            // The list is turned into an array as soon as the calls return, so the fetch and read
            // callbacks must run before then for their texts to be included.
            client.FetchAllSavedGames(DataSource.ReadNetworkOnly, (status, games) =>
            {
                foreach (ISavedGameMetadata game in games)
                    client.ReadBinaryData(game, (s, bytes) => texts.Add(Encoding.Unicode.GetString(bytes)));
            });
            return texts.ToArray();
        }

        static void AssertNear(DateTime expected, DateTime actual)
        {
            // A window of five seconds either side absorbs the time between the action and the
            // assertion.
            Assert.InRange(actual, expected.AddSeconds(-5), expected.AddSeconds(5));
        }

        /// <summary>The menu (scene 0) and the cloud scene that writes a loaded save.</summary>
        static void RegisterCloudScenes()
        {
            PlayerLoop.RegisterScene("Menu", () => new GameObject("menu"));
            // A cloud load passes through this scene, whose writer applies the loaded data before
            // the game returns to the menu; that is why the load tests run two frames.
            PlayerLoop.RegisterScene("TD_Cloud", () => new GameObject("writer").AddComponent<JECloudDataWriter>());
        }

        /// <summary>
        /// On the first launch, building the panel signs in at once. Signing out clears AutoSignIn,
        /// so a later launch will not sign in by itself.
        /// </summary>
        [Fact]
        public void SignsInOnFirstLaunchShowsItAndSignsOut()
        {
            JENewCloudSaveLoad cloud = Cloud();
            Assert.True(Social.localUser.authenticated);
            Assert.True(cloud.isSignedIn.triggered);
            Assert.True(JENewCloudSaveLoad.TriedToSignIn && JENewCloudSaveLoad.AutoSignIn);

            PlayerLoop.Frame();
            UICamera.Click(cloud.signOutButton.gameObject);
            Assert.False(Social.localUser.authenticated);
            Assert.True(cloud.isSignedOut.triggered);
            Assert.False(JENewCloudSaveLoad.AutoSignIn);
        }

        /// <summary>
        /// Once a sign-in has been tried, a new panel stays signed out until the button is pressed.
        /// Turning the panel off and on again signs in only while AutoSignIn holds.
        /// </summary>
        [Fact]
        public void LaterLaunchSignsInOnlyWhileAutoSignInHoldsOrOnTheButton()
        {
            JENewCloudSaveLoad.TriedToSignIn = true;
            JENewCloudSaveLoad cloud = Cloud();
            PlayerLoop.Frame();
            Assert.False(Social.localUser.authenticated);
            Assert.True(cloud.isSignedOut.triggered);
            Assert.False(cloud.isSignedIn.triggered);

            UICamera.Click(cloud.signInButton.gameObject);
            Assert.True(Social.localUser.authenticated && JENewCloudSaveLoad.AutoSignIn);
            cloud.SignOut();
            JENewCloudSaveLoad.AutoSignIn = true;
            cloud.gameObject.SetActive(false);
            cloud.gameObject.SetActive(true);
            Assert.True(Social.localUser.authenticated);
        }

        /// <summary>
        /// If the last save was over an hour ago, one frame writes all data to one saved game. The
        /// next frame writes nothing, because the save time was just reset. The button overwrites
        /// that same saved game, so a single text remains, now with 300 coins.
        /// </summary>
        [Fact]
        public void HourlyAutosaveAndTheSaveButtonWriteAllDataToOneSavedGame()
        {
            JENewCloudSaveLoad cloud = Cloud();
            GlobalStatistics.AllaMynt = 250;
            JEDataAccess.SetDateTime("cloudLastSave", DateTime.UtcNow.AddMinutes(-61));
            PlayerLoop.Frame();
            // Each saved value sits on its own tab-separated entry, so the coin count is found as
            // plain text.
            Assert.Contains("i\tAllaMynt\t250", Assert.Single(CloudTexts()));
            Assert.True(cloud.dataSavedSuccessTrigger.triggered);
            AssertNear(DateTime.UtcNow, JENewCloudSaveLoad.LastCloudSave);

            GlobalStatistics.AllaMynt = 300;
            PlayerLoop.Frame();
            Assert.Contains("i\tAllaMynt\t250", CloudTexts()[0]);
            UICamera.Click(cloud.saveData.gameObject);
            string text = Assert.Single(CloudTexts());
            Assert.Contains("i\tAllaMynt\t300", text);
            AssertNear(DateTime.UtcNow, JEDataAccess.ReadDateOfSave(text));
        }

        /// <summary>
        /// After seven hours away nothing is written; instead the last save time is set 55 minutes
        /// back, so the next hourly save falls 60 - 55 = 5 minutes later.
        /// </summary>
        [Fact]
        public void AutosavePostponesFiveMinutesAfterSixHoursAway()
        {
            Cloud();
            JEDataAccess.SetDateTime("cloudLastSave", DateTime.UtcNow.AddHours(-7));
            PlayerLoop.Frame();
            Assert.Empty(CloudTexts());
            AssertNear(DateTime.UtcNow.AddMinutes(-55), JENewCloudSaveLoad.LastCloudSave);
        }

        /// <summary>
        /// The first panel saves 250 coins and the full-game purchase to the cloud. Deleting all
        /// prefs then makes a new device with the purchase not bought. Loading the newer save
        /// replaces local data: the local-only key disappears and the purchase returns.
        /// </summary>
        [Fact]
        public void NewDeviceIsOfferedTheCloudSaveAndLoadingItReplacesLocalDataAndPurchases()
        {
            RegisterCloudScenes();
            GlobalStatistics.AllaMynt = 250;
            JEDataAccess.SetBool("prurrrfullgame", true);
            JENewCloudSaveLoad first = Cloud();
            UICamera.Click(first.saveData.gameObject);
            first.SignOut();
            UnityEngine.Object.Destroy(first.gameObject);
            PlayerLoop.Frame();

            PlayerPrefs.DeleteAll();
            JEDataAccess.SetInt("localOnly", 1);
            Make<JESniperStoreController>("store", s =>
            {
                var item = s.gameObject.AddComponent<JEStoreItem>();
                item.productIDs.Add("fullgame");
                s.storeItems.Add(item);
            });
            Assert.False(JESniperStoreController.ItemsBought["fullgame"]);
            JENewCloudSaveLoad cloud = Cloud();
            Assert.True(cloud.newerSaveAvailable.triggered);

            UICamera.Click(cloud.loadNewerData.gameObject);
            // Two frames: one for the writer scene and one to reach the menu.
            PlayerLoop.Run(2);

            Assert.Equal("Menu", Application.loadedLevelName);
            Assert.Equal(250, GlobalStatistics.AllaMynt);
            Assert.False(PlayerPrefs.HasKey("localOnly"));
            Assert.True(JESniperStoreController.ItemsBought["fullgame"]);
        }

        /// <summary>
        /// The data is offered only on one side of SetSaveDate: not with 60, but with -60. Passing
        /// text that cannot be read as a save clears the flag again.
        /// </summary>
        [Fact]
        public void OnlyASaveNotOlderThanTheLastCloudSaveIsOffered()
        {
            JENewCloudSaveLoad cloud = Cloud();
            string data = JEDataAccess.ReadALLData();
            JENewCloudSaveLoad.SetSaveDate(60);
            JENewCloudSaveLoad.CloudData(data);
            PlayerLoop.Frame();
            Assert.False(JENewCloudSaveLoad.newerCloudSaveAvailable || cloud.newerSaveAvailable.triggered);

            JENewCloudSaveLoad.SetSaveDate(-60);
            JENewCloudSaveLoad.CloudData(data);
            PlayerLoop.Frame();
            Assert.True(cloud.newerSaveAvailable.triggered);
            JENewCloudSaveLoad.CloudData("x");
            Assert.False(JENewCloudSaveLoad.newerCloudSaveAvailable);
        }

        /// <summary>
        /// With no saved game, loading ends at once. With a saved game that holds no save data,
        /// loading ends too, but no scene is loaded and the 40 coins stay.
        /// </summary>
        [Fact]
        public void LoadWithNoSaveOrAnUnreadableSaveEndsAndKeepsLocalData()
        {
            RegisterCloudScenes();
            JENewCloudSaveLoad cloud = Cloud();
            GlobalStatistics.AllaMynt = 40;
            UICamera.Click(cloud.loadData.gameObject);
            Assert.True(cloud.onLoadingEnded.triggered);

            cloud.onLoadingEnded.ResetMemory();
            ISavedGameClient client = PlayGamesPlatform.Instance.SavedGame;
            client.OpenWithAutomaticConflictResolution("bad", DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                (status, game) => client.CommitUpdate(game, new SavedGameMetadataUpdate(), Encoding.Unicode.GetBytes("not a save"), (s, g) => { }));
            UICamera.Click(cloud.loadData.gameObject);
            PlayerLoop.Run(2);

            Assert.True(cloud.onLoadingEnded.triggered);
            Assert.Equal(string.Empty, Application.loadedLevelName);
            Assert.Equal(40, GlobalStatistics.AllaMynt);
        }

        /// <summary>
        /// Even after a level has been loaded, loading from the cloud still ends in the menu and
        /// updates the last save time.
        /// </summary>
        [Fact]
        public void CloudLoadAfterAPlayedLevelStillReturnsToTheMenu()
        {
            RegisterCloudScenes();
            Make<JELevelList>("levels", l => l.levels.Add(new JELevelData.JELevelRelationData { levelName = "Level1", tagName = Tag(1001) }));
            GlobalStatistics.OnLevelLoad("Level1", false);
            JENewCloudSaveLoad cloud = Cloud();
            UICamera.Click(cloud.saveData.gameObject);

            UICamera.Click(cloud.loadData.gameObject);
            PlayerLoop.Run(2);

            Assert.Equal("Menu", Application.loadedLevelName);
            AssertNear(DateTime.UtcNow, JENewCloudSaveLoad.LastCloudSave);
        }

        /// <summary>The level list and the loader, as a level scene holds them.</summary>
        static void RegisterLevel(string scene, Action<JELevelLoader> inspector = null)
        {
            // Each level scene holds a two-level list, Level1 with tag 1001 and Level2 with tag
            // 1002, and a loader that the inspector can set up.
            PlayerLoop.RegisterScene(scene, () =>
            {
                var list = new GameObject("levels").AddComponent<JELevelList>();
                list.levels.Add(new JELevelData.JELevelRelationData { levelName = "Level1", tagName = Tag(1001) });
                list.levels.Add(new JELevelData.JELevelRelationData { levelName = "Level2", tagName = Tag(1002) });
                var loader = new GameObject("loader").AddComponent<JELevelLoader>();
                inspector?.Invoke(loader);
            });
        }

        /// <summary>
        /// Loading the scene clears the once-per-level triggers, the alive counters and the beacons
        /// before the first frame. Later frames restore time scale, pause and the ad flag, read the
        /// best score saved under the tag 1001, and add play time: 30 frames add 1 second.
        /// </summary>
        [Fact]
        public void LevelSceneReadsItsRecordCountsPlayTimeAndStartsClean()
        {
            RegisterLevel("Level1");
            JEDataAccess.SetInt("bestHighScore1001", 500);
            Time.timeScale = 0.25f;
            JEEnginePause.SystemPaused = true;
            AdMobPluginDemoScript.adShown = true;
            OnTriggerOnlyOncePerLevel.runLevelTriggers.Add(7, null);
            JETDDefenderSpawn.totalAlive = 3;
            SpawnSystem.totalAlive = 2;
            GridManager.beacons.Add(null);

            PlayerLoop.LoadScene("Level1");
            Assert.Empty(OnTriggerOnlyOncePerLevel.runLevelTriggers);
            Assert.Equal(0, JETDDefenderSpawn.totalAlive);
            Assert.Equal(0, SpawnSystem.totalAlive);
            Assert.Empty(GridManager.beacons);
            PlayerLoop.Frame();
            float played = GlobalStatistics.CurrentLevel.currentPlayTime;
            PlayerLoop.Run(30);

            Assert.Equal("Level1", GlobalStatistics.CurrentLevel.name);
            Assert.Equal(500, GlobalStatistics.CurrentLevel.bestHighScore);
            Assert.Equal(played + 1f, GlobalStatistics.CurrentLevel.currentPlayTime, 3);
            Assert.Equal(1f, Time.timeScale);
            Assert.False(JEEnginePause.SystemPaused || AdMobPluginDemoScript.adShown);
        }

        /// <summary>
        /// When started from the menu, the level takes its name from the list entry whose tag is
        /// 1002, not from the scene's name. setLevelCompleteOnLoad sets that tag.
        /// </summary>
        [Fact]
        public void LevelStartedFromTheMenuTakesItsNameFromTheLevelList()
        {
            RegisterLevel("Game", l => l.setLevelCompleteOnLoad = true);
            JEStartLevel.isActive = true;
            GlobalStatistics.CurrentLevelTagName = Tag(1002);
            PlayerLoop.LoadScene("Game");
            PlayerLoop.Frame();

            Assert.Equal("Level2", GlobalStatistics.CurrentLevel.name);
            Assert.True(Tag(1002).IsSet);
        }

        /// <summary>
        /// The simulator moves only in the 2 unpaused frames, reaching 0.5, which is 0.25 a frame.
        /// Play time counts all 6 frames: 6 / 30 = 0.2 seconds.
        /// </summary>
        [Fact]
        public void SimulationStepsOnlyUnpausedWhilePlayTimeAlwaysCounts()
        {
            RegisterLevel("Level1", l => l.runSimulation = true);
            PlayerLoop.LoadScene("Level1");
            PlayerLoop.Run(2);
            JEEnginePause.SystemPaused = true;
            PlayerLoop.Run(4);

            Assert.Equal(0.5f, RVO.Simulator.Instance.globalTime);
            Assert.Equal(0.2f, GlobalStatistics.CurrentLevel.currentPlayTime, 3);
        }
    }
}
