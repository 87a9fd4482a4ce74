using System.Linq;
using System.Data;
using Mivenor.Common.Reflection;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Builders
{
    public class InsertBuilder : PersistBuilder
    {
        #region Protected Members

        /// <summary>
        /// Creates an array of columns based on the assigment count for the mapping.
        /// </summary>
        /// <returns>A <see cref="IQueryObject"/> of <see cref="InsertColumn"/></returns>
        protected QueryList InsertColumns
        {
            get
            {
                // Column order matches InsertValues because both read the same Assignments
                // sequence.
                return Assignments.Select( a => ColumnContainer<InsertColumn>.Column(a.Source.Field)).ToQueryList();
            }
        }

        /// <summary>
        /// Created an array of <see cref="QueryValue"/>s to represent values in an insert statement.
        /// </summary>
        protected QueryList InsertValues
        {
            get 
            {
                return Assignments.Select(a =>
                                              {
                                                  IQueryObject value;
                                                  // A non-null key variable means the value comes from
                                                  // a key generated earlier in the batch, not from the
                                                  // object.
                                                  string variableKey = _keyManager.GetKeyVariable(TargetType, a);

                                                  if (variableKey != null)
                                                  {
                                                      value = Variable.Named(variableKey);

                                                  }
                                                  else
                                                  {
                                                      // Null field values are written as literals. The
                                                      // filter allows them only for nullable assignments.
                                                      value = Reflector.Read(Persistable.Instance, a.Target.Field).Literal();
                                                  }

                                                  return value;
                                              }
                    ).ToQueryList();
            }
        }


        #endregion

        #region Base Method Implementation

        /// <summary>
        /// Builds the key variable assignments followed by the insert query for the target object.
        /// </summary>
        /// <param name="enforceConcurrency">if set to <c>true</c> to enforce concurrency by filtering non-current rows.</param>
        /// <returns>The <see cref="IQueryObject"/> for the insert call.</returns>
        public override IQueryObject Build(bool enforceConcurrency)
        {
            // The variable assignments are placed before the insert so the key variables exist
            // when the values refer to them.
            return _keyManager.GetVariableAssignments(TargetType, SourceMap, Parent) +
                   Insert.Query(Table.From(SourceMap.SourceName), InsertColumns, InsertValues).Outputs(OutputClause);
        }

        #endregion

        public InsertBuilder(ISourceMap sourceMap, IPersistenceKeyManager keyManager, IPersistable target, IPersistable parent) : base(sourceMap, keyManager, target, parent)
        {
            // An assignment is written only if it is persistable and either gets a key variable,
            // is nullable, or currently has a non-null value. Non-nullable null fields are left
            // out, so the database default applies.
            _assignmentFilter = a => a.Persistable
                                 && (  keyManager.GetKeyVariable(TargetType, a) != null 
                                    || a.Nullable 
                                    || Reflector.Read(target.Instance, a.Target.Field) !=  null);
        }
    }
}
