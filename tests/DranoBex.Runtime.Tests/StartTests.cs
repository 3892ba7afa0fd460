using System;
using System.IO;
using System.Linq;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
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
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            GuidedManager manager = null;
            try { EngineHost.Boot(() => manager = new GameObject("Manager").AddComponent<GuidedManager>()); }
            finally { Console.SetOut(previous); }

            var stages = new[] { "SubsystemRegistration", "AfterAssembliesLoaded", "BeforeSplashScreen", "BeforeSceneLoad", "AfterSceneLoad" };
            var lines = output.ToString().Split('\n');
            var at = stages.Select(s => Array.FindIndex(lines, l => l.Contains($">>>>>>> {s} <<<<<<<"))).ToArray();
            Assert.All(at, i => Assert.True(i >= 0));
            Assert.Equal(at.OrderBy(i => i), at);
            Assert.Equal(1, manager.guided);
            Assert.Contains(manager, DranoBex.PlayMode.guidances);

            EngineHost.LoadScene("Second", () => manager = new GameObject("Manager").AddComponent<GuidedManager>());
            Assert.Equal(1, manager.guided);
            Assert.Single(DranoBex.PlayMode.guidances);
        }
    }
}
