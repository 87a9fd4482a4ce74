using System.Collections.Generic;
using System.Linq;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Visitors
{
    /// <summary>
    /// Collects the (target, parent) pairs of a graph walk in visiting order: parents before their relatives.
    /// Persisting runs the list forwards.
    /// </summary>
    public class PersistableCollector : IPersistableVisitor
    {
        public List<Mivenor.Common.Tuple<IPersistable, IPersistable>> Visits { get; private set; }

        public PersistableCollector()
        {
            Visits = new List<Mivenor.Common.Tuple<IPersistable, IPersistable>>();
        }

        public bool Visited(IPersistable persistable)
        {
            return Visits.Any(v => ReferenceEquals(v.Value1.Instance, persistable.Instance));
        }

        public void Visit(IPersistable persistable, IPersistable parent)
        {
            Visits.Add(Mivenor.Common.Tuple.Create(persistable, parent));
        }
    }
}
