/*
 * Builds the queries that load one mapped type through a holding table. A select covers the root
 * table and its left-joined child and link tables. An insert puts that select's rows into a table
 * variable, and a second select reads every column back out. Each part is built on first access
 * and cached, so Constraints, Instruction and the target type must be settled before the insert or
 * select is read. The holding table's columns, the insert column list and the select column list
 * all come from one assignment sequence, which keeps them in matching order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Common.Reflection;
using Mivenor.Data.Query;
using Mivenor.Extensions;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Repository;

namespace Mivenor.Relational.Builders
{
    public class SelectBuilder
    {
        /// <summary>
        /// Owner name for an assignment's holding-table column: its source entity plus the suffix,
        /// so entity Order with suffix _2 gives Order_2.
        /// </summary>
        protected string GetOwnedBy(IAssignment assignment)
        {
            return assignment.Source.Entity + _tableSuffix;
        }

        /// <summary>
        /// Name of the holding table variable: the target type's name plus the suffix.
        /// </summary>
        protected string GetOwnedBy()
        {
            return Map.TargetType.Name + _tableSuffix;
        }

        public string Source { get; set; }

        public IMapIndex MapIndex { get; set; }
        public ILoadInstruction Instruction { get; set; }

        private IRepositoryMapIndex _repositoryMapIndex;
        private IRepositoryMapIndex RepositoryMapIndex
        {
            get
            {
                // Reached only when the constructor was given a null index; one is then built from
                // MapIndex and Source, which must be set first.
                _repositoryMapIndex = _repositoryMapIndex ?? new RepositoryMapIndex(MapIndex, Source);
                return _repositoryMapIndex;
            }
        }

        private string _tableSuffix = "";

        /// <summary>
        /// Criteria the select visitor adds, ANDed with the instruction's own.
        /// </summary>
        public List<IClause> Constraints { get; private set; }

        public SelectBuilder(IRepositoryMapIndex maps, Type type, string suffix, ILoadInstruction instruction)
        {
            _repositoryMapIndex = maps;
            Constraints = new List<IClause>();
            _tableSuffix = suffix;
            TargetType = type;
            Instruction = instruction;
        }

        private Type _targetType;
        private Type TargetType
        {
            get { return _targetType; }
            set { _targetType = value; }
        }

        private ILoadInstruction _typeInstruction;
        private ILoadInstruction TypeInstruction
        {
            get
            {
                // Falls back from the type's own instruction to the default one, and the cached
                // result ignores later changes to Instruction.
                _typeInstruction = _typeInstruction ?? Instruction.GetInstructionForType(TargetType) ?? Instruction.GetDefaultInstruction(TargetType);
                return _typeInstruction;
            }
        }

        private IBindingMap _map;
        private IBindingMap Map
        {
            get
            {
                _map = _map ?? RepositoryMapIndex.GetMap(TargetType);
                return _map;
            }
        }

        private IEnumerable<IAssignment> _assignments;
        private IEnumerable<IAssignment> Assignments
        {
            get
            {
                if (_assignments == null)
                {
                    // After LoadOnly the named properties restrict the columns, but primary keys
                    // always stay in. On a complete load every selectable column is kept.
                    // Link-table columns are always appended. This sequence is re-evaluated on each use.
                    _assignments = Map.Sources.Values.Where(s => s.CanSelect).SelectMany(s => s.Assignments).Where(a => !TypeInstruction.CompleteLoad ? TypeInstruction.Properties.Contains(a.Target.Field) || a.Source.PrimaryKey : true).Concat(AdditionalAssignments);
                }

                return _assignments;
            }
        }

        private Table[] _joinTables;
        private Table[] JoinTables
        {
            get
            {
                // BuildJoinTables returns null when there is nothing to join, and a null result is
                // not cached, so it is rebuilt on each read.
                _joinTables = _joinTables ?? BuildJoinTables(null);
                return _joinTables;
            }
        }

        private Select _selectIntoHolding;
        private Select SelectIntoHoldingTable
        {
            get
            {
                if (_selectIntoHolding == null)
                {
                    // Each column is aliased as owner.entity, so entity Order with suffix _2 gives
                    // Order_2.Order.
                    _selectIntoHolding = Select.Query(Table.From(Map.GetRootName()).Join(JoinTables), Assignments.Select(a => Column.Column(a.Source.Field).OwnedBy(a.Source.Entity).As(string.Format("{0}.{1}", GetOwnedBy(a), a.Source.Entity))).ToQueryList());

                    // Paging is added only when both index and size are positive, so an index or
                    // size of 0 leaves the query unpaged.
                    if (TypeInstruction.PageIndex > 0 && TypeInstruction.PageSize > 0) _selectIntoHolding.Qualifiers.Add(Page.PageSize(TypeInstruction.PageSize).PageIndex(TypeInstruction.PageIndex));
                    var criteria = new SearchCriteria();
                    if (TypeInstruction.Criteria != null) criteria.AddRange(TypeInstruction.Criteria);
                    // Constraints are ANDed after the instruction's own criteria, each wrapped in
                    // its own clause, and the Where is left out when neither supplies anything.
                    Constraints.ForEach(c => criteria.And(new CriteriaClause(c)));
                    if (criteria.Count > 0) _selectIntoHolding.Qualifiers.Add(new Where(criteria));
                    if (TypeInstruction.OrderClause != null && TypeInstruction.OrderClause.ColumnList.Count > 0) _selectIntoHolding.Qualifiers.Add(TypeInstruction.OrderClause);
                }

                return _selectIntoHolding;
            }
        }

        /// <summary>
        /// Nests joins recursively: each child source of root becomes a left join on its join
        /// criteria and carries the joins of its own children. A null root means the map's root.
        /// </summary>
        protected Table[] BuildJoinTables(ISourceMap root)
        {
            if (root == null) root = Map.GetRoot();

            var joins = Map.GetChildSources(root.SourceName);
            var additional = AdditionalJoins;

            if (joins.Count() > 0)
            {
                return joins.Select(joinTable =>
                {
                    var q = Table.From(joinTable.Join.Relative).On(joinTable.Join.JoinCriteria).JoinInstruction(JoinType.Left);

                    // A child with the same source name as root is not expanded again, which stops
                    // the recursion from revisiting it.
                    if (root.SourceName != joinTable.SourceName) q.Join(BuildJoinTables(joinTable));

                    return q;
                }).Concat(additional).ToArray();
            }
            else if (additional.Count() > 0)
            {
                return additional.ToArray();
            }
            else
            {
                // Null, not an empty array, when root has no children and there are no additional
                // joins.
                return null;
            }
        }

        /// <summary>
        /// One assignment per relative pair of each many-to-many relationship. The source is a
        /// link-table column and the target a member of the relative type, named by its
        /// assembly-qualified name so HoldingTable can resolve it.
        /// </summary>
        protected IEnumerable<IAssignment> AdditionalAssignments
        {
            get
            {
                if (Map.Relationships != null)
                {
                    var groups = Map.Relationships.OfType<ManyToManyRelationship>().Select(r =>
                        r.Container.RelativePairs.Select(p => new MemberAssignment
                        {
                            Source = new AssignmentPoint(false, r.Container.ContainerName, p.Source),
                            Target = new AssignmentPoint(false, r.RelativeType.AssemblyQualifiedName, p.Target)
                        })
                    );

                    return groups.Flatten().Cast<IAssignment>();
                }
                else return new List<IAssignment>().Select(a => a);
            }
        }

        protected IEnumerable<Table> AdditionalJoins
        {
            get
            {
                var root = Map.GetRoot();
                // Joins supplied by the instruction, kept only when keyed by the root source name.
                var adhoc = Instruction.AdditionalJoins.Where(j => j.Key == root.SourceName).Select(j => j.Value);

                if (Map.Relationships != null)
                {
                    // Link tables the instruction already joins by name are skipped, so no
                    // container is joined twice. Each remaining one is left-joined where its
                    // subject-pair columns equal the matching root columns.
                    var linkTableJoins =
                        Map.Relationships.OfType<ManyToManyRelationship>()
                            .Where(r => !Instruction.AdditionalJoins.Values.Select(j => j.Name).Contains(r.Container.ContainerName))
                            .Select(r =>
                        {
                            return Table.LeftJoin(r.Container.ContainerName).On(new CriteriaClause(new CriteriaClause(
                                r.Container.SubjectPairs.Select(p =>
                                {
                                    // The root column comes from the first assignment targeting
                                    // the pair's target field; First throws
                                    // InvalidOperationException when there is none.
                                    var a = Map.GetAssignmentsByTargetField(p.Target).First();
                                    return (IClause) Criterion.Column(p.Source, r.Container.ContainerName).EqualTo(Column.Named(a.Source.Field).OwnedBy(a.Source.Entity));

                                }))));
                        });

                    return adhoc.Concat(linkTableJoins);
                }
                else return adhoc;
            }
        }

        private Insert _insertIntoHolding;
        public Insert InsertIntoHoldingTable
        {
            get
            {
                // Inserts the select's rows into the holding table, listing columns in the same
                // assignment order the select produces them.
                _insertIntoHolding = _insertIntoHolding ?? Insert.Query(HoldingTable.Table, Assignments.Select(a => InsertColumn.Column(a.Source.Field).OwnedBy(GetOwnedBy(a))).ToQueryList(), SelectIntoHoldingTable);
                return _insertIntoHolding;
            }
        }

        private Select _selectFromHolding;
        public Select SelectFromHoldingTable
        {
            get
            {
                _selectFromHolding = _selectFromHolding ?? Select.Query(HoldingTable.Table, Column.Column("*"));
                return _selectFromHolding;
            }
        }

        private TableVariable _holdingTable;
        public TableVariable HoldingTable
        {
            // When the target entity does not resolve as a type, Type.GetType returns null and the
            // member type is looked up on TargetType.
            get
            {
                // Column types come from the target member each assignment writes to; a link-table
                // column's target names a member of the relative type, whose name is its entity.
                _holdingTable = _holdingTable ?? new TableVariable(Table.Variable(GetOwnedBy()), Assignments.Select(a => SchemaColumn.Column(a.Source.Field).OwnedBy(GetOwnedBy(a)).Type(Reflector.GetMemberType(System.Type.GetType(a.Target.Entity) ?? TargetType, a.Target.Field))).ToQueryList());
                return _holdingTable;
            }
        }
    }
}
