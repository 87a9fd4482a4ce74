using System;
using System.Collections.Generic;
using Mivenor.Common.Reflection;

namespace Mivenor.Relational.Record
{
    /// <summary>
    /// Provides the ability to evaluate property values.
    /// </summary>
    /// <typeparam name="T">Value Type</typeparam>
    class FindEvaluator<T> : IDisposable
    {
        /// <summary>
        /// Gets the Dictionary of FieldName/FieldValues.
        /// </summary>
        /// <value>A string keyed Dictionary of values.</value>
        public Dictionary<string, object> FieldValues
        {
            get { return _fieldValues; }
            set { _fieldValues = value; }
        }

        /// <summary>
        /// Defines the Dictionary of FieldName/FieldValues.
        /// </summary>
        private Dictionary<string, object> _fieldValues = new Dictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FindEvaluator&lt;T&gt;"/> class.
        /// </summary>
        internal FindEvaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FindEvaluator&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="fieldValues">The field values.</param>
        internal FindEvaluator(Dictionary<string, object> fieldValues)
        {
            _fieldValues = fieldValues;
        }

        /// <summary>
        /// Returns `true` if the `record` holds every one of the specified field values.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns>
        /// 	<c>true</c> if the object passes all checks; otherwise, <c>false</c>.
        /// </returns>
        public bool RecordHasValues(T record)
        {
            object value;
            // An empty dictionary checks nothing, so every record passes.
            foreach (string name in _fieldValues.Keys)
            {
                // When T is exactly IRecord the value comes from the record's indexer; any other
                // T, including classes that implement IRecord, is read by name through Reflector.
                value = typeof (T).Equals(typeof (IRecord)) ? ((IRecord) (object) record)[name] : Reflector.Read(record, name);
                // The record's value is the receiver, so its Equals decides, and a boxed 1 does
                // not equal a boxed 1L. A field that reads as null matches only a null value.
                if (!object.Equals(value, _fieldValues[name])) return false;
            }
            return true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // After Dispose the dictionary is null and RecordHasValues throws on its next call.
            if (_fieldValues != null)
            {
                _fieldValues.Clear();
                _fieldValues = null;
            }
        }
    }
}
