// Stand-in for the Composite Application Library's collection extensions (not served here).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Composite
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items to the collection one after another.
        /// </summary>
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
