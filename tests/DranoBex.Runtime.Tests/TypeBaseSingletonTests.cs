/*
 * Exercises the singleton bases against the engine host. For SingleMonoBase it covers the lazily
 * built scene and global instances with their container objects, conflict logging and freeing the
 * slot, and a holder whose type argument is another component. It also covers the plain SingleBase
 * and the MultipleMonoBase registry. Scene loads show which instances survive.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using DranoBex.Runtime.Type;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class TbAudio : SingleMonoBase<TbAudio> { }
    public class TbSave : SingleMonoBase<TbSave> { }
    /// <summary>
    /// TbMixer exposes the protected DestroyInstance and AssignInstance so the test can drive the
    /// slot directly.
    /// </summary>
    public class TbMixer : SingleMonoBase<TbMixer>
    {
        public void Drop() => DestroyInstance();
        public bool Assign(TbMixer mixer) => AssignInstance(mixer);
    }
    public class TbPlain : MonoBehaviour { }
    public class TbPlainHolder : SingleMonoBase<TbPlain> { }
    public class TbOtherHolder : SingleMonoBase<TbPlain> { }
    public class TbConfig : SingleBase<TbConfig> { TbConfig() { } }
    public class TbMisnamed : SingleBase<string> { }
    public class TbUnit : MultipleMonoBase<TbUnit> { }
    public class TbStray : MultipleMonoBase<TbUnit> { }

    public class TypeBaseSingletonTests
    {
        [Fact]
        public void InstLivesUnderTheSceneNodeAndGlobalInstUnderTheKeptNode()
        {
            EngineHost.Boot();
            var audio = TbAudio.Inst;
            Assert.Same(audio, TbAudio.Inst);
            // Inst names the object it builds after the type with an -I suffix and parents it
            // under a shared scene container. GlobalInst uses -GI and a container kept in
            // DontDestroyOnLoad.
            Assert.Equal("[TbAudio-I]", audio.name);
            Assert.Equal("[SingleInstance]", audio.transform.parent.name);
            var save = TbSave.GlobalInst;
            Assert.Equal("[TbSave-GI]", save.name);
            Assert.Equal("[GlobalSingleInstance]", save.transform.parent.name);
            Assert.Equal("DontDestroyOnLoad", save.gameObject.scene.name);

            EngineHost.LoadScene("Second");
            // Loading a scene destroys the scene instance while the global one is returned again.
            // The next Inst builds a fresh object in the new scene.
            Assert.True(audio == null);
            Assert.Same(save, TbSave.GlobalInst);
            var again = TbAudio.Inst;
            Assert.True(again != null && again != audio);
            Assert.Equal("Second", again.gameObject.scene.name);
        }

        [Fact]
        public void ConflictsAreLoggedAndDestroyInstanceFreesTheSlot()
        {
            EngineHost.Boot();
            var first = new GameObject("Mixer").AddComponent<TbMixer>();
            Assert.Same(first, TbMixer.Inst);
            // A component added by hand claims the empty slot at once, so no container object is
            // created.
            Assert.Null(GameObject.Find("[SingleInstance]"));

            TbMixer second = null;
            var log = TestLog.Capture(() => second = new GameObject("Mixer2").AddComponent<TbMixer>());
            // The second registration logs the conflict text twice and leaves the first in place.
            // Assign also refuses while the slot is held, yet both components are listed.
            Assert.Equal(2, Regex.Matches(log, "单例冲突").Count);
            Assert.Same(first, TbMixer.Inst);
            Assert.Same(first, TbMixer.InstSelf);
            Assert.False(second.Assign(second));
            Assert.Equal(new Component[] { first, second }, TbMixer.SpecificRuntimeClassInstance);

            // Setting Inst overrides only what Inst returns; Instance still gives the first
            // registered component.
            TbMixer.Inst = second;
            Assert.Same(second, TbMixer.Inst);
            Assert.Same(first, TbMixer.Instance);
            TbMixer.Inst = null;

            // DestroyInstance frees the slot immediately, so Assign succeeds. The object is gone
            // only after the next frame, when the list drops it.
            first.Drop();
            Assert.True(second.Assign(second));
            Assert.Same(second, TbMixer.Inst);
            EngineHost.Frame();
            Assert.True(first == null);
            Assert.Equal(new Component[] { second }, TbMixer.SpecificRuntimeClassInstance);

            second.Drop();
            EngineHost.Frame();
            // LazyInst returns null instead of building; Inst then creates one, which LazyInst
            // returns afterwards.
            Assert.Null(TbMixer.LazyInst);
            var made = TbMixer.Inst;
            Assert.Equal("[TbMixer-I]", made.name);
            Assert.Same(made, TbMixer.LazyInst);
        }

        [Fact]
        public void AComponentThatIsNotTWarnsAndInstCreatesTSeparately()
        {
            EngineHost.Boot();
            TbPlainHolder holder = null;
            var log = TestLog.Capture(() => holder = new GameObject("Holder").AddComponent<TbPlainHolder>());
            // A holder that is not T triggers a warning. Inst then builds a separate TbPlain,
            // while InstSelf keeps the holder.
            Assert.Contains("单例空警告", log);
            var plain = SingleMonoBase<TbPlain>.Inst;
            Assert.Equal("[TbPlain-I]", plain.name);
            Assert.Same(holder, SingleMonoBase<TbPlain>.InstSelf);
            Assert.Same(holder, SingleMonoBase<TbPlain>.InstanceSelfAs<TbPlainHolder>());
            // InstanceSelfAs casts the held holder, and asking for a different holder type throws.
            Assert.Throws<NotImplementedException>(() => SingleMonoBase<TbPlain>.InstanceSelfAs<TbOtherHolder>());
        }

        [Fact]
        public void SingleBaseBuildsOneInstanceAndMultipleMonoBaseIndexesItsRegistry()
        {
            var config = TbConfig.Instance;
            Assert.Same(config, TbConfig.Instance);
            Assert.Same(config, SingleBase<TbConfig>.InstanceSelf);
            // A second construction fails inside the private constructor, so reflection wraps the
            // error in TargetInvocationException.
            var twice = Assert.Throws<TargetInvocationException>(() => Activator.CreateInstance(typeof(TbConfig), true));
            Assert.Contains("已被实例化", twice.InnerException.Message);
            // A SingleBase whose type argument is not the class itself logs an error on
            // construction.
            Assert.Contains("[Error]", TestLog.Capture(() => new TbMisnamed()));

            EngineHost.Boot();
            var units = Enumerable.Range(0, 3).Select(i => new GameObject("Unit" + i).AddComponent<TbUnit>()).ToArray();
            Assert.Equal(3, TbUnit.Count);
            Assert.Equal(units.ToHashSet(), Enumerable.Range(0, 3).Select(TbUnit.GetInst).ToHashSet());
            // Index -1 counts from the end and gives the same unit as index 2. Index 3 logs an
            // out-of-range message and returns null.
            Assert.Same(TbUnit.GetInst(2), TbUnit.GetInst(-1));
            TbUnit missing = units[0];
            Assert.Contains("超出范围", TestLog.Capture(() => missing = TbUnit.GetInst(3)));
            Assert.Null(missing);
            // A member under another type's registry is logged and not added, so Count stays 3. A
            // scene load empties the registry.
            Assert.Contains("多例系统成员类型错误", TestLog.Capture(() => new GameObject("Stray").AddComponent<TbStray>()));
            Assert.Equal(3, TbUnit.Count);
            EngineHost.LoadScene("Next");
            Assert.Equal(0, TbUnit.Count);
        }
    }
}
