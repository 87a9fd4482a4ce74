using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Visitors
{
    /// <summary>
    /// Receives each object of a graph together with the object the walk came from.
    /// </summary>
    public interface IPersistableVisitor
    {
        /// <summary>
        /// True when the persistable's instance was already visited, so cycles end.
        /// </summary>
        bool Visited(IPersistable persistable);
        void Visit(IPersistable persistable, IPersistable parent);
    }
}
