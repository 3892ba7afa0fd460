/*
 * Unit tests for the int max-heap and the string trie, tracing exact array layouts after each heap
 * change. Items reads the heap through its indexer in storage order, so each expected array is the
 * binary-heap layout: index i has children 2i+1 and 2i+2. The trie test checks exact-word search,
 * prefix search and completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DranoBex.Runtime.Type.SpatialAlgorithm;
using Xunit;

namespace DranoBex.Runtime.Tests
{
    public class SpatialHeapTrieTests
    {
        /// <summary>
        /// Copies the heap's storage order, not its sorted order, so the assertions pin down each
        /// sift step.
        /// </summary>
        static int[] Items(MaxHeap<int> heap) => Enumerable.Range(0, heap.Count).Select(i => heap[i]).ToArray();

        [Fact]
        public void MaxHeapKeepsTheLargestOnTopAndGrows()
        {
            // A starting capacity of 2 forces the heap to grow while six items go in.
            var heap = new MaxHeap<int>(2);
            foreach (var v in new[] { 5, 3, 8, 1, 9, 7 }) heap.Add(v);
            // Traced: 9 lands at index 4, swaps past 3 and then 8; 7 lands at index 5 and swaps
            // past 5, giving this layout.
            Assert.Equal(new[] { 9, 8, 7, 1, 3, 5 }, Items(heap));
            Assert.True(heap.Capacity >= 6);
            Assert.Equal(9, heap.Peek());
            Assert.Equal((3, -1), (heap.IndexOf(1), heap.IndexOf(4)));
            Assert.True(heap.Contains(3));
            Assert.False(heap.Contains(4));

            // RemoveAt returns the removed value; the last item, 5, takes index 1 and stays, since
            // both its children (1 and 3) are smaller.
            Assert.Equal(8, heap.RemoveAt(1));
            Assert.Equal(new[] { 9, 5, 7, 1, 3 }, Items(heap));
            // Remove finds 7 at index 2 and moves the last item, 3, into its place; an absent
            // value returns false.
            Assert.True(heap.Remove(7));
            Assert.False(heap.Remove(42));
            Assert.Equal(new[] { 9, 5, 3, 1 }, Items(heap));

            var top = new List<int>();
            while (heap.Count > 0) top.Add(heap.RemoveTop());
            Assert.Equal(new[] { 9, 5, 3, 1 }, top);
            // An empty heap throws on RemoveTop and Peek instead of returning a default.
            Assert.Throws<InvalidOperationException>(() => heap.RemoveTop());
            Assert.Throws<InvalidOperationException>(() => heap.Peek());
        }

        [Fact]
        public void MaxHeapRemoveAtMovesTheLastItemUpOrDown()
        {
            var heap = new MaxHeap<int>();
            foreach (var v in new[] { 10, 2, 9, 1, 0, 8 }) heap.Add(v);
            // No insert here needs a swap, so storage order equals insertion order.
            Assert.Equal(new[] { 10, 2, 9, 1, 0, 8 }, Items(heap));
            // 8 replaces 0 under 2 and must rise above it.
            Assert.Equal(0, heap.RemoveAt(4));
            Assert.Equal(new[] { 10, 8, 9, 1, 2 }, Items(heap));
            // Removing the last index only shrinks the heap; nothing moves.
            Assert.Equal(2, heap.RemoveAt(4));
            // The last item, 1, moves to the root and sinks below the larger child 9, giving 9, 8,
            // 1.
            Assert.Equal(10, heap.RemoveAt(0));
            Assert.Equal(new[] { 9, 8, 1 }, Items(heap));
            // An index equal to Count is out of range, as is a negative one.
            Assert.Throws<ArgumentOutOfRangeException>(() => heap.RemoveAt(3));
            Assert.Throws<ArgumentOutOfRangeException>(() => heap.RemoveAt(-1));
        }

        [Fact]
        public void TrieSearchesWordsPrefixesAndCompletions()
        {
            var trie = new Trie();
            foreach (var w in new[] { "car", "cart", "cat", "dog" }) trie.Insert(w);

            Assert.True(trie.Search("car"));
            Assert.False(trie.Search("ca"));
            Assert.False(trie.Search("cow"));
            Assert.True(trie.StartsWith("ca"));
            Assert.False(trie.StartsWith("cow"));
            // The empty prefix matches the root, so it is true whenever the trie exists.
            Assert.True(trie.StartsWith(""));

            // Completion stops at the first word end on each branch.
            Assert.Equal(new[] { "car", "cat" }, trie.CompletionStart("ca").Select(n => n.ToString()));
            // Only words longer than the prefix come back, so "car" itself is not returned, only
            // "cart" below it.
            Assert.Equal(new[] { "cart" }, trie.CompletionStart("car").Select(n => n.ToString()));
            // "cart" is left out because the "car" branch stops at the word end "car".
            Assert.Equal(new[] { "car", "cat", "dog" }, trie.CompletionStart("").Select(n => n.ToString()));
            Assert.Empty(trie.CompletionStart("x"));
            // "dog" is a word with no longer words below it, so nothing completes it.
            Assert.Empty(trie.CompletionStart("dog"));
        }
    }
}
