using System;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Builders
{
    /// <summary>
    /// Builds the update of one source by its primary key. An object that is neither new nor dirty writes nothing
    /// but its key, so relatives in the same batch can still find it.
    /// </summary>
    public class UpdateBuilder : PersistBuilder
    {
        /// <summary>
        /// The primary key of the source, plus its dates when concurrency is enforced, compared with the object's values.
        /// </summary>
        protected Where GetWhere(bool enforceConcurrency)
        {
            return Where.Criteria(new CriteriaClause(SourceMap.Assignments
                .Where(a => a.Source.PrimaryKey || (enforceConcurrency && IsDate(a)))
                .Select(a => Criterion.Column(a.Source.Field, SourceMap.SourceName)
                                 .EqualTo(Reflector.Read(Persistable.Instance, a.Target.Field).Literal()).And())
                .ToList()));
        }

        /// <summary>
        /// With <paramref name="enforceConcurrency"/> set, an update that finds no row, because another caller has
        /// deleted it or changed its dates, raises error state 14 naming the table.
        /// </summary>
        public override IQueryObject Build(bool enforceConcurrency)
        {
            if ((!Persistable.IsNew && !Persistable.IsDirty) || !Assignments.Any() || !SourceMap.Assignments.Any(a => a.Source.PrimaryKey))
                return InsertInstanceIntoKeyTable;

            var columns = Assignments.Select(a =>
            {
                var variableKey = _keyManager.GetKeyVariable(TargetType, a);
                return new AssignmentColumn(a.Source.Field).Set(variableKey != null
                    ? (IQueryObject)Variable.Named(variableKey)
                    : Reflector.Read(Persistable.Instance, a.Target.Field).Literal());
            }).ToQueryList();

            var query = _keyManager.GetVariableAssignments(TargetType, SourceMap, Parent) +
                        new Update(Table.From(SourceMap.SourceName), columns, GetWhere(enforceConcurrency));
            if (enforceConcurrency)
                query.Add(new IfBlock
                {
                    Criteria = new Criterion { Field = QueryValue.Reference("@@ROWCOUNT") }.EqualTo(0.Literal()),
                    ActionIfTrue = new RaiseError(SourceMap.SourceName.Literal(), 16.Literal(), 14.Literal())
                });
            return query.Add(InsertInstanceIntoKeyTable);
        }

        private bool IsDate(IAssignment assignment)
        {
            var type = Reflector.GetMemberType(TargetType, assignment.Target.Field);
            return type == typeof(DateTime) || type == typeof(DateTime?);
        }

        public UpdateBuilder(ISourceMap sourceMap, IPersistenceKeyManager keyManager, IPersistable target, IPersistable parent)
            : base(sourceMap, keyManager, target, parent)
        {
            _assignmentFilter = a => a.Persistable && !a.Source.PrimaryKey;
        }
    }
}
