/*
 * Wraps a List<T> and records which items were added or removed since the last ResetState, so a
 * caller can read those changes through GetAddedRelatives and GetRemovedRelatives. Add and Insert
 * put an item in the inserted set and take it out of the deleted set, while Remove, RemoveAt and
 * Clear do the reverse. Both sets are created on first use by their properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivenor.Relational.Provider
{
    public class StatefulList<T>:IList<T>, IStatefulList<T>
    {
        protected List<T> _deletedSet;
        protected List<T> _insertedSet;
        protected List<T> _internalList;

        /// <summary>
        /// Returns a new List copied from the current items, so changes to the result are not
        /// tracked; a null source gives null.
        /// </summary>
        public static implicit operator List<T>(StatefulList<T> source)
        {
            return source == null ? null : new List<T>(source);
        }

        public StatefulList()
        {
            _internalList = new List<T>();
        }

        /// <summary>
        /// Items copied from source are not recorded as inserted.
        /// </summary>
        public StatefulList(IEnumerable<T> source)
        {
            _internalList = new List<T>(source);
        }

        /// <summary>
        /// Created empty on first read, also after null is assigned, so this getter never returns
        /// null.
        /// </summary>
        public List<T> InsertedSet
        {
            get
            {
                if(_insertedSet==null)
                    _insertedSet = new List<T>();
                return _insertedSet;
            }
            set { _insertedSet = value; }
        }

        public List<T> DeletedSet
        {
            get
            {
                if (_deletedSet == null)
                    _deletedSet = new List<T>();
                return _deletedSet;
            }
            set { _deletedSet = value; }
        }

        #region IList<T> Members

        public T this[int index]
        {
            get { return _internalList[index]; }
            set { _internalList[index] = value; }
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)

        {
            // Items equal to default(T), such as null or 0 for int, are ignored and not tracked.
            if (!object.Equals(item, default(T)))
            {
                InsertedSet.Add(item);
                // An item removed earlier and now added back leaves the deleted set, so it is not
                // reported in both.
                DeletedSet.Remove(item);
                _internalList.Add(item);
            }
        }

        public void Clear()
        {
            InsertedSet.Clear();

            // Runs before the internal list is cleared because Except enumerates this list; Except
            // also skips items already deleted and repeats, so [a, b, b] with deleted [b] adds
            // only a.
            DeletedSet.AddRange(this.Except(DeletedSet));
            _internalList.Clear();
        }

        public bool Contains(T item)
        {
            return _internalList.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _internalList.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _internalList.Count; }
        }

        #endregion

        #region IList<T> Members

        public int IndexOf(T item)
        {
            return _internalList.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            InsertedSet.Add(item);
            DeletedSet.Remove(item);
            _internalList.Insert(index, item);
        }

        #endregion

        #region ICollection<T> Members

        public bool IsReadOnly
        {
            get { return ((ICollection<T>) _internalList).IsReadOnly; }
        }

        #endregion

        #region IStatefulList Members

        public object[] GetAddedRelatives()
        {
            // Reads the field rather than the property so nothing is allocated when no item was
            // added, returning an empty array in that case.
            return _insertedSet == null ? new object[] {} : _insertedSet.Cast<object>().ToArray();
        }

        #endregion

        #region IEnumerable<T> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return _internalList.GetEnumerator();
        }

        #endregion

        #region IStatefulList Members

        public object[] GetRemovedRelatives()
        {
            return _deletedSet == null ? new object[] {} : _deletedSet.Cast<object>().ToArray();
        }

        #endregion

        #region ICollection

        public bool Remove(T item)
        {
            // The sets change only when an item was found and removed.
            var success = _internalList.Remove(item);
            if (success)
            {
                DeletedSet.Add(item);
                InsertedSet.Remove(item);
            }
            return success;
        }

        public void RemoveAt(int index)
        {
            // The item is read first because the index no longer points at it after removal; a bad
            // index throws before any set changes.
            T item = _internalList[index];
            _internalList.RemoveAt(index);
            InsertedSet.Remove(item);
            DeletedSet.Add(item);
        }

        #endregion

        #region IStatefulList Members


        /// <summary>
        /// Empties both change sets but leaves the list contents as they are.
        /// </summary>
        public void ResetState()
        {
            InsertedSet.Clear();
            DeletedSet.Clear();
        }

        #endregion
    }
}
