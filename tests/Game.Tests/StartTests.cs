using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : SceneTest
    {
        [Fact]
        public void StartPlaysTheLevelSceneAndQuitsCleanly()
        {
            Assert.Equal(0, Program.Main());
            Assert.Equal("Level", Application.loadedLevelName);
            Assert.True(Application.quitRequested);
        }
    }
}
