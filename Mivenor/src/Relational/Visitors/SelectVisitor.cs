using System;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Builders;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Visitors
{
    /// <summary>
    /// Builds one select batch for a type and the relatives the navigator visits: each visited
    /// type gets a holding table, filled and then read back, as one result table named after
    /// the type plus the navigating property.
    /// </summary>
    public class SelectVisitor : TypeVisitorBase, ITypeVisitor
    {
        protected ILoadInstruction _instructions;
        protected IRepositoryMapIndex _maps;
        protected List<SelectBuilder> _builders = new List<SelectBuilder>();
        protected Dictionary<Type, SelectBuilder> _lastBuilders = new Dictionary<Type, SelectBuilder>();

        public List<string> TableNames { get; private set; }

        public SelectVisitor(ILoadInstruction instructions, IDatabaseProvider provider, IRepositoryMapIndex repositoryMapIndex)
        {
            _instructions = instructions;
            _maps = repositoryMapIndex;
            TableNames = new List<string>();
        }

        public void Visit(Type type)
        {
            Add(type, "");
        }

        public void Visit(ITargetRelationship relative)
        {
            _visited.Add(relative);
            var parentInstruction = _instructions.GetInstructionForType(relative.SubjectType);
            var childInstruction = _instructions.GetInstructionForType(relative.RelativeType);
            if (parentInstruction != null && parentInstruction.LimitByChildren && childInstruction != null)
                ConstrainByChildren(_lastBuilders[relative.SubjectType], relative, childInstruction);
            Add(relative.RelativeType, relative.RelativeProperty);
        }

        protected void Add(Type type, string suffix)
        {
            _builders.Add(_lastBuilders[type] = new SelectBuilder(_maps, type, suffix, _instructions));
            TableNames.Add(type.Name + suffix);
        }

        /// <summary>
        /// Keeps only the parents that have a child matching the child instruction's criteria:
        /// each parent key must be IN the matching children's foreign keys, or, many-to-many, IN
        /// the link table's subject column of the link rows joined to the matching children.
        /// </summary>
        protected void ConstrainByChildren(SelectBuilder parent, ITargetRelationship relative, ILoadInstruction childInstruction)
        {
            var subjectMap = _maps.GetMap(relative.SubjectType);
            var relativeMap = _maps.GetMap(relative.RelativeType);
            var link = relative is ManyToManyRelationship ? ((ManyToManyRelationship)relative).Container : null;
            var constraints = link == null ? ((OneToManyRelationship)relative).Constraints : link.SubjectPairs.ToDictionary(p => p.Target, p => p.Source);
            foreach (var constraint in constraints)
            {
                var key = subjectMap.GetAssignmentsByTargetField(constraint.Key).First();
                var foreignKey = link == null ? relativeMap.GetAssignmentsByTargetField(constraint.Value).First().Source : new AssignmentPoint(false, link.ContainerName, constraint.Value);
                var children = Select.Query(Table.From(relativeMap.GetRootName()), Column.Column(foreignKey.Field).OwnedBy(foreignKey.Entity));
                if (link != null) children.Table.Join(Table.InnerJoin(link.ContainerName).On(new CriteriaClause(link.RelativePairs.Select(p =>
                {
                    var childKey = relativeMap.GetAssignmentsByTargetField(p.Target).First().Source;
                    return Criterion.Column(childKey.Field, childKey.Entity).EqualTo(Column.Named(p.Source).OwnedBy(link.ContainerName)).And();
                }).ToList())));
                if (childInstruction.Criteria.Count > 0) children.Qualifiers.Add(new Where(childInstruction.Criteria));
                parent.Constraints.Add(Criterion.Column(key.Source.Field, key.Source.Entity).In(children));
            }
        }

        /// <summary>
        /// The statements of every visited type, in visiting order, as one batch.
        /// </summary>
        public IQueryObject GetQuery()
        {
            var query = new QueryList();
            _builders.ForEach(b => query.Add(b.HoldingTable).Add(b.InsertIntoHoldingTable).Add(b.SelectFromHoldingTable));
            return query;
        }
    }
}
