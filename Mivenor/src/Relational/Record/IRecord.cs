/*
 * Declares a disposable record of fields. Each value can be read or written by name, by position
 * or by IAssignmentPoint. It also gives field types, related records by relationship name, and the
 * sources that contribute to a binding map.
 */
using System;
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Record
{
    public interface IRecord : IDisposable
    {
        int FieldCount { get; }
        Object this[string fieldName] { get; set; }
        Object this[int fieldIndex] { get;  set; }
        /// <summary>
        /// This indexer links records to mapping assignments; HasFieldForAssignment lets callers
        /// check for a field before reading it.
        /// </summary>
        Object this[IAssignmentPoint point] { get; set; }
        List<string> FieldNames { get; }
        Object[] FieldValues { get; }
        string RecordSource { get; }
        List<string> GetContributingSources(IBindingMap map);
        Type GetFieldType(string fieldName);
        Type GetFieldType(int fieldIndex);
        /// <summary>
        /// GetRelatedRecords returns a list of records, while GetRelatedSchemaRecord returns a
        /// single record for the same relationship name.
        /// </summary>
        List<IRecord> GetRelatedRecords(string relationship);
        IRecord GetRelatedSchemaRecord(string relationship);
        bool HasFieldForAssignment(IAssignmentPoint point);
        Object GetValueForAssignment(IAssignmentPoint point);
    }
}
