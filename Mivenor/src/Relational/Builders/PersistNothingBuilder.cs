/*
 * A persist builder whose Build yields only the inherited InsertInstanceIntoKeyTable query and
 * adds no statement of its own for the target.
 */
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Builders
{
    public class PersistNothingBuilder : PersistBuilder
    {
        public override IQueryObject Build(bool enforceConcurrency)
        {
            // enforceConcurrency is not read, so the same query comes back whether or not it is
            // set.
            return InsertInstanceIntoKeyTable;
        }

        /// <summary>
        /// All four arguments go straight to PersistBuilder, and this class keeps no state of its
        /// own.
        /// </summary>
        public PersistNothingBuilder
        (
            ISourceMap sourceMap,
            IPersistenceKeyManager keyManager,
            IPersistable target,
            IPersistable parent
        )
            : base(sourceMap, keyManager, target, parent)
        {
        }
    }
}
