/*
 * Exercises the game's progress components inside a simulated scene: level records and their
 * service reports, the star and coin HUD, skill slot binding and its save buffer, drag-and-drop
 * tag slots, the infinite-mode menu, level loading with atlas switching, and debug tag toggles.
 * Each test builds objects with Make, steps frames through PlayerLoop, then checks static
 * GlobalStatistics values, Social.reports, or a freshly constructed object that reads back saved
 * data. Tests that look levels up by tag call Levels first so tags 1001 and 1002 resolve to Level1
 * and Level2.
 */
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ProgressJobsTests : SceneTest
    {
        /// <summary>
        /// A fresh JETagSimple with the same idx reads the same state as any other: the debug test
        /// sets Tag(3002) through one instance and reads IsSet through another.
        /// </summary>
        static JETag.JETagSimple Tag(int idx)
        {
            return new JETag.JETagSimple { idx = idx };
        }

        /// <summary>The level list holding levels 1001 and 1002, the first with its leaderboard and achievement.</summary>
        static JELevelList Levels()
        {
            return Make<JELevelList>("levels", l =>
            {
                l.levels.Add(new JELevelData.JELevelRelationData { title = "Farm", levelName = "Level1", tagName = Tag(1001), gameServiceHighScoreID = "board", levelCompletedAchievementID = "done" });
                l.levels.Add(new JELevelData.JELevelRelationData { title = "Mill", levelName = "Level2", tagName = Tag(1002) });
            });
        }

        /// <summary>
        /// Simulates one finished run. The tag is set before OnLevelLoad, then the run's time,
        /// score and stars are filled in, Retries is bumped and completion is marked before
        /// WriteAllData(true) stores the record.
        /// </summary>
        static JELevelData Play(string name, int idx, float time, int score, int stars)
        {
            GlobalStatistics.CurrentLevelTagName = Tag(idx);
            GlobalStatistics.OnLevelLoad(name, false);
            JELevelData level = GlobalStatistics.CurrentLevel;
            level.currentPlayTime = time;
            level.currentHighScore = score;
            level.starsAchieved = stars;
            level.Retries++;
            level.LevelCompleted = true;
            level.WriteAllData(true);
            return level;
        }

        [Fact]
        public void LevelRecordKeepsTheBestRunAndAddsGainedStars()
        {
            Levels();
            // With the local user authenticated, the first completion is expected to report score
            // 500 to "board" and the "done" achievement at 100.
            Social.localUser.Authenticate(null);

            // Runs are 40s/500 points/2 stars and then 30s/300 points/3 stars. The stored record
            // keeps the higher score 500 and the shorter time 30. Retries counts both runs as 2,
            // and AllGameTime sums 40+30=70. Stjarnor ends at 3, not 2+3=5, so a replay adds only
            // the stars gained above the earlier best.
            JELevelData first = Play("Level1", 1001, 40f, 500, 2);
            Assert.True(first.FirstTimeCompleted);
            Assert.Equal(new[] { "score board 500", "progress done 100" }, Social.reports);
            Play("Level1", 1001, 30f, 300, 3);

            // Built from name and tag, so the asserts check what WriteAllData stored rather than
            // the live CurrentLevel object.
            var saved = new JELevelData("Level1", Tag(1001));
            Assert.True(saved.LevelCompleted);
            Assert.False(saved.FirstTimeCompleted);
            Assert.Equal(2, saved.Retries);
            Assert.Equal(500, saved.bestHighScore);
            Assert.Equal(30f, saved.bestCompletionTime);
            Assert.Equal(3, GlobalStatistics.Stjarnor);
            Assert.Equal(70, GlobalStatistics.AllGameTime);
        }

        [Fact]
        public void LevelRecordKeepsTheLongestTimeWhenLongestIsBest()
        {
            // Two Level2 runs of 12 and 8 seconds leave a stored best of 12, so for this level the
            // longer time is the one kept. No user is authenticated and Level2 has no board or
            // achievement IDs, so nothing is reported.
            Levels();
            GlobalStatistics.CurrentLevelTagName = Tag(1002);
            GlobalStatistics.OnLevelLoad("Level2", false);
            GlobalStatistics.CurrentLevel.currentPlayTime = 12f;
            GlobalStatistics.CurrentLevel.LevelCompleted = true;
            GlobalStatistics.CurrentLevel.WriteAllData(false);
            GlobalStatistics.OnLevelLoad("Level2", false);
            GlobalStatistics.CurrentLevel.currentPlayTime = 8f;
            GlobalStatistics.CurrentLevel.LevelCompleted = true;
            GlobalStatistics.CurrentLevel.WriteAllData(false);

            Assert.Equal(12f, new JELevelData("Level2", Tag(1002)).bestCompletionTime);
            Assert.Empty(Social.reports);
        }

        [Fact]
        public void StarCounterShowsTotalsCountsCoinsUpAndFiresItsEffects()
        {
            Levels();
            // Coins start at 100; after three frames the labels show that total and "0/3" stars.
            GlobalStatistics.AllaMynt = 100;
            var added = Make<OnTriggerInteraction>("added");
            var hud = Make<JEGUIStars>("hud", h =>
            {
                h.stars = h.gameObject.AddComponent<UILabel>();
                h.coins = new GameObject("coins").AddComponent<UILabel>();
                h.rubies = new GameObject("rubies").AddComponent<UILabel>();
                h.moneyAdded = added;
            });
            PlayerLoop.Run(3);
            Assert.Equal("100", hud.coins.text);
            Assert.Equal("0/3", hud.stars.text);

            // Raising the total to 300 makes the label count up rather than jump: six frames later
            // it reads 140 and the moneyAdded trigger has fired, and after sixty more it settles
            // on 300, with AllCollectedCoins also 300.
            GlobalStatistics.AllaMynt = 300;
            PlayerLoop.Run(6);
            Assert.Equal("140", hud.coins.text);
            Assert.True(added.triggered);
            PlayerLoop.Run(60);
            Assert.Equal("300", hud.coins.text);
            Assert.Equal(300, GlobalStatistics.AllCollectedCoins);
        }

        [Fact]
        public void SkillSlotTakesTheSavedSkillButton()
        {
            // Clears the static bound-skill list and the debug skill override, so only the saved
            // slot choice decides where the button goes.
            JEHUDSkillCompleteBinder.SkillsBound.Clear();
            JEDebugSelectedSkills.debugSkills = null;
            // The slot exists and has run a frame before the Airstrike button is created, so this
            // covers a button appearing after its slot. It still ends up parented under slot 1
            // with localKey 1.
            JEDataAccess.SetString("selectSkillSlot1", "Airstrike");
            var slot = Make<JEHUDSkillSlot>("slot", s => s.skillSlot = 1);
            PlayerLoop.Frame();
            var button = Make<JEGUISkillBinder>("airstrike", b => b.skill = GlobalStatistics.JESkill.Skills.Airstrike);
            PlayerLoop.Frame();

            Assert.Same(slot.transform, button.transform.parent);
            Assert.Equal(1, button.localKey);
        }

        [Fact]
        public void SelectedSkillsRoundTripThroughTheSaveBuffer()
        {
            // Slot 0 holds a known skill name and slot 2 an unknown one. Serialize writes 12 bytes
            // from offset 0. After PlayerPrefs.DeleteAll wipes the strings, deserializing restores
            // "Medkit", while the unknown name comes back as "None".
            JEDataAccess.SetString("selectSkillSlot0", "Medkit");
            JEDataAccess.SetString("selectSkillSlot2", "not a skill");
            var buffer = new byte[12];
            Assert.Equal(12, JEHUDSkillSlot.SerializeSelectedSkills(buffer, 0));
            PlayerPrefs.DeleteAll();

            JEHUDSkillSlot.DeserializeSelectedSkills(buffer, 0);

            Assert.Equal("Medkit", JEDataAccess.GetString("selectSkillSlot0"));
            Assert.Equal("None", JEDataAccess.GetString("selectSkillSlot2"));
        }

        [Fact]
        public void DragAndDropSlotPlacesTheSavedItemAndSavesADrop()
        {
            var trash = new GameObject("trash");
            var sword = Make<JETag>("sword", t => t.simple.idx = 3001);
            var bow = Make<JETag>("bow", t => t.simple.idx = 3002);
            // The placement for slot tag 7 is saved before the slot exists, so the first frame
            // must read it and move the sword under the slot.
            JEDragAndDropTagSlot.WritePlaceTag(Tag(7), sword);
            var slot = Make<JEDragAndDropTagSlot>("slot", s => { s.slotName = Tag(7); s.possibleTags.Add(sword); s.possibleTags.Add(bow); s.trashbin = trash; });
            PlayerLoop.Frame();
            Assert.Same(slot.transform, sword.transform.parent);

            // Swapping by reparenting, with the sword sent to the trash and the bow put in the
            // slot, is picked up on the next frame and saved as 3002 for tag 7.
            sword.transform.parent = trash.transform;
            bow.transform.parent = slot.transform;
            PlayerLoop.Frame();

            Assert.Equal(3002, JEDragAndDropTagSlot.ReadPlacedTag(Tag(7)));
        }

        [Fact]
        public void DragAndDropSlotPlacesAnOverrideGivenAfterItsPlacement()
        {
            var sword = Make<JETag>("sword", t => t.simple.idx = 3001);
            var bow = Make<JETag>("bow", t => t.simple.idx = 3002);
            JEDragAndDropTagSlot.WritePlaceTag(Tag(7), sword);
            var slot = Make<JEDragAndDropTagSlot>("slot", s => { s.slotName = Tag(7); s.possibleTags.Add(sword); s.possibleTags.Add(bow); s.trashbin = new GameObject("trash"); });
            PlayerLoop.Frame();

            // Set after the saved sword has already been placed; the next frame still moves the
            // bow under the slot.
            slot.overrideItem = bow;
            PlayerLoop.Frame();

            Assert.Same(slot.transform, bow.transform.parent);
        }

        [Fact]
        public void InfiniteModeShowsTheNextStageStartsItAndCountsCompletions()
        {
            Levels();
            // Registers an empty loading scene so loads triggered through PlayerLoop can complete.
            PlayerLoop.RegisterScene(JEMenuLoader.LoadingLevelName, () => { });
            var mode = Make<LoadLevelInfiniteLocationGroup>("infinite", m =>
            {
                m.infiniteLocation = Tag(5001);
                m.levels.Add(new LoadLevelLocationGroup.LevelInfo { levelTag = Tag(1001) });
                m.levels.Add(new LoadLevelLocationGroup.LevelInfo { levelTag = Tag(1002) });
                m.title = new GameObject("title").AddComponent<UILabel>();
                m.description = new GameObject("description").AddComponent<UILabel>();
                m.nbrTimesCompleted = new GameObject("count").AddComponent<UILabel>();
                m.play = new GameObject("play").AddComponent<ButtonClicked>();
            });
            // Title and count labels are filled as soon as Make returns, before any frame runs;
            // the title is that of the first listed level, 1001.
            Assert.Equal("Farm", mode.title.text);
            Assert.Equal("#1", mode.nbrTimesCompleted.text);
            PlayerLoop.Frame();

            // Clicking play and running 20 frames goes through the loading scene, with current tag
            // 1001.
            UICamera.Click(mode.play.gameObject);
            PlayerLoop.Run(20);
            Assert.Equal(JEMenuLoader.LoadingLevelName, Application.loadedLevelName);
            Assert.Equal(1001, GlobalStatistics.CurrentLevelTagName.idx);

            // Completing Level1 in this mode makes both LevelNbr for infinite tag 5001 and
            // LocalInfiniteLevelNumber read 1.
            GlobalStatistics.OnLevelLoad("Level1", false);
            GlobalStatistics.CurrentLevel.LevelCompleted = true;
            Assert.Equal(1, LoadLevelInfiniteLocationGroup.LevelNbr(Tag(5001)));
            Assert.Equal(1, LoadLevelInfiniteLocationGroup.LocalInfiniteLevelNumber);
            // InfiniteLevelTagName is static, so it is cleared here to keep later tests out of
            // infinite mode.
            GlobalStatistics.InfiniteLevelTagName = null;
        }

        [Fact]
        public void LoadLevelOnActivateSwitchesAtlasesAndLoadsThroughTheLoadingScene()
        {
            Levels();
            PlayerLoop.RegisterScene(JEMenuLoader.LoadingLevelName, () => { });
            var atlas = Make<UIAtlas>("atlas");
            var replacement = Make<UIAtlas>("hd");
            // runBeforeLevelLoad makes the switcher apply its atlas change in the same frame that
            // LoadLevelOnActivate starts the load of 1002.
            Make<JEAtlasSwitcher>("switcher", s => { s.runBeforeLevelLoad = true; s.atlasChanges = new[] { new JEAtlasSwitcher.AtlasRef { CurrentAtlas = atlas, ReplacementAtlas = replacement } }; });
            Make<LoadLevelOnActivate>("load", l => l.levelTag = Tag(1002));
            PlayerLoop.Frame();

            Assert.Same(replacement, atlas.replacement);
            Assert.Equal(1002, GlobalStatistics.CurrentLevelTagName.idx);
            Assert.Equal(JEMenuLoader.LoadingLevelName, Application.loadedLevelName);
        }

        [Fact]
        public void DebugTagsSetOrClearTheirTagsAndItemsOnce()
        {
            // The shield starts unset and unequipped, and the helmet starts set and equipped.
            var shield = Make<JEHeroItem>("shield", i => i.tag = Tag(3001));
            var helmet = Make<JEHeroItem>("helmet", i => i.tag = Tag(3002));
            Tag(3002).Set(true);
            helmet.IsEquipped = true;
            var debug = Make<JETagDebugEnableAndDisable>("debug", d =>
            {
                d.enableTags = new System.Collections.Generic.List<JETag> { d.gameObject.AddComponent<JETag>() };
                d.enableTags[0].simple = Tag(3001);
                d.disableTags = new System.Collections.Generic.List<JETag> { new GameObject("off").AddComponent<JETag>() };
                d.disableTags[0].simple = Tag(3002);
            });

            // No frame has run, so creating the debug component alone sets 3001 and equips the
            // shield, clears 3002 and unequips the helmet, and then disables the component so it
            // acts only once.
            Assert.True(Tag(3001).IsSet && shield.IsEquipped);
            Assert.False(Tag(3002).IsSet || helmet.IsEquipped);
            Assert.False(debug.enabled);
        }
    }
}
