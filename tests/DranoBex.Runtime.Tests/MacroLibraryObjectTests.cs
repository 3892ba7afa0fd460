/*
 * Builds small GameObject hierarchies inside EngineHost.Boot and checks the MacroObject scene and
 * Transform helpers against them. The helpers covered are scene-root and component queries, parent
 * and path lookups, ordered child walks with depth limits and component filters, lookups over
 * lists of nodes, and deferred destruction. Each test creates its nodes in the boot callback,
 * keeps them in locals, then asserts on their names or identity. Destruction shows only after
 * EngineHost.Frame runs, so the counts taken before and after a frame differ. ObjMarkA and
 * ObjMarkB are empty marker components that the filters and lookups search for.
 */
using System.Linq;
using DranoBex.Runtime.MacroLibrary;
using UnityEngine;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    /// <summary>
    /// Empty marker components with no behaviour; the tests tell nodes apart by which of them a
    /// node carries.
    /// </summary>
    public class ObjMarkA : MonoBehaviour { }
    public class ObjMarkB : MonoBehaviour { }

    public class MacroLibraryObjectTests
    {
        /// <summary>
        /// Creates a node with the given components. A given parent is attached with
        /// worldPositionStays false, so the local transform values are kept; a null parent leaves
        /// the node as a scene root.
        /// </summary>
        static Transform Node(string name, Transform parent, params System.Type[] components)
        {
            var t = new GameObject(name, components).transform;
            if (parent != null) t.SetParent(parent, false);
            return t;
        }

        /// <summary>
        /// Joins node names with commas so a whole traversal order can be compared as one string,
        /// e.g. "A1,A2".
        /// </summary>
        static string Names(System.Collections.Generic.IEnumerable<Transform> ts) => string.Join(",", ts.Select(t => t.name));

        // Root ─ Body ─ Arm ─ Hand(B)
        //      └ Head(B)
        [Fact]
        public void SceneQueriesFindPathsComponentsAndDestroyChildren()
        {
            Transform root = null, body = null, arm = null, hand = null, head = null;
            // The nodes are made inside the boot callback, so they land in the first scene, where
            // Root is the only root; the root-list assertions below depend on that.
            EngineHost.Boot(() =>
            {
                root = Node("Root", null, typeof(ObjMarkA));
                body = Node("Body", root);
                arm = Node("Arm", body);
                hand = Node("Hand", arm, typeof(ObjMarkB));
                head = Node("Head", root, typeof(ObjMarkB));
            });
            Transform lamp = null;
            // Lamp is created while the additive "Extra" scene loads, so it becomes a root of that
            // second scene and comes after Root in the all-scenes list.
            EngineHost.LoadScene("Extra", () => lamp = Node("Lamp", null, typeof(ObjMarkB)), UnityEngine.SceneManagement.LoadSceneMode.Additive);

            Assert.Equal(new[] { "Root", "Lamp" }, MacroObject.GetAllSceneRootGameObjects().Select(g => g.name));
            // An additive load keeps the first scene active.
            Assert.Equal(new[] { "Root" }, MacroObject.GetActiveSceneRootGameObjects().Select(g => g.name));
            // Across all scenes, Hand (under Body) comes before Root's other child Head, and Lamp
            // from the second scene comes last.
            Assert.Equal(new[] { hand, head, lamp }, MacroObject.GetAllSceneComponents<ObjMarkB>().Select(c => c.transform));
            // Lamp is absent here because the active scene is the first one, and Head, a direct
            // child of Root, comes before the deeper Hand.
            Assert.Equal(new[] { head, hand }, MacroObject.FindComponentInScene<ObjMarkB>().Select(c => c.transform));
            // Parents are listed from nearest to farthest, ending at the scene root.
            Assert.Equal("Arm,Body,Root", Names(hand.GetParents()));
            // The path runs from the scene root down to the node itself, joined with backslashes.
            Assert.Equal("Root\\Body\\Arm\\Hand", hand.GetFamilyStaticName());

            // The path begins with the root's own name and uses '/' between segments.
            Assert.True(root.FindFamilyMember("Root/Body/Arm/Hand", out var found));
            Assert.Same(hand, found);
            // Each misspelt segment still matches its node (Rot to Root, Bdy to Body, Arms to
            // Arm), so the three segments end at Arm.
            Assert.True(root.FindFamilyMemberFuzzy(new[] { "Rot", "Bdy", "Arms" }, out found));
            Assert.Same(arm, found);
            Assert.Same(hand.GetComponent<ObjMarkB>(), root.GetComponentInRecursionChildren<ObjMarkB>(3));

            // The first call adds ObjMarkA to Body and later calls return that same instance, so
            // the GameObject overload gets it too and Body ends up with exactly one.
            var added = body.GetComponentAnyway<ObjMarkA>();
            Assert.Same(added, body.gameObject.GetComponentAnyway<ObjMarkA>());
            Assert.Single(body.GetComponents<ObjMarkA>());

            // Both children are still attached right after the call. Once a frame runs, Root is
            // empty and the old Hand reference compares equal to null through Unity's overloaded
            // equality.
            root.DestroyChildren();
            Assert.Equal(2, root.childCount);
            EngineHost.Frame();
            Assert.Equal(0, root.childCount);
            Assert.True(hand == null);
        }

        // A ─ A1 ─ A11
        //   │    └ A12
        //   └ A2 ─ A21
        [Fact]
        public void ChildWalksKeepTheirOrderDepthAndFilters()
        {
            Transform a = null, a11 = null;
            EngineHost.Boot(() =>
            {
                a = Node("A", null);
                var a1 = Node("A1", a);
                a11 = Node("A11", a1, typeof(ObjMarkB));
                Node("A12", a1);
                var a2 = Node("A2", a, typeof(ObjMarkA));
                Node("A21", a2, typeof(ObjMarkB));
            });

            // Only direct children are listed, in sibling order; a recursion depth of 1 gives the
            // same list.
            Assert.Equal("A1,A2", Names(a.GetChildren()));
            Assert.Equal("A1,A2", Names(a.GetChildrenRecursion(1)));
            // At depth 2 each child's subtree comes before the child itself: A11 and A12, then A1,
            // then A21, then A2.
            Assert.Equal("A11,A12,A1,A21,A2", Names(a.GetChildrenRecursion(2)));
            // The start node comes first, then each node is followed by its own subtree.
            Assert.Equal("A,A1,A11,A12,A2,A21", Names(a.GetChildrenBFS()));
            // The depth-first walk leaves out the start, ends after A2's only child, and a leaf has nothing below it.
            Assert.Equal("A1,A11,A12,A2,A21", Names(a.GetChildrenDFS().Take(10)));
            Assert.Empty(a11.GetChildrenDFS().Take(10));
            // A2 holds the black component: its subtree is cut, and it is yielded only on request.
            Assert.Equal("A,A1,A11,A12", Names(a.GetChildrenBFS<ObjMarkA>()));
            // With the flag set, A2 itself is yielded right after A, ahead of A1's branch, while
            // its child A21 stays cut.
            Assert.Equal("A,A2,A1,A11,A12", Names(a.GetChildrenBFS<ObjMarkA>(true)));
            // A component that is both black and white is descended.
            Assert.Equal("A,A1,A11,A12,A2,A21", Names(a.GetChildrenBFS<ObjMarkA, ObjMarkA>()));
            // A2 carries ObjMarkA but not ObjMarkB, so its subtree stays cut and A21 is not
            // reached.
            Assert.Equal("A,A1,A11,A12", Names(a.GetChildrenBFS<ObjMarkA, ObjMarkB>()));

            // Depth 1 looks at A1 and A2 only; depth 2 finds A11 first.
            Assert.Null(a.GetComponentInRecursionChildren<ObjMarkB>(1));
            Assert.Equal("A11", a.GetComponentInRecursionChildren<ObjMarkB>(2).name);
            // With no depth given, every level is searched in the same subtree-first order, so A11
            // comes before A21; at depth 1 neither A1 nor A2 carries ObjMarkB.
            Assert.Equal(new[] { "A11", "A21" }, a.GetComponentsInRecursionChildren<ObjMarkB>().Select(c => c.name));
            Assert.Empty(a.GetComponentsInRecursionChildren<ObjMarkB>(1));
            Assert.Equal(new[] { "A11", "A21" }, a.GetComponentsInRecursionChildren<ObjMarkB>(2).Select(c => c.name));
        }

        [Fact]
        public void SequenceLookupsSkipMissingAndReportEachTypeOnce()
        {
            Transform a = null;
            EngineHost.Boot(() =>
            {
                a = Node("A", null);
                Node("P", a);
                Node("Q", a, typeof(ObjMarkB));
                Node("R", a, typeof(ObjMarkA), typeof(ObjMarkB));
            });
            // Children in sibling order: P has no marker, Q has ObjMarkB, and R has both markers.
            var kids = a.GetChildren().ToList();

            // The first node that carries the component wins, and P is skipped.
            Assert.True(kids.GetComponent(out ObjMarkB b));
            Assert.Equal("Q", b.name);
            // After Take(1) only P is left, so the try form returns false and the plain form
            // returns null.
            Assert.False(kids.Take(1).GetComponent(out ObjMarkB _));
            Assert.Null(kids.Take(1).GetComponent<ObjMarkB>());

            // The index counts found components only, not list positions: Q is second in the list
            // but gets 0, and R gets 1.
            Assert.Equal(new[] { ("Q", 0), ("R", 1) }, kids.GetComponentsOTOD<ObjMarkB>().Select(x => (x.node.name, x.index)));
            // One slot is kept per node, with null where the component is missing, so the result
            // lines up with the list.
            Assert.Equal(new[] { false, true, true }, kids.GetComponentsOTO<ObjMarkB>().Select(c => c != null));

            // Each node reports the position of the first listed type it carries. Q has only
            // ObjMarkB (1), R has ObjMarkA (0), P has none and is left out, and Camera matches
            // nothing.
            var favourite = kids.GetFavoriteComponent(typeof(ObjMarkA), typeof(ObjMarkB), typeof(Camera)).ToList();
            Assert.Equal(new[] { ("Q", 1), ("R", 0) }, favourite.Select(f => (f.Item1.name, f.Item2)));
            // With no types given, nothing is returned.
            Assert.Empty(kids.GetFavoriteComponent());

            // The predicate gets each node with its index; indices 0 and 2 (P and R) are destroyed
            // once a frame runs, leaving Q.
            kids.DestroyNodes((t, i) => i != 1);
            EngineHost.Frame();
            Assert.Equal("Q", Names(a.GetChildren()));
        }

        // Root ─ Menu ─ Item ─ Label
        //      └ Alt ─ Label
        [Fact]
        public void FamilyPathsMatchExactlyRerouteAndStopOnMisses()
        {
            Transform root = null, item = null, alt = null, altLabel = null, label = null;
            EngineHost.Boot(() =>
            {
                root = Node("Root", null);
                item = Node("Item", Node("Menu", root));
                label = Node("Label", item);
                alt = Node("Alt", root);
                altLabel = Node("Label", alt);
            });

            // Both kinds of separator split the path. A leading separator yields an empty first
            // segment, while a trailing one adds nothing.
            Assert.Equal(new[] { "", "a", "b", "c" }, MacroObject.ConvertFamilyName("\\a/b\\c/"));
            // The array overload joins the segments with backslashes.
            Assert.Equal("a\\b", MacroObject.ConvertFamilyName(new[] { "a", "b" }));
            // label.parent.parent is Menu, and the path runs from Menu itself down to Label.
            Assert.Equal(new[] { "Menu", "Item", "Label" }, label.GetFamilyName(label.parent.parent));

            // With the defaults, ".." in place of the root name is accepted but an unrelated name
            // such as "Other" is not. Turning ignoreRootNameDifferent off refuses ".." as well.
            Assert.False(root.FindFamilyMember("Other/Menu", out _));
            Assert.True(root.FindFamilyMember("../Menu/Item", out var t));
            Assert.Same(item, t);
            Assert.False(root.FindFamilyMember("../Menu/Item", out _, ignoreRootNameDifferent: false));
            // A missing middle segment stops the search and leaves the out value null.
            Assert.False(root.FindFamilyMember("Root/Menu/Nope/Label", out t));
            Assert.Null(t);

            // "Item" reroutes to Alt, whose Label is then found.
            Assert.True(root.FindFamilyMember("Root/Menu/Item/Label", out t, retouteSource: item, reroute: alt));
            Assert.Same(altLabel, t);

            // A null root starts at the first root of the active scene.
            Assert.True(MacroObject.FindFamilyMemberExact(null, new[] { "Root", "Alt" }, out t));
            Assert.Same(alt, t);

            // With the extra argument 2, the misspelt "Itme" and "Lbel" still resolve to Item and
            // Label.
            Assert.True(root.FindFamilyMemberFuzzy(new[] { "Root", "Menu", "Itme", "Lbel" }, out t, 2));
            Assert.Same(label, t);
            // Without that argument the same misspelling of Item fails and the out value is null.
            Assert.False(root.FindFamilyMemberFuzzy(new[] { "Root", "Menu", "Itme" }, out t));
            Assert.Null(t);
            // A single segment far from the root's name fails, and so does a path that continues
            // past a leaf.
            Assert.False(root.FindFamilyMemberFuzzy(new[] { "Boot2" }, out _));
            Assert.False(root.FindFamilyMemberFuzzy(new[] { "Root", "Alt", "Label", "X" }, out _));
        }
    }
}
