/*
 * Chooses a type for a record by testing registered predicates in registration order; the first
 * predicate that returns true supplies its type, and Object is returned when none match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivenor.Relational.Mapping.Interface{
    [Serializable]
    public class PredicateDiscriminator: IDiscriminate{
        private List<Mivenor.Common.Tuple<Func<Record.IRecord,bool>,Type>> _predicates = new List<Mivenor.Common.Tuple<Func<Record.IRecord, bool>, Type>>();
        private Type _defaultType = typeof(Object);

        /// <summary>
        /// Returns this so calls chain, e.g. RegisterType&lt;A&gt;(p).RegisterType&lt;B&gt;(q).
        /// </summary>
        public PredicateDiscriminator RegisterType<T>(Func<Record.IRecord,bool> predicate){
            this._predicates.Add(Mivenor.Common.Tuple.Create(predicate, typeof(T)));
            return this;
        }
        
        public Type GetAppropriateType(Record.IRecord record) {
            var match = this._predicates.FirstOrDefault(p => p.Value1(record));
            return match == null ? this._defaultType : match.Value2;
        }
    }
}
