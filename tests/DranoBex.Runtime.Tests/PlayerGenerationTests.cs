/*
 * Checks the scene-building helpers of GenMethod and BaseGenerate<T>. They extract every component
 * of a type from a hierarchy into stripped clones, copy a component's public values, clone an
 * object down to one component, and find or make named children. Destruction takes effect at the
 * end of a frame, so tests that count children or components run EngineHost.Frame first.
 */
using System.Linq;
using DranoBex.Runtime.Generation;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Wraps GenMethod members under short names so the tests can call them on an instance.
    /// </summary>
    public class PlayerExtractor : GenMethod
    {
        public void Extract<T>(Transform root, string name) where T : Component => ExtractAllComponent<T>(root, name);
        public GameObject Node(string name, Transform parent = null) => CreatOrGetGameNode(name, parent);
        public void Clear(GameObject target) => DieSonless(target);
    }

    public class PlayerGenerationTests : PlayerScene
    {
        /// <summary>
        /// Gives the child names in order, so tests check order as well as content.
        /// </summary>
        static string[] Names(Transform t) => t.GetChildren().Select(c => c.name).ToArray();

        [Fact]
        public void ExtractsEachComponentOfTheChildrenIntoAStrippedClone()
        {
            var level = new GameObject("Level").AddComponent<PlayerExtractor>();
            var wall = new GameObject("Wall");
            wall.transform.SetParent(level.transform, false);
            wall.AddComponent<BoxCollider>().center = new Vector3(1, 2, 3);
            wall.AddComponent<Rigidbody>();
            var brick = new GameObject("Brick");
            brick.transform.SetParent(wall.transform, false);
            brick.AddComponent<BoxCollider>();

            level.Extract<BoxCollider>(level.transform, "Colliders");
            EngineHost.Frame();

            // Children come before their parent; each clone follows its numbered node.
            var holder = level.transform.Find("Colliders");
            // Brick is nested in Wall yet still collected, so the search reaches every depth.
            Assert.Equal(new[] { "component.0", "Brick(Clone)", "component.1", "Wall(Clone)" }, Names(holder));
            var wallCopy = holder.Find("Wall(Clone)").gameObject;
            Assert.Equal(new Vector3(1, 2, 3), wallCopy.GetComponent<BoxCollider>().center);
            // The clone keeps the BoxCollider with its center but loses the Rigidbody, while the
            // source Wall keeps its own.
            Assert.Null(wallCopy.GetComponent<Rigidbody>());
            Assert.NotNull(wall.GetComponent<Rigidbody>());

            // Again: the holder is reused and its old clones are neither kept nor extracted.
            level.Extract<BoxCollider>(level.transform, "Colliders");
            EngineHost.Frame();
            // Only the clone names are compared; the level still has two children, Wall and the
            // reused holder.
            Assert.Equal(new[] { "Brick(Clone)", "Wall(Clone)" }, Names(holder).Where(n => n.EndsWith("(Clone)")));
            Assert.Equal(2, Names(level.transform).Length);

            // Twice in one frame: the old children, only marked for destruction, are not reused.
            level.Extract<BoxCollider>(level.transform, "Colliders");
            level.Extract<BoxCollider>(level.transform, "Colliders");
            EngineHost.Frame();
            // After the frame the holder holds exactly one set, as after a single call.
            Assert.Equal(new[] { "component.0", "Brick(Clone)", "component.1", "Wall(Clone)" }, Names(holder));
        }

        [Fact]
        public void CopiesTheComponentsPublicValues()
        {
            var source = new GameObject("Source").AddComponent<BoxCollider>();
            source.center = new Vector3(1, 2, 3);
            source.size = new Vector3(4, 5, 6);
            source.isTrigger = true;
            var target = new GameObject("Target").AddComponent<BoxCollider>();

            // The call returns the target it filled, and center, size and isTrigger all arrive.
            Assert.Same(target, BaseGenerate<StairsGeneration>.CopyComponentToAnother(source, target));
            Assert.Equal(new Vector3(1, 2, 3), target.center);
            Assert.Equal(new Vector3(4, 5, 6), target.size);
            Assert.True(target.isTrigger);

            BoxCollider missing = null;
            // A null target gives null and a warning instead of an exception.
            var log = TestLog.Capture(() => Assert.Null(BaseGenerate<StairsGeneration>.CopyComponentToAnother(source, missing)));
            Assert.Contains("[Warning] Source or target component is null", log);
        }

        [Fact]
        public void ClonesAnObjectKeepingOnlyTheComponentAsked()
        {
            var source = new GameObject("Crate");
            source.AddComponent<BoxCollider>().size = new Vector3(2, 2, 2);
            source.AddComponent<Rigidbody>();
            source.AddComponent<PlayerExtractor>();

            // The copy is a new object; its other components go at the frame's end, hence the
            // Frame call.
            var box = BaseGenerate<StairsGeneration>.CopyComponentToNew<BoxCollider>(source, out var copy);
            EngineHost.Frame();

            Assert.Same(copy.GetComponent<BoxCollider>(), box);
            Assert.Equal(new Vector3(2, 2, 2), box.size);
            // Only Transform and BoxCollider remain on the copy, while the source keeps all four:
            // Transform, BoxCollider, Rigidbody and PlayerExtractor.
            Assert.Equal(new[] { typeof(Transform), typeof(BoxCollider) }, copy.GetComponents<Component>().Select(c => c.GetType()));
            Assert.Equal(4, source.GetComponents<Component>().Length);
        }

        [Fact]
        public void GetsOrCreatesADirectChildAndClearsChildren()
        {
            var gen = new GameObject("Gen").AddComponent<PlayerExtractor>();
            var props = gen.Node("Props");
            Assert.Same(gen.transform, props.transform.parent);
            // A second call with the same name returns the existing child.
            Assert.Same(props, gen.Node("Props"));

            var shelf = new GameObject("Shelf").transform;
            var shelfProps = gen.Node("Props", shelf);
            Assert.Same(shelf, shelfProps.transform.parent);
            // A parent argument makes a separate Props under that parent.
            Assert.NotSame(props, shelfProps);

            // Only direct children are matched.
            var deep = gen.Node("Deep", props.transform);
            // Deep under Props is not found from the top, so a second Deep appears directly under
            // Gen.
            Assert.NotSame(deep, gen.Node("Deep"));

            // Clear destroys the children but keeps props itself.
            gen.Clear(props);
            EngineHost.Frame();
            Assert.Equal(0, props.transform.childCount);
            Assert.NotNull(props);
            // Gen's own children are Props and the Deep made at the top level.
            Assert.Equal(new[] { "Props", "Deep" }, Names(gen.transform));
        }
    }
}
