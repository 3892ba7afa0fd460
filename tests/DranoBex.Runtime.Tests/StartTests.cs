/*
 * Checks the engine boot sequence: the logged stage banners must appear in the order of the
 * RuntimeInitializeLoadType stages. A SingleMonoBase manager made during boot must be guided once
 * and registered in PlayMode.guidances, and after a scene load only the new manager remains there.
 */
using System;
using System.Linq;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Counts the guidance calls so the test can see each instance guided once.
    /// </summary>
    public class GuidedManager : SingleMonoBase<GuidedManager>
    {
        public int guided;
        protected override void OnGuidance() => guided++;
    }

    public class StartTests
    {
        [Fact]
        public void BootRunsTheHooksInUnityOrderAndGuidesTheSceneOnLoad()
        {
            GuidedManager manager = null;
            // The callback creates the manager during boot, and the log output is captured for the
            // stage banners.
            var output = TestLog.Capture(() => EngineHost.Boot(() => manager = new GameObject("Manager").AddComponent<GuidedManager>()));

            var stages = new[] { "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad", "AfterSceneLoad" };
            var lines = output.Split('\n');
            // Finds the first log line holding each stage's banner; -1 means the stage was never
            // logged.
            var at = stages.Select(s => Array.FindIndex(lines, l => l.Contains($">>>>>>> {s} <<<<<<<"))).ToArray();
            Assert.All(at, i => Assert.True(i >= 0));
            // The indices already being ascending shows the stages ran in the listed order.
            Assert.Equal(at.OrderBy(i => i), at);
            Assert.Equal(1, manager.guided);
            Assert.Contains(manager, DranoBex.PlayMode.guidances);

            EngineHost.LoadScene("Second", () => manager = new GameObject("Manager").AddComponent<GuidedManager>());
            Assert.Equal(1, manager.guided);
            // After the load, the new manager is guided once and is the single registered
            // guidance.
            Assert.Single(DranoBex.PlayMode.guidances);
        }
    }
}
