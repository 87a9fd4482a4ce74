/*
 * Wraps a persistable so an object graph can be walked with a visitor. Accept visits the wrapped
 * object, then asks each relative for its navigator and walks it with this object as parent. All
 * other members pass straight through to the wrapped persistable, so state changes made through
 * the wrapper land on it.
 */
using System;
using System.Collections.Generic;
using Mivenor.Extensions;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.Navigation
{
    /// <summary>
    /// Walks an object graph: visits the wrapped persistable, then each of its relatives with itself as parent.
    /// </summary>
    public class NavigatingPersistable : INavigatingPersistable
    {
        private readonly IPersistable _persistable;
        private readonly IRepositoryMapIndex _repositoryMapIndex;

        public NavigatingPersistable(IPersistable persistable, IRepositoryMapIndex repositoryMapIndex)
        {
            _persistable = persistable;
            _repositoryMapIndex = repositoryMapIndex;
        }

        public void Accept(IPersistableVisitor visitor)
        {
            // The root of a walk has no parent.
            Accept(visitor, null);
        }

        public void Accept(IPersistableVisitor visitor, IPersistable parent)
        {
            // The visitor's Visited check stops the walk at an object already seen. Cycles in the
            // graph therefore end, and each object is visited at most once, with the parent from
            // its first encounter.
            if (visitor.Visited(_persistable)) return;
            visitor.Visit(_persistable, parent);
            // Relatives are walked depth-first in list order. Each relative's subtree is finished
            // before the next relative is visited.
            Relatives.ForEach(r => r.Value2.GetNavigator(_repositoryMapIndex).Accept(visitor, _persistable));
        }

        public object Instance
        {
            get { return _persistable.Instance; }
            set { _persistable.Instance = value; }
        }

        public Type InstanceType { get { return _persistable.InstanceType; } }
        public Guid PersistenceTicket { get { return _persistable.PersistenceTicket; } }
        public List<Mivenor.Common.Tuple<ITargetRelationship, IPersistable>> Relatives { get { return _persistable.Relatives; } }

        public Guid GetRelativeTicket(Type relativeType, string foreignKeyProperty)
        {
            return _persistable.GetRelativeTicket(relativeType, foreignKeyProperty);
        }

        public bool IsNew { get { return _persistable.IsNew; } }
        public bool IsDirty { get { return _persistable.IsDirty; } }
        public void ClearDirtyState() { _persistable.ClearDirtyState(); }
        public void MarkSourcePersisted(string sourceName) { _persistable.MarkSourcePersisted(sourceName); }
        public void MarkKey(string field) { _persistable.MarkKey(field); }
    }
}
