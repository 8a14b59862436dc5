using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// Starts each test on an empty engine, as a level load does, with the saved values in a folder
    /// of the test's own.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        readonly string saves = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected SceneTest()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", saves);
            PlayerPrefs.Reload();
            PlayerLoop.Reset();
            UnityEngine.Random.InitState(1);
        }

        /// <summary>A new object with one component, its inspector fields set before it wakes, as a scene holds it.</summary>
        protected static T Make<T>(string name, Action<T> inspector = null, GameObject parent = null) where T : Component
        {
            T component = null;
            PlayerLoop.BuildScene(() =>
            {
                var go = new GameObject(name);
                if (parent != null) go.transform.parent = parent.transform;
                component = go.AddComponent<T>();
                inspector?.Invoke(component);
            });
            return component;
        }

        public void Dispose()
        {
            Xunit.Assert.Empty(PlayerLoop.errors);
            PlayerLoop.Reset();
            if (Directory.Exists(saves)) Directory.Delete(saves, true);
        }
    }
}
