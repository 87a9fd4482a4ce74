/*
 * Declares tracking of persisted instances by Guid and creation of query pieces for key handling.
 * These pieces include variable and table declarations, key selects, output clauses per source,
 * inserts into a key table, and variable assignments. PopulateKeys takes a DataSet of keys, and
 * RegisterType and RegisterPersistableInstance add entries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Repository
{
    public interface IPersistenceKeyManager
    {
        /// <summary>
        /// Keyed by Guid, the same type as IPersistable.PersistenceTicket.
        /// </summary>
        Dictionary<Guid, IPersistable> Persisted { get; }
        IEnumerable<string> GetKeyList(Type type, ISourceMap sourceMap);
        Select GetKeySelectStatement(Type type, string property, IPersistable persistable);
        string GetKeyVariable(Type type, IAssignment assignment);
        IQueryObject GetInsertIntoKeyTable(IPersistable persistable);
        Output GetOutputClauseForSource(IPersistable persistable, ISourceMap sourceMap, string rowName);
        /// <summary>
        /// Takes an optional parent IPersistable, so assignments can draw on a parent's values.
        /// </summary>
        QueryList GetVariableAssignments(Type type, ISourceMap sourceMap, IPersistable parent);
        IQueryObject GetVariableDeclarations();
        IQueryObject GetTableDeclarations();
        IQueryObject GetTableSelection();
        IEnumerable<string> GetTableVariableNames();
        void PopulateKeys(DataSet keySet);
        void RegisterPersistableInstance(IPersistable persistable);
        void RegisterType(Type type);
    }
}
