using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Builders;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Common;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Provides mechanisms for building data persistence calls.
    /// </summary>
    public abstract class PersistBuilder
    {

        #region Protected Members

        /// <summary>
        /// Gets the assignments in the <see cref="SourceMap"/> that contain data to be persisted.
        /// </summary>
        protected IEnumerable<IAssignment> Assignments
        {
            get
            {
                // The filter is evaluated lazily and cached as a query, not a list. It re-runs
                // against the object's current state on every enumeration.
                if (_assignments == null)
                {
                    _assignments = SourceMap.Assignments.Where(_assignmentFilter);
                }

                return _assignments;
            }
        }

        /// <summary>
        /// The persistable object being saved.
        /// </summary>
        protected IPersistable Persistable { get; set; }

        /// <summary>
        /// A query that inserts a record into the temporary key table to track identity columns.
        /// </summary>
        protected IQueryObject InsertInstanceIntoKeyTable
        {
            get
            {
                // A new key-table insert is built on every access, not cached.
                return _keyManager.GetInsertIntoKeyTable(Persistable);
            }
        }

        /// <summary>
        /// Creates the output clause that retrieves the assigned identity column into a variable.
        /// </summary>
        protected Output OutputClause
        {
            get
            {
                // Reads from the INSERTED pseudo-table so the generated identity can be captured
                // within the same statement.
                return _keyManager.GetOutputClauseForSource(Persistable, SourceMap, "INSERTED");
            }
        }

        /// <summary>
        /// The parent persistable object.
        /// </summary>
        protected IPersistable Parent { get; set; }

        /// <summary>
        /// The type of the <see cref="Parent"/> object.
        /// </summary>
        protected Type ParentType { get; set; }

        /// <summary>
        /// The repository index contaning the maps for the <see cref="TargetType"/> and <see cref="ParentType"/>.
        /// </summary>
        protected IRepositoryMapIndex RepositoryMapIndex { get; set; }

        /// <summary>
        /// The source that contains the mappings for data transfer.
        /// </summary>
        protected ISourceMap SourceMap
        {
            get
            {
                return _sourceMap;
            }
        }

        /// <summary>
        /// The type of the object to be persisted.
        /// </summary>
        protected Type TargetType { get; set; }
        #endregion

        #region Single Persist Methods

        /// <summary>
        /// Builds the call for the command.
        /// </summary>
        /// <param name="enforceConcurrency">if set to <c>true</c> dates are compared in where clauses to check for concurrency.</param>
        /// <returns>The query object for the persistence call.</returns>
        public abstract IQueryObject Build(bool enforceConcurrency);

        /// <summary>
        /// Gets an instance of a persistence method depending on the state of the instance to be persisted.
        /// </summary>
        /// <param name="sourceMap">The source map.</param>
        /// <param name="keyManager"></param>
        /// <param name="target">The target object for persistence.</param>
        /// <param name="parent">The parent object for the target.</param>
        /// <returns>An instance of <see cref="PersistBuilder"/>.</returns>
        public static PersistBuilder GetBuilderForInstance(ISourceMap sourceMap, IPersistenceKeyManager keyManager, IPersistable target , IPersistable parent )
        {
            //handle cases where partial update maps are hitting targets for which they do not apply.

            if( !sourceMap.CanInsert && !sourceMap.CanUpdate )
                return new PersistNothingBuilder(sourceMap, keyManager, target, parent);
            
            // A dirty object goes to insert when the map cannot update, even if the object is not
            // new.
            if ((target.IsNew && sourceMap.CanInsert) || (target.IsDirty && !sourceMap.CanUpdate))
                return new InsertBuilder(sourceMap, keyManager, target, parent);

            // Anything left, including new objects on a map that only updates, goes to update.
            return new UpdateBuilder(sourceMap, keyManager, target, parent);
        }

        #endregion

        /// <summary>
        /// The source for value assignments.
        /// </summary>
        protected ISourceMap _sourceMap;

        /// <summary>
        /// A collection of valid assignments for the source.
        /// </summary>
        protected IEnumerable<IAssignment> _assignments;

        /// <summary>
        /// The key manager for this call.
        /// </summary>
        protected IPersistenceKeyManager _keyManager;

        /// <summary>
        /// A function that must evaluate to true in order for the code to include itself in a collection call.
        /// </summary>
        protected Func<IAssignment, bool> _assignmentFilter;

        public PersistBuilder(ISourceMap sourceMap, IPersistenceKeyManager keyManager, IPersistable target, IPersistable parent)
        {
            _sourceMap = sourceMap;
            Persistable = target;
            TargetType = target.InstanceType;
            Parent = parent;
            // Without a parent, ParentType falls back to object instead of null.
            ParentType = parent == null ? typeof(object) : parent.InstanceType;
            _keyManager = keyManager;
        }
    }
}
