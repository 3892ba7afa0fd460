/*
 * Covers the path catalogue types. CatalogueTree is a value-holding node tree walked by slash
 * paths. CataloguesTree is a text tree built from separated strings that also acts as a collection
 * of strings, and CataloguesTreeDictionary pairs its nodes with values. Names match without regard
 * to case by default, and enumeration is depth first from the root's children. Removing a node
 * also clears the ancestors it leaves empty, unless they end an added text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Type.SpatialAlgorithm;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class SpatialCatalogueTests
    {
        [Fact]
        public void CatalogueTreeBuildsAndWalksSlashPaths()
        {
            // The root is named ROOT and holds 7, while each path segment becomes a child node
            // under it.
            var root = new CatalogueTree<int>("assets/textures", 7);
            Assert.Equal(("ROOT", 7), (root.PathName, root.Value));
            var textures = root[0][0];
            Assert.Equal(("assets", "textures"), (root[0].PathName, textures.PathName));
            // Nodes made only as path steps hold no value.
            Assert.False(textures.ValueValid);

            var icons = root.AddByPath("ASSETS/icons");
            // ASSETS matches the existing assets node, so the root still has one child.
            Assert.Single(root.Children);
            Assert.Same(root[0], icons.Parent);
            Assert.Same(root, icons.GetRootNode());
            icons.Value = 3;
            Assert.True(icons.ValueValid);

            Assert.Same(textures, icons.GetDirectory("../textures").Single());
            // A path starting at ROOT yields each node walked after the root, here assets and then
            // icons.
            Assert.Equal(new[] { root[0], icons }, icons.GetDirectory("ROOT/assets/icons"));
            // A missing name is created under the current node when creation is allowed.
            var made = icons.GetDirectory("./new").Single();
            Assert.Same(icons, made.Parent);

            var other = new CatalogueTree<int>("x", 0);
            // AddChild moves other, with its own child x, under root.
            root.AddChild(other);
            Assert.Same(root, other.Parent);
            Assert.Same(root, other[0].GetRootNode());
        }

        [Fact]
        public void GetDirectoryRefusesBadPathsUnlessAllowed()
        {
            var root = new CatalogueTree<int>("a/b", 0);
            var a = root[0];
            // The path is checked only when it is enumerated, and the empty segment in a//b throws
            // at that point.
            var lazy = root.GetDirectory("a//b");
            Assert.Throws<ArgumentException>(() => lazy.ToList());
            Assert.Throws<Exception>(() => root.GetDirectory("a/..").ToList());
            Assert.Throws<Exception>(() => root.GetDirectory("a/.").ToList());
            Assert.Throws<Exception>(() => root.GetDirectory("a/ROOT").ToList());
            Assert.Throws<Exception>(() => root.GetDirectory("a/x", allowCreatNode: false).ToList());
            // None of the failed walks added a node, including the refused creation of x.
            Assert.Single(a.Children);

            // With both debug flags set, ROOT and .. are accepted in the middle of a path, and
            // each step back to the root is yielded.
            Assert.Equal(new[] { a, root }, root.GetDirectory("a/ROOT", forceDebugMember: true, allowDebugOrder: true));
            Assert.Equal(new[] { a, root }, root.GetDirectory("a/..", forceDebugMember: true, allowDebugOrder: true));
            // The default comparison ignores case, so B finds b.
            Assert.Equal(new[] { a[0] }, a.GetDirectory("B", allowCreatNode: false));
            // Ordinal comparison does not match "b" and makes a second node.
            a.GetDirectory("B", StringComparison.Ordinal).ToList();
            Assert.Equal(new[] { "b", "B" }, a.Children.Select(c => c.PathName));
            // AddByPath takes control words as plain names.
            Assert.Equal("..", root.AddByPath("..").PathName);
        }

        static CataloguesTree Sample(out CataloguesTreeNode textures)
        {
            var tree = new CataloguesTree();
            // Each text is split on the given separator. The third text is trimmed, loses its
            // empty segment, and merges into assets/textures ignoring case, so it adds only bg.
            var png = tree.AddText("assets/textures/icon.png", '/');
            tree.AddText("assets.audio", '.');
            tree.AddText(" Assets // TEXTURES / bg ", '/');
            textures = png.Parent;
            return tree;
        }

        [Fact]
        public void CataloguesTreeAddsInsertsFindsAndRemovesText()
        {
            var tree = Sample(out var textures);
            var png = textures.Children[0];
            Assert.Equal(new[] { "icon.png", "bg" }, textures.Children.Select(c => c.Text));
            // A separator is recorded only on a node that ends an added text, so textures has
            // none.
            Assert.Equal(new[] { '/' }, png.Separators);
            Assert.Empty(textures.Separators);
            // The full text joins the names from ROOT with spaces; passing false leaves out the
            // node itself.
            Assert.Equal("ROOT assets textures icon.png", png.GetFullText());
            Assert.Equal("ROOT assets textures", png.GetFullText(false));

            Assert.Equal(5, tree.Count);
            // Enumeration is depth first and leaves out the root.
            Assert.Equal(new[] { "assets", "textures", "icon.png", "bg", "audio" }, tree.ToList());

            // Index 1 places atlas between icon.png and bg.
            var atlas = tree.InsertNode(textures, "atlas", 1);
            Assert.Equal(new[] { "icon.png", "atlas", "bg" }, tree.GetChildNodes(textures).Select(n => n.Text));
            Assert.Equal(new[] { "icon.png", "atlas", "bg", "audio" }, tree.GetAllLeafNodes().Select(n => n.Text));

            Assert.Same(textures, tree.FindNodesByText("TEXTURES").Single());
            // The exact-case search misses textures but still finds the root's own name.
            Assert.Empty(tree.FindNodesByText("TEXTURES", true));
            Assert.Same(tree.Root, tree.FindNodesByText("ROOT", true).Single());

            // Removing textures takes icon.png, atlas and bg with it and detaches it from its
            // parent.
            Assert.True(tree.RemoveNode(textures));
            Assert.Null(textures.Parent);
            Assert.Equal(new[] { "assets", "audio" }, tree.ToList());
            Assert.False(tree.RemoveNode(textures));
            Assert.False(tree.RemoveNode(tree.Root));
            // An index past the end still appends.
            tree.InsertNode(tree.Root, "x", 40);
            Assert.Equal(new[] { "assets", "audio", "x" }, tree.ToList());
        }

        [Fact]
        public void RemoveNodeClearsTheEmptiedPathUpToAnAddedText()
        {
            var tree = new CataloguesTree();
            tree.AddText("a", '.');
            // Removing d empties c and then b, so both go too, stopping at a, which was added as a
            // text.
            Assert.True(tree.RemoveNode(tree.AddText("a.b.c.d", '.')));
            Assert.Equal(new[] { "a" }, tree.ToList());
        }

        [Fact]
        public void InsertKeepsEarlierSiblingsAheadAndMaintainSortsByPriority()
        {
            var tree = new CataloguesTree();
            var parent = tree.AddText("tools", '/');
            foreach (var name in new[] { "saw", "drill" }) tree.InsertNode(parent, name);
            // Inserting in this order builds axe, saw, file, vise, hammer, drill; for example,
            // hammer at index 1 first lands between saw and drill.
            foreach (var (name, at) in new[] { ("hammer", 1), ("axe", 0), ("file", 2), ("vise", 3) }) tree.InsertNode(parent, name, at);
            // With equal priorities the sort keeps that order.
            tree.MaintainTree();
            Assert.Equal(new[] { "axe", "saw", "file", "vise", "hammer", "drill" }, parent.Children.Select(c => c.Text));

            // Giving vise a priority of -1 moves it to the front, while pliers, added last, stays
            // at the end.
            parent.Children[3].Priority = -1;
            tree.AddText("tools/pliers", '/');
            tree.MaintainTree();
            Assert.Equal(new[] { "vise", "axe", "saw", "file", "hammer", "drill", "pliers" }, parent.Children.Select(c => c.Text));
        }

        [Fact]
        public void CataloguesTreeWorksAsACollectionOfStrings()
        {
            ICollection<string> tree = Sample(out _);
            // A space separates the parts, which adds music with a child rock.
            tree.Add("music rock");
            // Contains matches either a single node name or a whole spaced path, ignoring case.
            Assert.True(tree.Contains("ROCK"));
            Assert.True(tree.Contains("music rock"));
            Assert.False(tree.Contains("jazz"));

            var array = new string[9];
            tree.CopyTo(array, 2);
            Assert.Equal(new[] { null, null, "assets", "textures", "icon.png", "bg", "audio", "music", "rock" }, array);
            // Starting at 2, seven names need nine slots, so eight is too few; index 9 is past the
            // end.
            Assert.Throws<ArgumentException>(() => tree.CopyTo(new string[8], 2));
            Assert.Throws<ArgumentOutOfRangeException>(() => tree.CopyTo(new string[9], 9));

            // Removing textures also removes icon.png and bg, so a second call finds nothing.
            Assert.True(tree.Remove("textures"));
            Assert.False(tree.Remove("textures"));
            Assert.Equal(new[] { "assets", "audio", "music", "rock" }, new List<string>(tree));
            // rock goes, and music, left empty, goes with it.
            Assert.True(tree.Remove("music rock"));
            Assert.False(tree.Contains("music rock"));
            Assert.Equal(new[] { "assets", "audio" }, new List<string>(tree));

            tree.Clear();
            Assert.Equal(0, tree.Count);
            Assert.Empty(tree.ToList());
        }

        [Fact]
        public void CataloguesTreeDictionaryKeepsValuesPerNode()
        {
            var dict = new CataloguesTreeDictionary<int>();
            var button = dict.AddText("ui/button", '/', 1);
            var label = dict.AddText("ui/label", '/', 2);
            // Lookups take either a path in any case or the node itself.
            Assert.Equal(1, dict["UI/BUTTON"]);
            Assert.Equal(2, dict[label]);
            // ui exists only as a path step and holds no value, so reading it throws. Setting it
            // works because the node exists, which none does not.
            Assert.Throws<KeyNotFoundException>(() => dict["ui"]);
            dict["ui"] = 5;
            Assert.Equal(5, dict["ui"]);
            Assert.Throws<KeyNotFoundException>(() => dict["none"] = 1);

            // Adding the same text again returns the same node and replaces its value.
            Assert.Same(button, dict.AddText("ui/button", '/', 9));
            Assert.Equal(9, dict[button]);
            // Three values are held: button, label and ui.
            Assert.Equal(3, dict.Count);
            Assert.Throws<ArgumentException>(() => dict.Add(button, 4));

            Assert.True(dict.Remove(button));
            Assert.DoesNotContain("button", dict.Tree);
            // Removing a pair needs the stored value to match as well.
            Assert.False(dict.Remove(new KeyValuePair<CataloguesTreeNode, int>(label, 99)));
            Assert.True(dict.Remove(new KeyValuePair<CataloguesTreeNode, int>(label, 2)));
            // "ui" only held a value, not an added text, so it goes with its last child.
            Assert.Empty(dict.Tree);

            dict.Clear();
            Assert.Equal(0, dict.Count);
            Assert.Empty(dict.Tree);
            dict.AddText("menu/button", '/', 7);
            dict.AddText("ui/button", '/', 8);
            // After Clear the tree is rebuilt from nothing, and equal leaf names under different
            // parents keep separate values.
            Assert.Equal((7, 8), (dict["menu/button"], dict["ui/button"]));
        }
    }
}
