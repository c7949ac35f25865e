using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using obdaLor.Model.Common;
using Xunit;

namespace alveTra.Tests.Common
{
    public class ExObservableCollectionTests
    {
        [Fact]
        public void SortOrdersByKeyInEitherDirectionAndResetsBindings()
        {
            var collection = new ExObservableCollection<string> { "10", "9", "300" };
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            collection.Sort(p => p.PadLeft(4, '0'), ListSortDirection.Ascending);
            Assert.Equal(new[] { "9", "10", "300" }, collection);

            collection.Sort(p => p.Length, ListSortDirection.Descending);
            Assert.Equal(new[] { "300", "10", "9" }, collection);
            Assert.Equal(2, actions.Count);
            Assert.All(actions, a => Assert.Equal(NotifyCollectionChangedAction.Reset, a));
        }

        [Fact]
        public void InsertOfARangeAppendsInOrderWithOneNotice()
        {
            var collection = new ExObservableCollection<int> { 1 };
            int notices = 0;
            collection.CollectionChanged += (s, e) => notices++;

            collection.Insert(new List<int> { 2, 3 });

            Assert.Equal(new[] { 1, 2, 3 }, collection);
            Assert.Equal(1, notices);
        }
    }
}
