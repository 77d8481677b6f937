// Stands in for XamarinUniversity.Infrastructure.GroupedObservableCollection<TKey, TItem> (XamU.Infrastructure
// package): an observable list of items under one group key.
using System.Collections.Generic;

namespace XamarinUniversity.Infrastructure
{
    public class GroupedObservableCollection<TKey, TItem> : OptimizedObservableCollection<TItem>
    {
        public GroupedObservableCollection(TKey key)
        {
            Key = key;
        }

        public GroupedObservableCollection(TKey key, IEnumerable<TItem> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }
}
