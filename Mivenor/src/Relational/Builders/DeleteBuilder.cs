using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Builders
{
    /// <summary>
    /// Builds the delete of the object's row from one source, by the source's primary key.
    /// </summary>
    public class DeleteBuilder : PersistBuilder
    {
        public override IQueryObject Build(bool enforceConcurrency)
        {
            // Without a key the delete would remove every row.
            if (!Assignments.Any()) return new QueryList();
            return new Delete(Table.From(SourceMap.SourceName), Where.Criteria(new CriteriaClause(Assignments
                .Select(a => Criterion.Column(a.Source.Field, SourceMap.SourceName)
                                 .EqualTo(Reflector.Read(Persistable.Instance, a.Target.Field).Literal()).And())
                .ToList())));
        }

        public DeleteBuilder(ISourceMap sourceMap, IPersistenceKeyManager keyManager, IPersistable target, IPersistable parent)
            : base(sourceMap, keyManager, target, parent)
        {
            _assignmentFilter = a => a.Source.PrimaryKey;
        }
    }
}
