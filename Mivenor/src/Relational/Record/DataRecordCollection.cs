/*
 * A record collection backed by a DataTable: the table's rows are the storage, and each row is
 * wrapped as a DataRowRecord when read. The overridden members (records, Add, CreateRecord, the
 * indexer getter, Count, EndOfRecords, GetRecordList, Name, ReadSchema) all work on _table.
 * Inherited mutators such as Clear, Insert, Remove and the indexer setter still act on the base
 * _recordList. The table can be supplied, named or created empty, and an implicit conversion wraps
 * an existing DataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mivenor.Relational.Mapping.Interface;
using System.Collections;

namespace Mivenor.Relational.Record
{
    public class DataRecordCollection : RecordCollectionBase, IDisposable
    {
        #region Protected Members
        protected DataTable _table;
        #endregion

        #region RecordCollectionBase Members
        protected override List<IRecord> records
        {
            get
            {
                // A new list is built on every access, so edits to it never reach the table.
                // Contains, CopyTo and enumeration in the base all read through this property.
                List<IRecord> result = new List<IRecord>();
                foreach ( DataRow row in _table.Rows )
                {
                    result.Add( (DataRowRecord)row );
                }

                return result;
            }
        }

        public override void Add( IRecord record )
        {
            // The first record sets the shape. Later records need the same field count, and each
            // of their names must appear in the first record. For example, with {Id, Name} stored,
            // {Id, Title} fails on Title and is silently not added.
            bool IsAddable = true;
            if ( Count != 0 )
            {
                if ( record.FieldCount != this[0].FieldCount )
                    IsAddable = false;

                if ( IsAddable )
                {
                    foreach ( string name in record.FieldNames )
                    {
                        if ( !this[0].FieldNames.Contains( name ) )
                        {
                            IsAddable = false;
                            break;
                        }
                    }
                }
            }

            if ( IsAddable )
            {
                // An exact type test, so subclasses of DataRowRecord take the by-name branch.
                if ( record.GetType() == typeof( DataRowRecord ) )
                {
                    // Rows.Add(object[]) places values by position, so FieldValues must follow the
                    // table's column order.
                    _table.Rows.Add( record.FieldValues );
                }
                else
                {
                    DataRow row = _table.NewRow();
                    foreach ( DataColumn column in _table.Columns )
                    {
                        // Copies by column name, so the record's field order does not matter here.
                        row[column.ColumnName] = record[column.ColumnName];
                    }
                    _table.Rows.Add( row );
                }
            }
        }

        public override IRecord CreateRecord()
        {
            var row = _table.NewRow();
            // The new row is attached at once, so it counts in Count before any values are set.
            this._table.Rows.Add( row );
            return new DataRowRecord( row );
        }
        #endregion

        #region IEnumerator<IRecord> Members
        public override bool EndOfRecords
        {
            // With 3 rows this is true at index 2 or when the table is empty, so MoveNext advances
            // at most to the last row.
            get { return _currentIndex == _table.Rows.Count - 1 || _table.Rows.Count == 0; }
        }

        public override IRecord this[int index]
        {
            // Only the getter is overridden, so assigning through the indexer still writes the
            // base _recordList, not the table.
            get { return new DataRowRecord( _table.Rows[index] ); }
        }

        public override int Count
        {
            get { return _table.Rows.Count; }
        }

        public override List<IRecord> GetRecordList()
        {
            // Returns the rebuilt copy from records, unlike the base version, which returns its
            // live list.
            return records;
        }

        public override string Name
        {
            get { return _table.TableName; }
        }

        /// <summary>
        /// Iterates over a sourceMap and attempts to create columns for missing columns in the record collection., 
        /// ignoring mismatched or unknown data types.
        /// </summary>
        /// <param name="sourceMap">The source map.</param>
        public override void ReadSchema( ISourceMap sourceMap )
        {
            // A column is added for each assignment whose source field is not yet in the table.
            foreach ( IAssignment assignment in sourceMap.Assignments )
            {
                // New columns get DataColumn's default string type, whatever the source's data
                // type.
                if ( !this._table.Columns.Contains( assignment.Source.Field ) )
                    this._table.Columns.Add( new DataColumn( assignment.Source.Field ) );
            }
        }
        #endregion

        #region Implicit Operators
        public static implicit operator DataRecordCollection( DataTable table )
        {
            // Wraps the given table without copying it, so changes show in the original DataTable.
            return new DataRecordCollection( table );
        }
        #endregion

        #region Constructor(s)
        public DataRecordCollection()
        {
            _table = new DataTable();
        }

        public DataRecordCollection( string tableName )
        {
            _table = new DataTable( tableName );
        }

        public DataRecordCollection( DataTable table )
        {
            _table = table;
        }

        #endregion

        #region IDisposable Members
        /// <summary>
        /// Declared without override, so this hides the base Dispose. Calls through IDisposable
        /// reach it because the class restates that interface, while a RecordCollectionBase-typed
        /// call runs the base version.
        /// </summary>
        public void Dispose()
        {
            this._table.Dispose();
            // Afterwards every member that touches _table throws NullReferenceException.
            this._table = null;
        }
        #endregion
    }
}
