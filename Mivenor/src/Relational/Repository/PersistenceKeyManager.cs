using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Carries generated keys through one persistence batch. Each registered object whose root source has a
    /// primary key gets a table variable (Keys1, Keys2, ...) holding its key columns, filled by the OUTPUT clause of
    /// its insert or by an insert of its known key. A child whose foreign key field is constrained to a key of a
    /// parent type in the batch reads that field from a variable set from its parent's key table.
    /// </summary>
    public class PersistenceKeyManager : IPersistenceKeyManager
    {
        private readonly IRepositoryMapIndex _repositoryMapIndex;
        private readonly List<Type> _types = new List<Type>();
        private readonly Dictionary<Guid, string> _keyTables = new Dictionary<Guid, string>();
        private readonly HashSet<Guid> _filledKeyTables = new HashSet<Guid>();

        public PersistenceKeyManager(IRepositoryMapIndex repositoryMapIndex)
        {
            _repositoryMapIndex = repositoryMapIndex;
            Persisted = new Dictionary<Guid, IPersistable>();
        }

        public Dictionary<Guid, IPersistable> Persisted { get; private set; }

        public void RegisterType(Type type)
        {
            if (!_types.Contains(type)) _types.Add(type);
        }

        public void RegisterPersistableInstance(IPersistable persistable)
        {
            Persisted[persistable.PersistenceTicket] = persistable;
            if (GetKeyAssignments(persistable.InstanceType).Any())
                _keyTables[persistable.PersistenceTicket] = "Keys" + (_keyTables.Count + 1);
        }

        public IEnumerable<string> GetKeyList(Type type, ISourceMap sourceMap)
        {
            return sourceMap.Assignments.Where(a => a.Source.PrimaryKey).Select(a => a.Source.Field);
        }

        public Select GetKeySelectStatement(Type type, string property, IPersistable persistable)
        {
            var key = GetKeyAssignments(type).First(a => a.Target.Field == property);
            return Select.Query(Table.Variable(_keyTables[persistable.PersistenceTicket]), Column.Named(KeyColumnName(key)));
        }

        public string GetKeyVariable(Type type, IAssignment assignment)
        {
            return _types.Any(t => GetParentConstraints(t, type).Any(c => c.Value == assignment.Target.Field))
                       ? string.Format("{0}_{1}_{2}", type.Name, assignment.Source.Entity, assignment.Source.Field)
                       : null;
        }

        public IQueryObject GetInsertIntoKeyTable(IPersistable persistable)
        {
            if (!_keyTables.ContainsKey(persistable.PersistenceTicket) || !_filledKeyTables.Add(persistable.PersistenceTicket))
                return new QueryList();
            var keys = GetKeyAssignments(persistable.InstanceType).ToList();
            return Insert.Query(Table.Variable(_keyTables[persistable.PersistenceTicket]),
                                keys.Select(a => ColumnContainer<InsertColumn>.Column(KeyColumnName(a))).ToQueryList(),
                                keys.Select(a => Reflector.Read(persistable.Instance, a.Target.Field).Literal()).ToQueryList());
        }

        /// <summary>
        /// The generated key columns of the root source, read from the row named rowName, or null for other
        /// sources and objects without a key table.
        /// </summary>
        public Output GetOutputClauseForSource(IPersistable persistable, ISourceMap sourceMap, string rowName)
        {
            var keys = GetKeyAssignments(persistable.InstanceType).Where(a => a.Source.Entity == sourceMap.SourceName).ToList();
            if (keys.Count == 0 || !_keyTables.ContainsKey(persistable.PersistenceTicket) || !_filledKeyTables.Add(persistable.PersistenceTicket))
                return null;
            return new Output(keys.Select(a => Column.Named(a.Source.Field).OwnedBy(rowName)).ToQueryList(),
                              Table.Variable(_keyTables[persistable.PersistenceTicket]));
        }

        /// <summary>
        /// Sets the key variables of the source from the key table of the parent that owns the object.
        /// </summary>
        public QueryList GetVariableAssignments(Type type, ISourceMap sourceMap, IPersistable parent)
        {
            var assignments = new QueryList();
            if (parent == null || !_keyTables.ContainsKey(parent.PersistenceTicket)) return assignments;
            foreach (var constraint in GetParentConstraints(parent.InstanceType, type))
                foreach (var assignment in sourceMap.Assignments.Where(a => a.Target.Field == constraint.Value))
                    assignments.Add(Variable.Named(GetKeyVariable(type, assignment))
                                        .Set(GetKeySelectStatement(parent.InstanceType, constraint.Key, parent)));
            return assignments;
        }

        public IQueryObject GetVariableDeclarations()
        {
            return _types.SelectMany(t => _repositoryMapIndex.GetMap(t).GetAssignments()
                                              .Where(a => GetKeyVariable(t, a) != null)
                                              .Select(a => (IQueryObject)Variable.Declare(GetKeyVariable(t, a), Reflector.GetMemberType(t, a.Target.Field))))
                         .ToQueryList();
        }

        public IQueryObject GetTableDeclarations()
        {
            return new QueryList().AddRange(_keyTables.Select(k => new TableVariable(Table.Variable(k.Value),
                GetKeyAssignments(Persisted[k.Key].InstanceType)
                    .Select(a => SchemaColumn.Column(KeyColumnName(a)).Type(Reflector.GetMemberType(Persisted[k.Key].InstanceType, a.Target.Field)))
                    .ToQueryList())));
        }

        public IQueryObject GetTableSelection()
        {
            return new QueryList().AddRange(GetTableVariableNames().Select(n => Select.Query(Table.Variable(n), Column.Named("*"))));
        }

        public IEnumerable<string> GetTableVariableNames()
        {
            return _keyTables.Values;
        }

        /// <summary>
        /// Writes the keys returned in each object's key table into the object.
        /// </summary>
        public void PopulateKeys(DataSet keySet)
        {
            var accessor = new DynamicAccessorCache();
            foreach (var keyTable in _keyTables)
            {
                var table = keySet.Tables[keyTable.Value];
                if (table == null || table.Rows.Count == 0) continue;
                var persistable = Persisted[keyTable.Key];
                foreach (var key in GetKeyAssignments(persistable.InstanceType))
                    accessor.Write(persistable.Instance, key.Target.Field, table.Rows[0][KeyColumnName(key)]);
            }
        }

        private IEnumerable<IAssignment> GetKeyAssignments(Type type)
        {
            return _repositoryMapIndex.GetMap(type).GetRoot().Assignments.Where(a => a.Source.PrimaryKey);
        }

        private static string KeyColumnName(IAssignment key)
        {
            return key.Source.Entity + "." + key.Source.Field;
        }

        /// <summary>
        /// The one-to-many constraints by which the parent type owns the child type, limited to those whose parent
        /// field is a key (Key: parent field, Value: child field).
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> GetParentConstraints(Type parentType, Type childType)
        {
            if (!_repositoryMapIndex.HasMap(parentType)) return Enumerable.Empty<KeyValuePair<string, string>>();
            var keys = GetKeyAssignments(parentType).Select(a => a.Target.Field).ToList();
            return _repositoryMapIndex.GetMap(parentType).Relationships.OfType<OneToManyRelationship>()
                .Where(r => r.RelativeType.IsAssignableFrom(childType))
                .SelectMany(r => r.Constraints)
                .Where(c => keys.Contains(c.Key));
        }
    }
}
