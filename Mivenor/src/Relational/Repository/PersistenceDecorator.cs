using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.State;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Wraps one domain object for a single persistence batch, with a fresh ticket. The state comes from the
    /// object's <see cref="ITrackState.InstanceState"/> when it tracks its own changes; otherwise the object counts
    /// as new while its primary key holds the default value, and as dirty until the batch is done.
    /// </summary>
    public class PersistenceDecorator : IPersistable
    {
        private readonly IRepositoryMapIndex _repositoryMapIndex;
        private List<Mivenor.Common.Tuple<ITargetRelationship, IPersistable>> _relatives;
        private bool _stored;

        public static PersistenceDecorator Create<T>(T instance)
        {
            return Create(instance, null);
        }

        /// <summary>
        /// With a map index the decorator also finds the relatives the maps declare, each decorated in turn.
        /// </summary>
        public static PersistenceDecorator Create<T>(T instance, IRepositoryMapIndex repositoryMapIndex)
        {
            return new PersistenceDecorator(instance, repositoryMapIndex);
        }

        protected PersistenceDecorator(object instance, IRepositoryMapIndex repositoryMapIndex)
        {
            Instance = instance;
            PersistenceTicket = Guid.NewGuid();
            _repositoryMapIndex = repositoryMapIndex;
        }

        public object Instance { get; set; }
        public Type InstanceType { get { return MappedType(Instance.GetType()) ?? Instance.GetType(); } }
        public Guid PersistenceTicket { get; private set; }

        public List<Mivenor.Common.Tuple<ITargetRelationship, IPersistable>> Relatives
        {
            get
            {
                if (_relatives == null)
                {
                    _relatives = new List<Mivenor.Common.Tuple<ITargetRelationship, IPersistable>>();
                    if (_repositoryMapIndex != null && _repositoryMapIndex.HasMap(InstanceType))
                        foreach (var relationship in _repositoryMapIndex.GetMap(InstanceType).Relationships)
                        {
                            var value = Reflector.Read(Instance, relationship.RelativeProperty);
                            var items = value is IEnumerable && !(value is string) ? ((IEnumerable)value).Cast<object>() : new[] { value };
                            _relatives.AddRange(items.Where(i => i != null).Select(i =>
                                Mivenor.Common.Tuple.Create(relationship, (IPersistable)Create(i, _repositoryMapIndex))));
                        }
                }
                return _relatives;
            }
        }

        /// <summary>
        /// The ticket of the relative of the given type whose relationship names the property, or Guid.Empty.
        /// </summary>
        public Guid GetRelativeTicket(Type relativeType, string foreignKeyProperty)
        {
            var relative = Relatives.FirstOrDefault(r => r.Value2.InstanceType == relativeType &&
                (r.Value1.RelativeProperty == foreignKeyProperty || (r.Value1 is OneToManyRelationship &&
                 ((OneToManyRelationship)r.Value1).Constraints.Any(c => c.Key == foreignKeyProperty || c.Value == foreignKeyProperty))));
            return relative == null ? Guid.Empty : relative.Value2.PersistenceTicket;
        }

        /// <summary>
        /// The type, or for a type a discriminator picks, its nearest base type with a map: the map it loads by.
        /// </summary>
        private Type MappedType(Type type)
        {
            return type == null || _repositoryMapIndex == null || _repositoryMapIndex.HasMap(type) ? type : MappedType(type.BaseType);
        }

        #region IPersistenceState

        private IPersistenceState State
        {
            get { return Instance is ITrackState ? ((ITrackState)Instance).InstanceState : null; }
        }

        public bool IsNew
        {
            get { return State != null ? State.IsNew : !_stored && KeyIsDefault(); }
        }

        public bool IsDirty
        {
            get { return State != null ? State.IsDirty : !_stored; }
        }

        public void ClearDirtyState()
        {
            if (State != null) State.ClearDirtyState();
            _stored = true;
        }

        public void MarkSourcePersisted(string sourceName)
        {
            if (State != null) State.MarkSourcePersisted(sourceName);
        }

        public void MarkKey(string field)
        {
            if (State != null) State.MarkKey(field);
        }

        private bool KeyIsDefault()
        {
            if (_repositoryMapIndex == null || !_repositoryMapIndex.HasMap(InstanceType)) return true;
            return _repositoryMapIndex.GetMap(InstanceType).GetAssignmentsByPredicate(a => a.Source.PrimaryKey).All(a =>
            {
                var value = Reflector.Read(Instance, a.Target.Field);
                return value == null || value.Equals(value.GetType().IsValueType ? Activator.CreateInstance(value.GetType()) : null);
            });
        }

        #endregion
    }
}
