/*
 * An IRecordCollection that keeps records in a List and also tracks a cursor for step-by-step
 * traversal. Reads (Contains, CopyTo, enumeration, assignment-value search) go through the virtual
 * records property, so a subclass can supply records from elsewhere. Mutators such as Clear,
 * Insert, Remove and AddRange work directly on _recordList. The cursor starts before the first
 * record: MoveNext and MovePrevious shift it, Reset returns it, and Current reads through the
 * indexer. FindAssignmentEvaluator supplies the predicate GetRecordByAssignmentValues uses to keep
 * records whose fields equal given values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Common.Reflection;

namespace Mivenor.Relational.Record
{
    public abstract class RecordCollectionBase : IRecordCollection
    {
        #region Protected Members
        /// <summary>
        /// -1 means before the first record; Current treats it as index 0.
        /// </summary>
        protected int _currentIndex = -1;
        protected List<IRecord> _recordList = new List<IRecord>();

        #region Overridable Properties
        protected virtual List<IRecord> records
        {
            get { return _recordList; }
        }
        #endregion
        #endregion

        #region IRecordCollection Members
        #region IList<IRecord> Members
        #region Overridable Methods
        public virtual void Add( IRecord record )
        {
            bool IsAddable = true;
            // An empty collection accepts any record, and that first record fixes the field count
            // and names that every later Add must match. A mismatch is dropped without error.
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
                _recordList.Add( record );
        }

        /// <summary>
        /// Skips the shape check that Add applies, appending every record as given.
        /// </summary>
        public virtual void AddRange( List<IRecord> records )
        {
            _recordList.AddRange( records );
        }

        public virtual void Clear()
        {
            _recordList.Clear();
        }

        public virtual IRecord this[int index]
        {
            get
            {
                return _recordList[index];
            }
            set
            {
                _recordList[index] = value;
            }
        }

        public virtual int Count
        {
            get { return _recordList.Count; }
        }

        public virtual bool Contains( IRecord record )
        {
            return records.Contains( record );
        }

        public virtual void CopyTo( IRecord[] records, int index )
        {
            // The parameter named records hides the property, hence this.records.
            this.records.CopyTo( records, index );
        }

        public virtual IRecord CreateRecord()
        {
            throw new NotSupportedException();
        }
        #endregion        
        #endregion

        #region IEnumerator<IRecord> Members
        object IEnumerator.Current
        {
            // Before the first MoveNext this returns the first record. On an empty base collection
            // the list indexer throws ArgumentOutOfRangeException.
            get { return this[( _currentIndex < 0 ? 0 : _currentIndex )]; }
        }

        public virtual IRecord Current
        {
            get { return this[( _currentIndex < 0 ? 0 : _currentIndex )]; }
        }

        public virtual bool EndOfRecords
        {
            // With 3 records, MoveNext from -1 returns true three times (to 0, 1, 2) and false on
            // the fourth call. An empty list returns false at once.
            get { return _currentIndex == _recordList.Count - 1 || _recordList.Count == 0; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return records.GetEnumerator();
        }

        #region Overridable Methods
        /// <summary>
        /// Enumeration walks records independently and neither reads nor moves _currentIndex.
        /// </summary>
        public virtual IEnumerator<IRecord> GetEnumerator()
        {
            foreach ( IRecord record in records )
            {
                yield return record;
            }
        }

        public virtual IRecord GetFirstRecord()
        {
            return this[0];
        }

        public virtual IRecord GetLastRecord()
        {
            // On an empty collection this asks for index -1 and throws.
            return this[Count - 1];
        }

        public virtual List<IRecord> GetRecordByAssignmentValues( Dictionary<IAssignmentPoint, object> assignmentValues )
        {
            // T is IRecord here, so the evaluator reads values through the record indexer rather
            // than reflection.
            var eval = new FindAssignmentEvaluator<IRecord>( assignmentValues );
            return records.FindAll( eval.RecordHasValues );
        }

        public virtual List<IRecord> GetRecordList()
        {
            // Returns the live list, so changes made to it change the collection.
            return _recordList;
        }

        public virtual int IndexOf( IRecord record )
        {
            // Goes through Count and the indexer, so a subclass's overrides of both are used.
            // Matching uses each stored record's Equals.
            for ( int i = 0; i < Count; i++ )
            {
                if ( this[i].Equals( record ) )
                    return i;
            }

            return -1;
        }

        public virtual void Insert( int index, IRecord record )
        {
            _recordList.Insert( index, record );
        }

        public virtual bool IsReadOnly
        {
            get { return false; }
        }

        public virtual bool MoveNext()
        {
            if ( !EndOfRecords )
            {
                _currentIndex++;
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual bool MovePrevious()
        {
            // Stops at 0; only Reset puts the cursor back before the first record.
            if ( _currentIndex > 0 )
            {
                _currentIndex--;
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual string Name
        {
            get { return Reflector.GetCollectionElementType( _recordList ).FullName; }
        }

        /// <summary>
        /// Iterates over a sourceMap and attempts to create columns for missing columns in the record collection., 
        /// ignoring mismatched or unknown data types.
        /// </summary>
        /// <param name="schema">The source map.</param>
        public virtual void ReadSchema( ISourceMap schema )
        {
            throw new NotSupportedException();
        }

        public virtual bool Remove( IRecord record )
        {
            return _recordList.Remove( record );
        }

        public virtual void RemoveAt( int index )
        {
            _recordList.RemoveAt( index );
        }

        public virtual void Reset()
        {
            _currentIndex = -1;
        }
        #endregion
        #endregion
        #endregion

        #region IDisposable Members
        /// <summary>
        /// After this, _recordList is null and members that use it throw NullReferenceException.
        /// </summary>
        public virtual void Dispose()
        {
            _recordList.Clear();
            _recordList = null;
        }
        #endregion
    }

    class FindAssignmentEvaluator<T> where T : IRecord
    {
        #region Members
        private Dictionary<IAssignmentPoint, object> _fieldValues = new Dictionary<IAssignmentPoint, object>();
        #endregion

        #region Properties
        public Dictionary<IAssignmentPoint, object> FieldValues
        {
            get { return _fieldValues; }
            set { _fieldValues = value; }
        } 
        #endregion

        #region Public
        /// <summary>
        /// Every key must match; a null stored value matches only a null one, and an empty dictionary
        /// matches every record.
        /// </summary>
        public bool RecordHasValues( T record )
        {
            object value;
            foreach ( var key in _fieldValues.Keys )
            {
                // When T is exactly IRecord the value is read with the record's indexer keyed by
                // the assignment point. Any other T is read through Reflector.Read by the key's
                // Field.
                value = typeof( T ).Equals( typeof( IRecord ) ) ? record[key] : Reflector.Read( record, key.Field );
                // object.Equals calls the stored value's Equals, so types must match: a boxed 1
                // does not equal a boxed 1L.
                if ( !object.Equals( value, _fieldValues[key] ) )
                {
                    return false;
                }
            }

            return true;
        } 
        #endregion

        #region Constructor(s)
        internal FindAssignmentEvaluator()
        {
        }

        internal FindAssignmentEvaluator( Dictionary<IAssignmentPoint, object> fieldValues )
        {
            // The dictionary is kept by reference, so later changes by the caller alter what
            // matches.
            _fieldValues = fieldValues;
        } 
        #endregion
    }
}
