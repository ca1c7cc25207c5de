/*
 * Checks the list type of the client core and its typed subclasses. Adding, inserting, removing
 * and clearing must each raise one change event with the expected kind, index and name. The typed
 * lists must reject items of a foreign type through their non-generic IList face. A list must
 * equal only itself. Ranged searches must return what List<T> returns for the same arguments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace torneTec.RealTimeTesting.RealTimeTestManager.Core.Tests
{
    public class LockableListTests
    {
        private class Item
        {
            public string Name { get; set; }
        }

        [Fact]
        public void ChangesRaiseTheirEvents()
        {
            LockableList<Item> list = new LockableList<Item>();
            List<LockableListChangedEventArgs> changes = new List<LockableListChangedEventArgs>();
            list.LockableListChangedEvent += (sender, e) => changes.Add(e);
            Item first = new Item { Name = "first" };

            list.Add(first);
            list.Insert(0, new Item { Name = "second" });
            list.Remove(first);
            Assert.False(list.Remove(new Item { Name = "absent" }));
            list.Clear();

            // Only four events are expected, so the failed Remove of an item never added must
            // return false and raise nothing. The insert at 0 pushed "first" to index 1, so its
            // deletion reports index 1 and carries its name; Clear reports Reset with index 0.
            Assert.Collection(changes,
                e => Assert.Equal((ListChangedType.ItemAdded, 0), (e.ListChangedType, e.NewIndex)),
                e => Assert.Equal((ListChangedType.ItemAdded, 0), (e.ListChangedType, e.NewIndex)),
                e => Assert.Equal((ListChangedType.ItemDeleted, 1, "first"), (e.ListChangedType, e.NewIndex, e.Name)),
                e => Assert.Equal((ListChangedType.Reset, 0), (e.ListChangedType, e.NewIndex)));
        }

        [Fact]
        public void TypedListsRefuseItemsOfAnotherType()
        {
            foreach (IList list in new IList[] { new BoardList(), new SequenceList(), new VariableList(), new DatastreamList(), new MessageList() })
            {
                // The lists are empty here, so CopyTo into an object[] is expected to fail on the
                // array's element type, not on a lack of room.
                Assert.Throws<ArgumentException>(() => list.Add("another type"));
                Assert.Throws<ArgumentException>(() => list.Insert(0, "another type"));
                Assert.Throws<ArgumentException>(() => list.IndexOf("another type"));
                Assert.Throws<ArgumentException>(() => list.CopyTo(new object[1], 0));
            }
        }

        [Fact]
        public void AListEqualsItselfOnly()
        {
            LockableList<int> list = new LockableList<int>();

            Assert.True(list.Equals(list));
            Assert.False(list.Equals(new LockableList<int>()));
            // The set can find the list only if its hash code agrees with its Equals.
            Assert.Contains(list, new HashSet<LockableList<int>> { list });
        }

        [Fact]
        public void RangedSearchesAnswerAsListDoes()
        {
            List<int> reference = new List<int> { 9, 7, 5, 3, 1 };
            LockableList<int> list = new LockableList<int>();
            list.AddRange(reference);
            // The data is sorted descending, so BinarySearch needs a descending comparer to be
            // valid on it.
            IComparer<int> descending = Comparer<int>.Create((a, b) => b.CompareTo(a));
            Predicate<int> aboveTwo = x => x > 2;

            // The range indices 1 to 3 hold 7, 5 and 3, so 3 is found at index 3; below, the range
            // 9, 7 lacks 3, giving ~2 = -3 as its insertion point; FindLastIndex walks back over
            // indices 3, 2 and 1, and 3 > 2 matches at once, giving 3.
            Assert.Equal(reference.BinarySearch(1, 3, 3, descending), list.BinarySearch(1, 3, 3, descending));
            Assert.Equal(reference.BinarySearch(0, 2, 3, descending), list.BinarySearch(0, 2, 3, descending));
            Assert.Equal(reference.FindLastIndex(3, 3, aboveTwo), list.FindLastIndex(3, 3, aboveTwo));
        }
    }
}
