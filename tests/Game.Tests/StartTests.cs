using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : SceneTest
    {
        public StartTests()
        {
            // as a fresh start has it: no level picked in a menu
            GlobalStatistics.CurrentLevelTagName = null;
            Assets.Scripts.System.UI.JEStartLevel.isActive = false;
        }

        [Fact]
        public void StartPlaysATowerDefenceLevelThenASniperLevelAndQuitsCleanly()
        {
            Assert.Equal(0, Program.Main());
            Assert.True(GlobalStatistics.CurrentLevel.LevelCompleted);
            Assert.True(JEDamageGroup.KillsOfType(new JETag.JETagSimple { idx = 2001 }) > 0); // counted while the game runs
            Assert.Equal("Sniper", Application.loadedLevelName);
            Assert.True(Application.quitRequested);
        }
    }
}
