/*
 * Collects every object of the graph in visiting order, parents before their relatives, and
 * registers each with a key manager before any statement is built. One batch then runs the key
 * declarations, every insert or update, and a selection of the key tables, whose result goes back
 * to the key manager. Parent fields are next copied into the children's foreign key fields, a
 * second batch writes the link-table changes, and only then is each object marked persisted. If
 * either batch throws, no object is marked and no change list is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Extensions;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Repository;
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Saves an object and the relatives its maps declare in one batch: inserts new objects, updates changed ones,
    /// carries generated keys to the children, then writes the many-to-many links added or removed in
    /// <see cref="IRelationshipChanges"/> collections and marks the objects persisted.
    /// </summary>
    public class PersistCommand : ICommand
    {
        private readonly IRepositoryMapIndex _repositoryMapIndex;
        private readonly IDataInterface _dataInterface;
        private readonly object _instance;
        private readonly bool _useTransaction;
        /// <summary>
        /// Handed to every builder's Build, so each update of this command compares stored dates or
        /// none does.
        /// </summary>
        private readonly bool _enforceConcurrency;

        public PersistCommand(IRepositoryMapIndex repositoryMapIndex, IDataInterface dataInterface, object instance, bool useTransaction, bool enforceConcurrency)
        {
            _repositoryMapIndex = repositoryMapIndex;
            _dataInterface = dataInterface;
            _instance = instance;
            _useTransaction = useTransaction;
            _enforceConcurrency = enforceConcurrency;
        }

        public void Execute()
        {
            var collector = new PersistableCollector();
            // The collector checks instances by reference, so an object reached twice, or through
            // a cycle, is listed once.
            PersistenceDecorator.Create(_instance, _repositoryMapIndex).GetNavigator(_repositoryMapIndex).Accept(collector);

            var keyManager = new PersistenceKeyManager(_repositoryMapIndex);
            // Every instance is registered before the statements are built, since the builders
            // below receive this key manager.
            collector.Visits.ForEach(v =>
            {
                keyManager.RegisterType(v.Value1.InstanceType);
                keyManager.RegisterPersistableInstance(v.Value1);
            });

            // Each visit is a (target, parent) pair; every source map of the target's type gives
            // one statement, in create order.
            var statements = collector.Visits.SelectMany(v => _repositoryMapIndex.GetMap(v.Value1.InstanceType).GetSourceMapsInCreateOrder(false)
                .Select(s => PersistBuilder.GetBuilderForInstance(s, keyManager, v.Value1, v.Value2).Build(_enforceConcurrency))).ToQueryList();
            // The key table selection comes last, so it reads the tables after every statement has
            // run.
            var query = new QueryList().Add(keyManager.GetVariableDeclarations()).Add(keyManager.GetTableDeclarations())
                .Add(statements).Add(keyManager.GetTableSelection());
            var keyTables = keyManager.GetTableVariableNames().ToList();
            // With no key tables there is nothing to read back, so the batch runs as a plain
            // command.
            if (keyTables.Count == 0) _dataInterface.ExecuteCommand(query, _useTransaction, _repositoryMapIndex);
            else keyManager.PopulateKeys(_dataInterface.ExecuteCommandWithSetResult(query, _useTransaction, _repositoryMapIndex, "Keys", keyTables));

            // The children's foreign key fields take the keys their parents now hold, as their rows did.
            var accessor = new DynamicAccessorCache();
            // Only the parent's one-to-many relationships whose relative type fits the child are
            // used, so objects reached many-to-many get nothing here. A constraint with Key Id and
            // Value AuthorId copies the author's Id into each book's AuthorId.
            collector.Visits.Where(v => v.Value2 != null).ForEach(v => _repositoryMapIndex.GetMap(v.Value2.InstanceType).Relationships
                .OfType<OneToManyRelationship>().Where(r => r.RelativeType.IsAssignableFrom(v.Value1.InstanceType)).SelectMany(r => r.Constraints)
                .ForEach(c => accessor.Write(v.Value1.Instance, c.Value, Reflector.Read(v.Value2.Instance, c.Key))));

            // Shared by all visits, so a link recorded by both objects yields one insert.
            var linked = new HashSet<string>();
            var links = collector.Visits.SelectMany(v => GetLinkChanges(v.Value1, linked)).ToQueryList();
            // Runs only after the first batch and the key copying, and is skipped when no links
            // changed.
            if (links.Count > 0) _dataInterface.ExecuteCommand(links, _useTransaction, _repositoryMapIndex);

            collector.Visits.ForEach(v =>
            {
                var map = _repositoryMapIndex.GetMap(v.Value1.InstanceType);
                map.MarkPersistedSources(v.Value1);
                map.MarkTargetKeys(v.Value1);
                // Reached only after both batches returned.
                v.Value1.ClearDirtyState();
                // Resets the change collections whose additions and removals were turned into link
                // statements above.
                map.Relationships.OfType<ManyToManyRelationship>().Select(r => Reflector.Read(v.Value1.Instance, r.RelativeProperty))
                    .OfType<IRelationshipChanges>().ForEach(c => c.ResetState());
            });
        }

        /// <summary>
        /// Link-table inserts for the relatives added to the object's many-to-many collections and deletes for
        /// those removed. A pair already in <paramref name="linked"/>, as when both sides record the link, is
        /// inserted once.
        /// </summary>
        private QueryList GetLinkChanges(IPersistable persistable, HashSet<string> linked)
        {
            var links = new QueryList();
            foreach (var relationship in _repositoryMapIndex.GetMap(persistable.InstanceType).Relationships.OfType<ManyToManyRelationship>())
            {
                var changes = Reflector.Read(persistable.Instance, relationship.RelativeProperty) as IRelationshipChanges;
                if (changes == null) continue;
                var container = relationship.Container;
                // Source is the link-table column; Target is the field read from the persisted
                // object for subject pairs and from the relative for relative pairs.
                var pairs = container.SubjectPairs.Select(p => new { p.Source, p.Target, Subject = true })
                    .Concat(container.RelativePairs.Select(p => new { p.Source, p.Target, Subject = false })).ToList();
                // The key is the container name plus the sorted "column=value" pairs, such as
                // AuthorGenres with AuthorId=5,GenreId=2, so both sides of a link give the same
                // string and HashSet.Add returns false for the second.
                links.AddRange(changes.GetAddedRelatives().Where(relative => linked.Add(container.ContainerName + String.Join(",", pairs
                    .Select(p => p.Source + "=" + Reflector.Read(p.Subject ? persistable.Instance : relative, p.Target)).OrderBy(p => p))))
                    .Select(relative => (IQueryObject)Insert.Query(Table.From(container.ContainerName),
                    pairs.Select(p => ColumnContainer<InsertColumn>.Column(p.Source)).ToQueryList(),
                    pairs.Select(p => Reflector.Read(p.Subject ? persistable.Instance : relative, p.Target).Literal()).ToQueryList())));
                // A removed relative deletes the link rows matching every pair's column and value
                // together.
                links.AddRange(changes.GetRemovedRelatives().Select(relative => (IQueryObject)new Delete(Table.From(container.ContainerName),
                    Where.Criteria(new CriteriaClause(pairs.Select(p => Criterion.Column(p.Source, container.ContainerName)
                        .EqualTo(Reflector.Read(p.Subject ? persistable.Instance : relative, p.Target).Literal()).And()).ToList())))));
            }
            return links;
        }
    }
}
