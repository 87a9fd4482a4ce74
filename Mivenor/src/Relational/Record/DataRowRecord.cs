/*
 * Exposes one DataRow as a record, reading fields by column name, index or assignment point.
 * Entity-qualified names are resolved to the table's actual columns even when the entity name in
 * the column carries a suffix. Child rows are reached through the DataSet relations that have this
 * row's table as parent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Record
{
    /// <summary>
    /// A record over one DataRow; two wrappers of the same row are equal.
    /// </summary>
    public class DataRowRecord : IRecord
    {
        protected DataRow _row;

        public DataRowRecord(DataRow row)
        {
            _row = row;
        }

        public static explicit operator DataRowRecord(DataRow row)
        {
            return new DataRowRecord(row);
        }

        public int FieldCount { get { return _row.Table.Columns.Count; } }
        /// <summary>
        /// The string indexer resolves "Entity.Field" names through GetColumnName, whereas the int
        /// indexer uses the raw column position.
        /// </summary>
        public object this[string fieldName] { get { return _row[GetColumnName(fieldName)]; } set { _row[GetColumnName(fieldName)] = value; } }
        public object this[int fieldIndex] { get { return _row[fieldIndex]; } set { _row[fieldIndex] = value; } }
        public object this[IAssignmentPoint point] { get { return _row[GetColumn(point)]; } set { _row[GetColumn(point)] = value; } }
        public List<string> FieldNames { get { return _row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList(); } }
        public object[] FieldValues { get { return _row.ItemArray; } }
        public string RecordSource { get { return _row.Table.TableName; } }

        /// <summary>
        /// Columns are named "Entity.Field"; in a relative's table the entity carries the suffix
        /// the table name ends with, e.g. "OrderLinesLines.Qty" in table "OrderLineLines".
        /// </summary>
        protected DataColumn GetColumn(IAssignmentPoint point)
        {
            var table = _row.Table;
            // The exact "Entity.Field" name is tried first. Otherwise a column is accepted if it
            // starts with the entity, ends with "." plus the field, and the part between them is a
            // suffix of the table name. For example, with entity "OrderLines" and field "Qty", the
            // column "OrderLinesLines.Qty" (19 chars) gives Substring(10, 19-10-3-1) = "Lines",
            // and table "OrderLineLines" ends with "Lines". Null means no column matched.
            return table.Columns[point.Entity + "." + point.Field] ?? table.Columns.Cast<DataColumn>().FirstOrDefault(c =>
                c.ColumnName.StartsWith(point.Entity) && c.ColumnName.EndsWith("." + point.Field) &&
                table.TableName.EndsWith(c.ColumnName.Substring(point.Entity.Length, c.ColumnName.Length - point.Entity.Length - point.Field.Length - 1)));
        }

        /// <summary>
        /// A name "Entity.Field" is found as an assignment point's column is; any other name stays as given.
        /// </summary>
        protected string GetColumnName(string fieldName)
        {
            var dot = fieldName.LastIndexOf('.');
            // The name is split at the last dot, so "A.B.C" is treated as entity "A.B" and field
            // "C".
            var column = dot < 0 ? null : GetColumn(new AssignmentPoint(false, fieldName.Substring(0, dot), fieldName.Substring(dot + 1)));
            return column == null ? fieldName : column.ColumnName;
        }

        public List<string> GetContributingSources(IBindingMap map)
        {
            // A source contributes when at least one of its assignments has a source point that
            // resolves to a column in this row's table.
            return map.Sources.Values.Where(s => s.Assignments.Any(a => HasFieldForAssignment(a.Source))).Select(s => s.SourceName).ToList();
        }

        /// <summary>
        /// Unlike the string indexer, this lookup uses the name as given, without resolving entity
        /// suffixes.
        /// </summary>
        public Type GetFieldType(string fieldName) { return _row.Table.Columns[fieldName].DataType; }
        public Type GetFieldType(int fieldIndex) { return _row.Table.Columns[fieldIndex].DataType; }

        /// <summary>
        /// Child rows through the named relation; empty when this row's table has no such relation.
        /// </summary>
        public List<IRecord> GetRelatedRecords(string relationship)
        {
            var relation = GetRelation(relationship);
            return relation == null ? new List<IRecord>() : _row.GetChildRows(relation).Select(r => (IRecord)new DataRowRecord(r)).ToList();
        }

        public IRecord GetRelatedSchemaRecord(string relationship)
        {
            var relation = GetRelation(relationship);
            // NewRow creates a row with the child table's schema but does not add it to the table.
            return relation == null ? null : new DataRowRecord(relation.ChildTable.NewRow());
        }

        protected DataRelation GetRelation(string relationship)
        {
            var set = _row.Table.DataSet;
            var relation = set == null ? null : set.Relations[relationship];
            // A relation with this name is ignored unless this row's table is its parent. A table
            // outside any DataSet has no relations at all.
            return relation != null && relation.ParentTable == _row.Table ? relation : null;
        }

        public bool HasFieldForAssignment(IAssignmentPoint point) { return GetColumn(point) != null; }
        public object GetValueForAssignment(IAssignmentPoint point) { return this[point]; }

        /// <summary>
        /// The row is not owned by the record, so there is nothing to release.
        /// </summary>
        public void Dispose() { }

        public override bool Equals(object obj)
        {
            var other = obj as DataRowRecord;
            // Equality is by DataRow reference, matching the hash code below.
            return other != null && other._row == _row;
        }

        public override int GetHashCode() { return _row.GetHashCode(); }
    }
}
