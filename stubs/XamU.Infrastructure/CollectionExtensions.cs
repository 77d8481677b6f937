// Stands in for XamarinUniversity.Infrastructure.CollectionExtensions (XamU.Infrastructure package).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace XamarinUniversity.Infrastructure
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>One group collection per grouping, in the groupings' order, keyed by the grouping key.</summary>
        public static IEnumerable<GroupedObservableCollection<TKey, TValue>> ToGroupedObservable<TKey, TValue>(this IEnumerable<IGrouping<TKey, TValue>> groups)
        {
            return groups.Select(g => new GroupedObservableCollection<TKey, TValue>(g.Key, g));
        }

        public static OptimizedObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new OptimizedObservableCollection<T>(items);
        }

        /// <summary>Sorts the list in place (stable), ascending unless reverse is true.</summary>
        public static void BubbleSort(this IList collection, IComparer comparer, bool reverse = false)
        {
            for (var end = collection.Count - 1; end > 0; end--)
            {
                for (var i = 0; i < end; i++)
                {
                    var order = comparer.Compare(collection[i], collection[i + 1]);
                    if (reverse ? order < 0 : order > 0)
                    {
                        var item = collection[i];
                        collection[i] = collection[i + 1];
                        collection[i + 1] = item;
                    }
                }
            }
        }
    }
}
