using System.Collections.Generic;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Data.Try;
using Mivenor.Relational.Builders;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Deletes an object's rows from every source its map allows deleting, and its many-to-many links. When
    /// recursive, the relatives reached through one-to-many relationships go first; many-to-many relatives are
    /// peers and lose only their links.
    /// </summary>
    public class DeleteCommand : ICommand
    {
        private readonly IRepositoryMapIndex _repositoryMapIndex;
        private readonly IDataInterface _dataInterface;
        private readonly object _instance;
        private readonly bool _recursive;
        private readonly bool _useTransaction;

        public DeleteCommand(IRepositoryMapIndex repositoryMapIndex, IDataInterface dataInterface, object instance, bool recursive, bool useTransaction)
        {
            _repositoryMapIndex = repositoryMapIndex;
            _dataInterface = dataInterface;
            _instance = instance;
            _recursive = recursive;
            _useTransaction = useTransaction;
        }

        public void Execute()
        {
            // The root and, when recursive, every object that it or another target holds one-to-many, however the
            // graph otherwise reaches it; each is listed after its holder, so the reversed list deletes children first.
            var targets = new List<IPersistable> { PersistenceDecorator.Create(_instance, _repositoryMapIndex) };
            for (var i = 0; _recursive && i < targets.Count; i++)
                foreach (var relative in targets[i].Relatives.Where(r => !(r.Value1 is ManyToManyRelationship)).Select(r => r.Value2))
                    if (!targets.Any(t => ReferenceEquals(t.Instance, relative.Instance))) targets.Add(relative);
            targets.Reverse();

            var statements = new QueryList();
            foreach (var target in targets)
            {
                var map = _repositoryMapIndex.GetMap(target.InstanceType);
                if (!map.CanDelete) continue;
                statements.AddRange(map.Relationships.OfType<ManyToManyRelationship>().Select(r => (IQueryObject)new Delete(
                    Table.From(r.Container.ContainerName), Where.Criteria(new CriteriaClause(r.Container.SubjectPairs
                        .Select(p => Criterion.Column(p.Source, r.Container.ContainerName).EqualTo(Reflector.Read(target.Instance, p.Target).Literal()).And())
                        .ToList())))));
                statements.AddRange(map.GetSourceMapsInCreateOrder(true).Where(s => s.CanDelete)
                    .Select(s => new DeleteBuilder(s, null, target, null).Build(false)));
            }
            if (statements.Count > 0) _dataInterface.ExecuteCommand(statements, _useTransaction, _repositoryMapIndex);
        }
    }
}
