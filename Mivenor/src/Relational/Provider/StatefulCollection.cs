using System.Collections.Generic;

namespace Mivenor.Relational.Provider
{
    /// <summary>
    /// The ICollection counterpart of StatefulList: records the items added and removed since the last ResetState.
    /// </summary>
    public class StatefulCollection<T> : StatefulList<T>, ICollection<T>
    {
        public StatefulCollection()
        {
        }

        public StatefulCollection(IEnumerable<T> source) : base(source)
        {
        }
    }
}
