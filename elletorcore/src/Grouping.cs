using System.Collections.Generic;
using System.Linq;

namespace elletor.core
{
    /// <summary>
    /// A group that can be built by hand, with its items kept in a list (Count).
    /// </summary>
    public class Grouping<TKey, TElement> : List<TElement>, IGrouping<TKey, TElement>
    {
        public Grouping(TKey key, IEnumerable<TElement> items) : base(items)
        {
            Key = key;
        }

        public TKey Key { get; }
    }
}
