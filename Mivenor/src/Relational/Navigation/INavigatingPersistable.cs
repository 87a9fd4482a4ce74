/*
 * Declares a persistable with persistence state that accepts an IPersistableVisitor, either alone
 * or with a parent IPersistable.
 */
using Mivenor.Relational.Repository;
using Mivenor.Relational.State;
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.Navigation
{
    /// <summary>
    /// IPersistable already extends IPersistenceState, so listing it again here adds no members.
    /// </summary>
    public interface INavigatingPersistable : IPersistable, IPersistenceState
    {
        void Accept(IPersistableVisitor visitor);
        void Accept(IPersistableVisitor visitor, IPersistable parent);
    }
}
