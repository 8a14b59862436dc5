/*
 * Tests that the achievement manager polls its challenges on a timer, and that each challenge type
 * completes from the counters it reads: god-skill uses, research nodes, level time and kills. The
 * constructor clears the static manager and level names and loads "level1", so every test starts
 * from the same level state. The helpers build a manager with its notification labels, hang
 * challenges under its game object, and feed counters through saved ints or the death descriptor
 * group. Time moves only through PlayerLoop, so a completion shows only after a poll has run.
 */
using System;
using Assets.Scripts.System.Common;
using Assets.Scripts.System.Level;
using Assets.Scripts.System.Security;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ChallengeJobsTests : SceneTest
    {
        /// <summary>
        /// Only the idx values matter here: UseSkill keys the saved use count on them, and the
        /// god-skill challenges match on them.
        /// </summary>
        static readonly JETag.JETagSimple Earth = new JETag.JETagSimple { idx = 7001 };
        static readonly JETag.JETagSimple Spirit = new JETag.JETagSimple { idx = 7002 };

        /// <summary>A fresh level "level1", as a level load leaves the statics, and no manager yet.</summary>
        public ChallengeJobsTests()
        {
            JEAchievementManager.manager = null;
            GlobalStatistics.CurrentLevelTagName = null;
            GlobalStatistics.InfiniteLevelTagName = null;
            // OnLevelLoad looks "level1" up in this list, which gives the current level the tag
            // 1001.
            Make<JELevelList>("levels", l => l.levels.Add(new JELevelData.JELevelRelationData { levelName = "level1", tagName = new JETag.JETagSimple { idx = 1001 } }));
            GlobalStatistics.OnLevelLoad("level1", false);
        }

        static JEAchievementManager Manager()
        {
            // The notification's labels and trigger are children of its game object; the tests
            // read their text and triggered flag to see what a completed tier showed.
            return Make<JEAchievementManager>("achievements", m => m.notification = Make<JEGUIAchievementNotification>("notification", n =>
            {
                n.title = Make<UILabel>("title", null, n.gameObject);
                n.description = Make<UILabel>("description", null, n.gameObject);
                n.coins = Make<UILabel>("coins", null, n.gameObject);
                n.onNotification = Make<OnTriggerInteraction>("shown", null, n.gameObject);
            }, m.gameObject));
        }

        static T Challenge<T>(JEAchievementManager manager, Action<T> inspector) where T : JEChallange
        {
            // Every challenge is named after its type and parented under the manager's game
            // object, so it sits beside the notification.
            return Make<T>(typeof(T).Name, inspector, manager.gameObject);
        }

        static JEChallengeGodSkills EarthSkills(JEAchievementManager manager)
        {
            // Two tiers: two uses pay 100 coins, and three uses counted after collecting pay 250,
            // so both tiers together pay 100 + 250 = 350.
            return Challenge<JEChallengeGodSkills>(manager, c =>
            {
                c.achievement = JEAchievementManager.Achievements.God_Skills_Earth_04;
                c.achievementID = "earth";
                c.skillsToCheck.Add(Earth);
                c.achievements.Add(new JEChallengeGodSkills.BuildChallenge { title = "Earth I", description = "Use it twice", coins = 100, nbrTimes = 2 });
                c.achievements.Add(new JEChallengeGodSkills.BuildChallenge { title = "Earth II", description = "Use it 3 times", coins = 250, nbrTimes = 3 });
            });
        }

        /// <summary>Runs a little over the manager's two-second interval: one poll.</summary>
        static void Poll()
        {
            // At the 30 frames a second that the level tests measure, 61 frames are just over two
            // seconds. The first test shows that 50 frames are too few and 11 more are enough.
            PlayerLoop.Run(61);
        }

        /// <summary>One more use of a god skill, in its saved count as the game saves it.</summary>
        static void UseSkill(JETag.JETagSimple tag)
        {
            // The count is read back through SkillUsed before it is written, so each call adds
            // exactly one; two calls from nothing leave 2.
            JEDataAccess.SetInt("godSkillUsed" + tag.idx, JETDGodObject.SkillUsed(tag) + 1);
        }

        static void Kill(Globals.TargetType target, Globals.TargetExactType exact = Globals.TargetExactType.Zombie, Globals.DamageType damage = Globals.DamageType.Normal)
        {
            // Every kill adds one descriptor; by default it is a zombie killed by normal damage.
            GlobalStatistics.DeathDescGroup.AddDescriptor(target, exact, damage);
        }

        /// <summary>
        /// A completed tier becomes visible only on the first poll after two seconds. That poll
        /// stores the completion, fills the notification from tier 0 and reports 100 percent.
        /// </summary>
        [Fact]
        public void ManagerPollsEveryTwoSecondsAndSavesNotifiesAndReportsACompletedTier()
        {
            // Signing in lets the manager report progress; the polling-stops test shows that
            // nothing is reported without it.
            Social.localUser.Authenticate(null);
            var manager = Manager();
            var earth = EarthSkills(manager);
            // This frame runs before any use is recorded, so the 50 and 11 frames below count from
            // a started manager.
            PlayerLoop.Frame();
            UseSkill(Earth);
            UseSkill(Earth);
            PlayerLoop.Run(50);
            Assert.False(earth.completed);

            PlayerLoop.Run(11);

            Assert.True(earth.completed);
            // Completion is kept in saved data under this key, so it would outlive a restart.
            Assert.True(JEDataAccess.GetBool("challenges3s0", false));
            Assert.True(earth.triggerGUICompleted);
            Assert.True(manager.notification.onNotification.triggered);
            Assert.Equal(new[] { "Earth I", "Use it twice", "100" }, new[] { manager.notification.title.text, manager.notification.description.text, manager.notification.coins.text });
            // The report carries the achievementID "earth" and 100, the percent of the tier
            // reached.
            Assert.Equal(new[] { "progress earth 100" }, Social.reports);
            Assert.True(manager.ReadyToBeCollected);
        }

        /// <summary>
        /// Collect pays 40 + 100 = 140 and moves to tier 1. The uses made before collecting do not
        /// count toward tier 1: of three uses in all, two were spent, so Current is 1 of 3, and it
        /// stays so after prefs are reloaded and a new manager is built.
        /// </summary>
        [Fact]
        public void CollectPaysTheTierAndTheNextTierCountsAfreshAlsoAfterARestart()
        {
            var manager = Manager();
            var earth = EarthSkills(manager);
            UseSkill(Earth);
            UseSkill(Earth);
            Poll();
            GlobalStatistics.AllaMynt = 40;

            earth.Collect();

            Assert.Equal(140, GlobalStatistics.AllaMynt);
            Assert.Equal(1, earth.step);
            Assert.False(earth.completed);
            Assert.Equal("Earth II", earth.ChallengeTitleText());
            UseSkill(Earth);
            // Reset, Reload and clearing the manager stand for a game restart; only saved data
            // carries over.
            PlayerLoop.Reset();
            PlayerPrefs.Reload();
            JEAchievementManager.manager = null;
            manager = Manager();
            earth = EarthSkills(manager);
            PlayerLoop.Frame();

            Assert.Same(earth, JEAchievementManager.GetChallenge(JEAchievementManager.Achievements.God_Skills_Earth_04));
            Assert.Equal(new[] { 1, 3 }, new[] { earth.Current(), earth.Max() });
            Assert.Equal(1f / 3f, earth.Progress(), 4);
            // Total and TotalCompleted count the tiers of the one challenge: two tiers, one of
            // them collected.
            Assert.Equal(2, manager.Total);
            Assert.Equal(1, manager.TotalCompleted);
            Assert.False(manager.ReadyToBeCollected);
        }

        /// <summary>
        /// Only tags listed in skillsToCheck count. The use of 7003 is ignored, so Earth's single
        /// use leaves 1 of 2, and one Spirit use makes 2.
        /// </summary>
        [Fact]
        public void GodSkillChallengeSumsTheUsesOfItsSkillsOnly()
        {
            var spirit = Challenge<JEChallengeGodSkills>(Manager(), c =>
            {
                c.achievement = JEAchievementManager.Achievements.God_Skills_Spirit_05;
                c.skillsToCheck.AddRange(new[] { Earth, Spirit });
                c.achievements.Add(new JEChallengeGodSkills.BuildChallenge { nbrTimes = 2 });
            });
            UseSkill(Earth);
            UseSkill(new JETag.JETagSimple { idx = 7003 });
            Poll();
            Assert.False(spirit.completed);

            UseSkill(Spirit);
            Poll();

            Assert.True(spirit.completed);
        }

        /// <summary>
        /// With no list of its own, the challenge takes the three nodes that have a save id and
        /// skips the unsaved one. Setting 5002 gives 1 of 2 = 0.5, and adding 5000 completes it.
        /// </summary>
        [Fact]
        public void ResearchChallengeWithoutAListCountsEveryResearchNodeDone()
        {
            Make<JETDResearchManagerLogic>("research", r =>
            {
                for (int i = 0; i < 3; i++)
                    r.allResearchNodes.Add(Make<JEResearchTreeNode>("node" + i, n => n.saveId.idx = 5000 + i, r.gameObject));
                r.allResearchNodes.Add(Make<JEResearchTreeNode>("unsaved", null, r.gameObject));
            });
            var research = Challenge<JEChallengeResearch>(Manager(), c =>
            {
                c.achievement = JEAchievementManager.Achievements.Research_Total_07;
                c.achievements.Add(new JEChallengeResearch.ResearchChallenge { nbrResearches = 2 });
            });
            new JETag.JETagSimple { idx = 5002 }.Set(true);
            Poll();
            Assert.Equal(0.5f, research.Progress());

            new JETag.JETagSimple { idx = 5000 }.Set(true);
            Poll();

            Assert.Equal(3, research.researchesToCheck.Count);
            Assert.True(research.completed);
        }

        /// <summary>
        /// A limit of 60 seconds: a level finished at 75 seconds leaves the challenge open, and one
        /// finished at 58 seconds completes it and shows the notification.
        /// </summary>
        [Fact]
        public void TimeChallengeCompletesWhenTheLevelIsDoneWithinTheLimit()
        {
            var manager = Manager();
            var time = Challenge<JEChallangeTime>(manager, c => c.levelCompletionTime = 60f);
            JELevelData level = GlobalStatistics.CurrentLevel;
            level.currentPlayTime = 75f;
            level.LevelCompleted = true;
            Poll();
            Assert.False(time.completed);

            level.currentPlayTime = 58f;
            level.LevelCompleted = true;
            Poll();

            Assert.True(time.completed);
            Assert.True(manager.notification.onNotification.triggered);
        }

        static JEChallangeKill InfantryKills(JEAchievementManager manager, bool timerUsed, bool historic = false)
        {
            return Challenge<JEChallangeKill>(manager, c =>
            {
                c.achievement = JEAchievementManager.Achievements.Kills_Defender_03;
                c.killsToCount.Add(new JEGUIStatisticsScreen.Group { TargetType = Globals.TargetType.Infantry });
                c.nbrRequired = 2;
                c.timerUsed = timerUsed;
                c.useHistoricData = historic;
            });
        }

        /// <summary>
        /// The group matches on target type only. The Building kill is ignored, and the second
        /// Infantry kill still counts although its exact type and damage differ, reaching the 2
        /// required.
        /// </summary>
        [Fact]
        public void KillChallengeCountsTheMatchingDeathsInItsWindow()
        {
            var kills = InfantryKills(Manager(), true);
            Kill(Globals.TargetType.Infantry);
            Kill(Globals.TargetType.Building);
            Poll();
            Assert.False(kills.completed);

            Kill(Globals.TargetType.Infantry, Globals.TargetExactType.Soldier, Globals.DamageType.Fire);
            Poll();

            Assert.True(kills.completed);
        }

        /// <summary>
        /// Run(30 * 300) lets the window of the first kill run out. The next window lasts long
        /// enough for the kills of two polls to add up, so two kills leave it at 2 of 3 and the
        /// third completes it.
        /// </summary>
        [Fact]
        public void KillWindowRestartsWithItsFullTime()
        {
            var kills = Challenge<JEChallangeKill>(Manager(), c =>
            {
                c.killsToCount.Add(new JEGUIStatisticsScreen.Group { TargetType = Globals.TargetType.Infantry });
                c.nbrRequired = 3;
                c.timerUsed = true;
            });
            Kill(Globals.TargetType.Infantry);
            Poll();
            PlayerLoop.Run(30 * 300);
            Kill(Globals.TargetType.Infantry);
            Kill(Globals.TargetType.Infantry);
            Poll();
            Assert.False(kills.completed);

            Kill(Globals.TargetType.Infantry);
            Poll();

            Assert.True(kills.completed);
        }

        /// <summary>
        /// The two kills before the window ran out are dropped, so the two after it give 2 of 3 and
        /// the challenge stays open.
        /// </summary>
        [Fact]
        public void KillsOfAnExpiredWindowDoNotCountInTheNext()
        {
            var kills = InfantryKills(Manager(), true);
            kills.nbrRequired = 3;
            Kill(Globals.TargetType.Infantry);
            Poll();
            Kill(Globals.TargetType.Infantry);
            Poll();
            PlayerLoop.Run(30 * 300);
            Kill(Globals.TargetType.Infantry);
            Kill(Globals.TargetType.Infantry);
            Poll();

            Assert.False(kills.completed);
        }

        [Fact]
        public void DeathRecordsMatchNoneOnlyWhenAskedAndLifetimeCountsOutliveTheLevel()
        {
            Kill(Globals.TargetType.Infantry, Globals.TargetExactType.Soldier, Globals.DamageType.Fire);
            Kill(Globals.TargetType.Infantry, Globals.TargetExactType.None, Globals.DamageType.None);
            // With the final argument true, a None field in the query matches any value, so both
            // Infantry records are found. With false, only the record whose fields are literally
            // None matches.
            Assert.Equal(2, GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.Infantry, Globals.TargetExactType.None, Globals.DamageType.None, true).Count);
            Assert.Single(GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.Infantry, Globals.TargetExactType.None, Globals.DamageType.None, false));
            Assert.Empty(GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.Building, Globals.TargetExactType.None, Globals.DamageType.None, true));

            // Loading a level clears the per-level records, yet the historic count below still
            // finds both kills.
            GlobalStatistics.OnLevelLoad("level1", false);
            Assert.Empty(GlobalStatistics.DeathDescGroup.LookUpDescriptors(Globals.TargetType.None, Globals.TargetExactType.None, Globals.DamageType.None, true));
            var kills = InfantryKills(Manager(), false, true);
            Poll();

            Assert.Equal(2, kills.historicKills);
            Assert.True(kills.completed);
            var untyped = Make<JEChallangeKill>("untyped", c => { c.useHistoricData = true; c.killsToCount.Add(new JEGUIStatisticsScreen.Group()); });
            // A historic group with no target type makes LoadFromData throw.
            Assert.Throws<UnityException>(untyped.LoadFromData);
        }

        /// <summary>
        /// Once the only challenge is complete and waiting to be collected, the manager disables
        /// itself and saves the completed flag. Without sign-in, nothing goes into Social.reports.
        /// </summary>
        [Fact]
        public void PollingStopsOnceNothingIsOpenAndNothingIsReportedWithoutSignIn()
        {
            var manager = Manager();
            var earth = EarthSkills(manager);
            UseSkill(Earth);
            UseSkill(Earth);
            Poll();

            Assert.True(earth.completed);
            Assert.False(manager.enabled);
            Assert.True(JEDataAccess.GetBool("challengesCompleted", false));
            Assert.Empty(Social.reports);
        }

        /// <summary>
        /// Collect pays whether or not a poll has run. Two uses pay 100, three more pay 250, and a
        /// third Collect after the last tier adds nothing: 100 + 250 = 350.
        /// </summary>
        [Fact]
        public void AfterTheLastTierTheChallengeStaysCompleteAndPaysNoMore()
        {
            var earth = EarthSkills(Manager());
            PlayerLoop.Frame();
            UseSkill(Earth);
            UseSkill(Earth);
            earth.Collect();
            for (int i = 0; i < 3; i++)
                UseSkill(Earth);
            earth.Collect();

            earth.Collect();

            Assert.Equal(350, GlobalStatistics.AllaMynt);
            Assert.True(earth.completed && earth.maxLevelReached);
            Assert.Equal(1f, earth.Progress());
            Assert.Equal(2, JEAchievementManager.manager.TotalCompleted);
            Assert.False(JEAchievementManager.manager.ReadyToBeCollected);
        }
    }
}
