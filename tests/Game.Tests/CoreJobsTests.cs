/*
 * Exercises core gameplay components inside a simulated scene: buttons, tag lookups and stored tag
 * flags, the saved-data store and its whole-store text form, object pools with pre-spawning and
 * per-object resets, position binding, level-of-detail switching, ground limiting and several
 * relay triggers. Each test builds objects with Make or PlayerLoop.BuildScene, advances PlayerLoop
 * a frame or more at a time and asserts on the state that results. Some tests change static state
 * (Counted.made, JETagSimple.tagWritten, JESystemSettings.isIpad,
 * OnTriggerOnlyOncePerLevel.runLevelTriggers) and reset it themselves, so those resets must stay
 * in the test that makes the change.
 */
using System;
using System.Linq;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoreJobsTests : SceneTest
    {
        /// <summary>
        /// Counts every constructed instance through a static counter, so a test can tell how many
        /// copies of a prefab exist, the prefab's own component included.
        /// </summary>
        class Counted : MonoBehaviour
        {
            public static int made;

            /// <summary>
            /// The counter rises in the constructor, so every instance counts whether or not it is
            /// ever activated.
            /// </summary>
            public Counted()
            {
                made++;
            }
        }

        /// <summary>A relay whose firing switches on the marker it returns.</summary>
        static OnTriggerInteraction Relay(out GameObject marker)
        {
            // The marker starts inactive, so seeing it active later can only mean the relay fired.
            var shown = new GameObject("shown");
            shown.SetActive(false);
            marker = shown;
            // The relay's activate list holds a single trigger pointing at the marker.
            return Make<OnTriggerInteraction>("relay", r => r.activate.Add(new JEOnTriggerInteraction.JETrigger { triggerObject = shown }));
        }

        [Fact]
        public void ButtonRaisesItsDelegatesOnClickPressAndKey()
        {
            // KeyCode.R gives the button a keyboard path to the same click delegate.
            var button = Make<ButtonClicked>("button", b => b.clickTrigger = KeyCode.R);
            int clicks = 0;
            bool pressed = false;
            button.OnFullButtonClick += (sender, clicked) => clicks++;
            button.OnFullPress += (sender, down) => pressed = down;

            // A press raises OnFullPress with down set to true, sets isPushed and records the
            // pointer position.
            UICamera.Press(button.gameObject, true, new Vector2(5f, 6f));
            Assert.True(pressed && button.isPushed);
            Assert.Equal(new Vector2(5f, 6f), button.currentTouchPos);
            UICamera.Click(button.gameObject);
            Assert.Equal(1, clicks);
            Assert.True(button.isClicked);
            // A pointer click leaves keyboardActivated false; only the key path sets it.
            Assert.False(button.keyboardActivated);

            // The key is read during a frame update, so a Frame must run before the second click
            // is counted.
            Input.PressKey(KeyCode.R);
            PlayerLoop.Frame();
            Assert.Equal(2, clicks);
            Assert.True(button.keyboardActivated);
        }

        [Fact]
        public void TagManagerLoadsTheTagsFileAgainOnStart()
        {
            // Tags are loaded before any manager exists; the rest checks that Start loads the file
            // again and that lookups still work.
            Assert.NotNull(JETagManager.Tags);
            Make<JETagManager>("tags");
            PlayerLoop.Frame();

            Assert.Equal("level2", JETagManager.GetItem(1002).item);
            // Lookup works both by index and by the main tag, group, subgroup and item path.
            Assert.Equal(2002, JETagManager.GetItem(JETagManager.MainTags.units, "zombies", "walkers", "runner").idx);
            var named = new JETag.JETagSimple { mainTag = JETagManager.MainTags.items, group = "weapons", subGroup = "sniper", item = "rifle" };
            // Calculate fills idx from the four names, so a tag can be declared by name alone.
            named.Calculate();
            Assert.Equal(3001, named.idx);
        }

        [Fact]
        public void TagSetStateSurvivesARestart()
        {
            int written = 0;
            // The static hook receives the index on every Set; it is cleared at the end because it
            // is shared by all tests.
            JETag.JETagSimple.tagWritten = (idx, value) => written = idx;
            new JETag.JETagSimple { idx = 1001 }.Set(true);
            Assert.Equal(1001, written);

            // Reload stands in for a restart: only what reached PlayerPrefs is still there
            // afterwards.
            PlayerPrefs.Reload();

            Assert.True(new JETag.JETagSimple { idx = 1001 }.IsSet);
            // An index that was never set reads as false.
            Assert.False(new JETag.JETagSimple { idx = 1002 }.IsSet);
            JETag.JETagSimple.tagWritten = null;
        }

        [Fact]
        public void SavedDataIsReadBackAfterARestartAndThroughTheWholeStore()
        {
            var day = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            JEDataAccess.SetInt("coins", 250);
            JEDataAccess.SetBool("rated", true);
            // The value holds a tab, the separator the whole-store text uses between fields, so
            // the round trip below shows such values survive.
            JEDataAccess.SetString("name", "tab\there");
            JEDataAccess.SetDateTime("last", day);
            PlayerPrefs.Reload();
            Assert.Equal(250, JEDataAccess.GetInt("coins", 0));
            Assert.True(JEDataAccess.GetBool("rated", false));

            // ReadALLData turns the whole store into one text; after DeleteAll, GetInt falls back
            // to its default of 0.
            string all = JEDataAccess.ReadALLData();
            PlayerPrefs.DeleteAll();
            Assert.Equal(0, JEDataAccess.GetInt("coins", 0));
            // The check only validates the text; nothing is written until ParseAndSetAllData runs.
            Assert.True(JEDataAccess.ParseAndCheckAllData(all));
            JEDataAccess.ParseAndSetAllData(all);

            Assert.Equal(250, JEDataAccess.GetInt("coins", 0));
            Assert.Equal("tab\there", JEDataAccess.GetString("name"));
            Assert.Equal(day, JEDataAccess.GetDateTime("last", DateTime.MinValue));
            // The text records when it was produced, which here is within the last minute in UTC.
            Assert.InRange(JEDataAccess.ReadDateOfSave(all), DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void WholeStoreCheckRefusesTextOfAnotherShape()
        {
            // Each rejected sample breaks one part of the expected shape: empty text, a first line
            // that is not a date, or a value that does not fit its type.
            Assert.False(JEDataAccess.ParseAndCheckAllData(""));
            Assert.False(JEDataAccess.ParseAndCheckAllData("not a date\ni\tcoins\t1"));
            Assert.False(JEDataAccess.ParseAndCheckAllData("1\ni\tcoins\tmany"));
            // Text that cannot be read gives DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, JEDataAccess.ReadDateOfSave("garbage"));
        }

        [Fact]
        public void PoolsPreSpawnAndHandOutResetObjects()
        {
            // The counter is static and would otherwise carry counts over from earlier tests.
            Counted.made = 0;
            var prefab = new GameObject("bullet");
            var part = new GameObject("part");
            part.transform.parent = prefab.transform;
            part.transform.localPosition = new Vector3(0f, 1f, 0f);
            // Child 0 resets to its prefab local position (0, 1, 0) each time it comes out of the
            // pool.
            part.AddComponent<JEResetPosition>();
            var marker = new GameObject("marker");
            marker.transform.parent = prefab.transform;
            // Child 1 follows a target that sits at the world origin instead of following its
            // parent.
            marker.AddComponent<JEBindToObjectByPositionOnly>().boundTo = new GameObject("target");
            prefab.AddComponent<Counted>();
            // The prefab stays inactive so it never runs as a live object itself.
            prefab.SetActive(false);
            PlayerLoop.BuildScene(() =>
            {
                new GameObject("pools").AddComponent<JERecyclePoolManager>();
                new GameObject("prespawn").AddComponent<JEPreSpawnManager>().preSpawns.Add(new JEPreSpawnManager.PreSpawnItem { prefab = prefab, nbrToPreSpawn = 1 });
            });
            PlayerLoop.Frame();
            // Pre-spawning registers one pool for the prefab; made is 2, one for the prefab and
            // one for the single pre-spawned copy.
            Assert.Equal(1, UnityEngine.Object.FindObjectOfType<JERecyclePoolManager>().registeredPools);
            Assert.Equal(2, Counted.made);

            GameObject first = JERecyclePool.Create(prefab, new Vector3(3f, 0f, 0f), Quaternion.identity);
            PlayerLoop.Frame();
            // The child is moved out of place before the object goes back to the pool, so the
            // reset can be seen.
            first.transform.GetChild(0).localPosition = new Vector3(9f, 9f, 9f);
            JERecyclePool.DestroyOnPool(first);
            GameObject second = JERecyclePool.Create(prefab, new Vector3(4f, 0f, 0f), Quaternion.identity);

            // The second Create hands back the same pooled instance, active again.
            Assert.Same(first, second);
            Assert.True(second.activeSelf);
            // Child 0 is back at local (0, 1, 0) under a parent placed at (4, 0, 0), giving world
            // (4, 1, 0).
            Assert.Equal(new Vector3(4f, 1f, 0f), second.transform.GetChild(0).position);
            Assert.Equal(Vector3.zero, second.transform.GetChild(1).position);
            // No new instance was built; the pool reused the pre-spawned one.
            Assert.Equal(2, Counted.made);
        }

        [Fact]
        public void PooledObjectReturnsWhenItsLifetimeRunsOut()
        {
            var prefab = new GameObject("spark");
            prefab.SetActive(false);
            Make<JERecyclePoolManager>("pools");
            PlayerLoop.Frame();

            // The object is given a 0.5 second lifetime.
            GameObject spark = JERecyclePool.Create(prefab, Vector3.zero, Quaternion.identity, 0.5f, true);
            // Ten frames stay short of the lifetime and twenty pass it, after which the object is
            // deactivated on its way back to the pool.
            PlayerLoop.Run(10);
            Assert.True(spark.activeSelf);
            PlayerLoop.Run(10);
            Assert.False(spark.activeSelf);
        }

        [Fact]
        public void BoundObjectKeepsItsOffsetFromTheTarget()
        {
            var target = new GameObject("target");
            var follower = Make<JEBindToObjectByPositionOnly>("follower", f =>
            {
                f.boundTo = target;
                // useStartUpDelta keeps the offset found at startup: follower (1, 2, 0) minus
                // target (0, 0, 0) is (1, 2, 0).
                f.useStartUpDelta = true;
                f.transform.position = new Vector3(1f, 2f, 0f);
            });
            // This first frame captures the offset before the target moves; then (10, 0, 5) plus
            // (1, 2, 0) gives (11, 2, 5).
            PlayerLoop.Frame();

            target.transform.position = new Vector3(10f, 0f, 5f);
            PlayerLoop.Frame();

            Assert.Equal(new Vector3(11f, 2f, 5f), follower.transform.position);
        }

        [Fact]
        public void DetailSettingSwitchesEveryObjectToItsLevel()
        {
            var high = new GameObject("high");
            var low = new GameObject("low");
            PlayerLoop.BuildScene(() =>
            {
                var lod = new GameObject("tree").AddComponent<JELevelOfDetailObject>();
                // Each reaction maps one detail level to the object that should be active at that
                // level.
                lod.reactions.Add(new JELevelOfDetailObject.LevelObjectOrTrigger { lodLevel = JELevelOfDetailObject.LODLevels.High, triggerObject = high });
                lod.reactions.Add(new JELevelOfDetailObject.LevelObjectOrTrigger { lodLevel = JELevelOfDetailObject.LODLevels.Low, triggerObject = low });
                new GameObject("setting").AddComponent<JELevelOfDetailSetting>().level = JELevelOfDetailObject.LODLevels.Low;
            });
            // Two frames are run so the setting is applied and its object removed.
            PlayerLoop.Run(2);

            Assert.False(high.activeSelf);
            Assert.True(low.activeSelf);
            // Find returns null once the setting object is gone, and Unity's bool conversion reads
            // that as false, so the setting removes itself after applying.
            Assert.False(GameObject.Find("setting"));
        }

        [Fact]
        public void GroundLimiterRaisesItsObjectAndFiresOnGround()
        {
            // A sphere of radius 100 centred at y = -98 puts the ground surface at y = 2 on the
            // terrain layer.
            var ground = Make<SphereCollider>("ground", g =>
            {
                g.radius = 100f;
                g.transform.position = new Vector3(0f, -98f, 0f);
                g.gameObject.layer = Globals.TerrainLayer;
            });
            var relay = Relay(out GameObject landed);
            var body = Make<JEOnGroundLimiter>("body", b => { b.onGround = relay; b.transform.position = new Vector3(0f, 5f, 0f); });
            PlayerLoop.Frame();
            // At y = 5 the body is above ground, so nothing fires.
            Assert.False(landed.activeSelf);

            // Below the surface at y = -3; the limiter lifts the body back to y = 2 and fires
            // onGround.
            body.transform.position = new Vector3(0f, -3f, 0f);
            PlayerLoop.Frame();

            Assert.Equal(2f, body.transform.position.y, 3);
            Assert.True(landed.activeSelf);
        }

        [Fact]
        public void SleepingBodyAboveGroundFiresOnlyWhenSetTo()
        {
            var asked = Relay(out GameObject askedLanded);
            var unasked = Relay(out GameObject unaskedLanded);
            // There is no ground here; only the limiter left with triggerWhenPhysicsSleeping at
            // its default fires, so a resting rigidbody counts as landed unless the flag is
            // cleared.
            Make<JEOnGroundLimiter>("asked", b => { b.onGround = asked; b.transform.position = new Vector3(0f, 5f, 0f); b.gameObject.AddComponent<Rigidbody>(); });
            Make<JEOnGroundLimiter>("unasked", b => { b.onGround = unasked; b.triggerWhenPhysicsSleeping = false; b.transform.position = new Vector3(0f, 5f, 0f); b.gameObject.AddComponent<Rigidbody>(); });
            PlayerLoop.Frame();

            Assert.True(askedLanded.activeSelf);
            Assert.False(unaskedLanded.activeSelf);
        }

        [Fact]
        public void RelaysFireUnderTheirConditions()
        {
            var levelRelay = Relay(out GameObject levelReached);
            // Calling Trigger directly fires onLevelReached.
            Make<JEOnLevelChange>("level", l => l.onLevelReached = levelRelay).Trigger();
            Assert.True(levelReached.activeSelf);

            // isIpad is static: false while the detector is built so nothing fires yet, and
            // restored to false at the end.
            JESystemSettings.isIpad = false;
            var ipadRelay = Relay(out GameObject ipad);
            var detector = Make<JEResolutionDetector>("detector", d => d.ipadResolutionDetected = ipadRelay);
            Assert.False(ipad.activeSelf);
            JESystemSettings.isIpad = true;
            // Enabling again reruns the check; with isIpad now true it fires the relay and the
            // detector disables itself.
            detector.enabled = true;
            Assert.True(ipad.activeSelf);
            Assert.False(detector.enabled);
            JESystemSettings.isIpad = false;
        }

        [Fact]
        public void OncePerLevelTriggerFiresOnlyForTheFirstEnableOfItsTag()
        {
            // The set of identifiers that have already run is static and is emptied so that idx
            // 1001 starts unused.
            OnTriggerOnlyOncePerLevel.runLevelTriggers.Clear();
            var relay = Relay(out GameObject shown);
            var once = Make<OnTriggerOnlyOncePerLevel>("once", o => { o.identifier = new JETag.JETagSimple { idx = 1001 }; o.action = relay; });
            Assert.True(shown.activeSelf);

            shown.SetActive(false);
            // Toggling the same object and adding a second one with the same tag both fire
            // nothing, because the tag was recorded on the first enable.
            once.gameObject.SetActive(false);
            once.gameObject.SetActive(true);
            Make<OnTriggerOnlyOncePerLevel>("again", o => { o.identifier = new JETag.JETagSimple { idx = 1001 }; o.action = relay; });

            Assert.False(shown.activeSelf);
        }

        [Fact]
        public void RandomPickEnablesAndTriggersOneEntryPerEnable()
        {
            var entries = Enumerable.Range(0, 3).Select(i => new GameObject("entry" + i)).ToArray();
            var random = Make<JERandom>("random", r =>
            {
                foreach (GameObject e in entries)
                {
                    e.SetActive(false);
                    // Each entry activates a single object, all hidden at first, so the active one
                    // shows which entry was picked.
                    r.randomObjects.Add(new JERandom.randomObj { activation = new[] { e } });
                }
            });
            var picked = new bool[3];
            for (int n = 0; n < 12; n++)
            {
                // Every enable activates exactly one entry; twelve rounds are expected to reach
                // all three.
                Assert.Single(entries, e => e.activeSelf);
                picked[Array.FindIndex(entries, e => e.activeSelf)] = true;
                // Entries are hidden before the disable and enable so the next Single check sees
                // only the new pick.
                foreach (GameObject e in entries) e.SetActive(false);
                random.enabled = false;
                random.enabled = true;
            }
            Assert.All(picked, Assert.True);
        }
    }
}
