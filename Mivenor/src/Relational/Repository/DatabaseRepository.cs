/*
 * Serves reads by turning a load instruction into queries and binding the resulting DataSet back
 * to object instances, and hands deletes and saves to a replaceable unit of work. Fetch walks the
 * type graph with one navigator twice: first with a SelectVisitor that builds the queries run
 * through the data interface, then with a binder that builds the instances. Relative lookups first
 * add join and filter clauses taken from the relationship maps, and GetInstance narrows the result
 * to the first row. Writes go to an immediate unit of work until BeginTransaction swaps in a
 * transactional one, which CompleteTransaction or AbortTransaction commits or rolls back before
 * restoring an immediate one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Mivenor.Extensions;
using Mivenor.Data;
using Mivenor.Relational.Navigation;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Record;
using Mivenor.Relational.Visitors;
using Mivenor.Data.Query;
using Mivenor.Relational.UnitOfWork;
using Mivenor.Common.Reflection;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Logging;

namespace Mivenor.Relational.Repository
{
    public class DatabaseRepository : BaseRepository, ITransactionManager
    {
        #region fields

        /// <summary>
        /// Runs the generated queries in Fetch and is passed to every unit of work this class
        /// creates.
        /// </summary>
        protected DataInterface _database;
        /// <summary>
        /// Receives every Delete and Persist; it is replaced whenever a transaction begins,
        /// completes or aborts.
        /// </summary>
        private IUnitOfWork _unitOfWork;
        /// <summary>
        /// True only between BeginTransaction and the matching CompleteTransaction or
        /// AbortTransaction; those two do nothing while it is false.
        /// </summary>
        private bool _inTransaction;

        #endregion

        #region properties
        /// <summary>
        /// Settable from outside; whatever is set here receives the following Delete and Persist
        /// calls until a transaction method replaces it.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get { return _unitOfWork; }
            set { _unitOfWork = value; }
        }

        private bool InTransaction
        {
            get { return _inTransaction; }
            set { _inTransaction = value; }
        }

        #endregion

        #region public methods

        public override int Delete<T>(T instance)
        {
            return Delete(instance, false);
        }

        public override int Delete<T>(T instance, bool recursive)
        {
            // The removal is left to the unit of work, and the count returned is 0 whatever it
            // does, so the collection overloads also sum to 0.
            UnitOfWork.Delete(instance, recursive, true);
            return (0);
        }

        public override int Delete<T>(IEnumerable<T> collection)
        {
            return Delete(collection, false);
        }

        public override int Delete<T>(IEnumerable<T> collection, bool recursive)
        {
            int affected = 0;
            // Deletes item by item with the same recursive flag and adds up the per-item results.
            collection.ForEach(i => affected += Delete(i, recursive));
            return (affected);
        }

        public override T GetRelative<T, S>(S subject)
        {
            return GetRelative(subject, new LoadInstruction<T>());
        }

        public override T GetRelative<T, S>(S subject, LoadInstruction<T> instructions)
        {
            // Adds the relationship filter to the caller's instructions before loading, so the
            // same LoadInstruction object still carries those clauses afterwards.
            BuildParentClause(subject, instructions);
            return (GetInstance(instructions));
        }

        public override IList<T> GetRelatives<T, S>(S subject)
        {
            return GetRelatives(subject, new LoadInstruction<T>());
        }

        public override IList<T> GetRelatives<T, S>(S subject, LoadInstruction<T> instructions)
        {
            // The result tells whether the link is many-to-many; only then is the result wrapped
            // in a StatefulList instead of copied to a plain list.
            var isManyToMany = BuildParentClause(subject, instructions);
            var fetch = Fetch<T>(instructions);

            // if is ManyToMany relationship, return StatefulList, to allow client to persist relationship changes
            return isManyToMany ? (IList<T>)new StatefulList<T>(fetch) : fetch.ToList();
        }

        public override T GetInstance<T>(LoadInstruction<T> instructions)
        {
            // Limits the query to page 1 with a page size of 1, so at most one row is bound; this
            // also changes the caller's instructions.
            instructions.Page(1).PageBy(1);
            var instance = Fetch<T>(instructions).FirstOrDefault();
            // A missing row yields a new default T, so a null result never signals absence here.
            if (instance == null)
            {
                instance = new T();
            }

            return (instance);
        }

        public override T GetInstance<T>(object id)
        {
            return GetInstance<T>(id, new LoadInstruction<T>());
        }

        public override T GetInstance<T>(object id, LoadInstruction<T> instructions)
        {
            var type = typeof(T);

            // Only the first primary-key assignment of T's map is matched against the id, so a
            // composite key needs the keyList overload.
            var map = _mapIndex[_repositoryName, type];
            var keys = map.GetAssignmentsByPredicate(a => a.Source.PrimaryKey);

            var key = keys.FirstOrDefault();
            if (key == null)
            {
                throw new RepositoryException("This form of GetInstance is invalid for type {0} because there is no primary key defined.", type.FullName);
            }

            // With id 42 this becomes an equality test of that key column against the literal 42;
            // any existing criteria are kept and ANDed with it.
            var idClause = Criterion.Column(key.Source.Field, key.Source.Entity).EqualTo(new Literal(id));
            instructions.Where(instructions.Criteria.Count > 0 ? idClause.ToClause() & instructions.Criteria : idClause.ToClause());
            return GetInstance(instructions);
        }
        /// <summary>
        /// Gets a new instance or existing instance from the database given composite keys and a load instruction that
        /// specifies paths to load.
        /// </summary>
        public override T GetInstance<T>(string[] keyList, object[] ids, LoadInstruction<T> instructions)
        {
            var type = typeof(T);

            var map = _mapIndex[_repositoryName, type];
            // Assignments are chosen by target field name, and each is matched to its id through
            // the lookup built below.
            var keys = map.GetAssignmentsByPredicate(a => keyList.Contains(a.Target.Field));

            var keyValueLookup = new Dictionary<string, object>();
            // Pairs names and values by position: keyList {"OrderId","Line"} with ids {7,2} gives
            // OrderId→7 and Line→2. ids needs at least keyList's length, and a repeated name makes
            // Dictionary.Add throw.
            for (var i = 0; i < keyList.Length; i++)
            {
                keyValueLookup.Add(keyList[i], ids[i]);
            }

            // Each key becomes an equality criterion ending in And, so all keys must match; a name
            // in keyList that no assignment targets adds no criterion.
            var idClause = new CriteriaClause(keys.Select(
                k => Criterion.Column(k.Source.Field, k.Source.Entity).EqualTo(new Literal(keyValueLookup[k.Target.Field])).And()).ToList());
            instructions.Where(instructions.Criteria.Count > 0 ? idClause & instructions.Criteria : idClause);
            return GetInstance(instructions);
        }

        /// <summary>
        /// Gets a new instance or existing instance from the database.
        /// </summary>
        public override T GetInstance<T>(string[] keyList, object[] ids)
        {
            return GetInstance(keyList, ids, new LoadInstruction<T>());
        }

        /// <summary>
        /// Gets a collection of T from the database.
        /// </summary>
        public override IList<T> GetCollection<T>()
        {
            var instructions = new LoadInstruction<T>();
            return GetCollection(instructions);
        }

        public override IList<T> GetCollection<T>(LoadInstruction<T> instructions)
        {
            // Materialises the bound instances into a list; an empty result gives an empty list.
            return Fetch<T>(instructions).ToList();
        }

        /// <summary>
        /// Persists a single instance of T to the database.
        /// </summary>
        public override int Persist<T>(T instance)
        {
            // Copies the concurrency flag on every call, so a unit of work swapped in by a
            // transaction picks up the current setting; the count returned is always 0.
            UnitOfWork.EnforceConcurrency = EnforceConcurrency;
            UnitOfWork.Persist(instance, true);
            return (0);
        }

        /// <summary>
        /// Persists a collection of T to the database.
        /// </summary>
        public override int Persist<T>(IEnumerable<T> collection)
        {
            int affected = 0;
            // Persists one item at a time; since each Persist returns 0, the total is 0.
            collection.ForEach(i => affected += Persist(i));
            return (affected);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Picks the relationship that links S to T and adds the matching filter to the
        /// instruction. A one-to-many on S's map is tried first, then one on T's map that points
        /// back at S, which sets inverse. A many-to-many on S's map is looked up only when both are
        /// absent, and finding no relationship at all throws. Returns true when the many-to-many
        /// path was taken.
        /// </summary>
        protected bool BuildParentClause<S, T>(S subject, LoadInstruction<T> instruction)
        {
            var manyToMany = false;
            var subjectType = typeof(S);
            var targetType = typeof(T);

            var subjectMap = _mapIndex[_repositoryName, subjectType];
            var targetMap = _mapIndex[_repositoryName, targetType];

            var oneToManyRelationship = subjectMap.GetRelationshipForType<OneToManyRelationship>(targetType);
            var inverse = oneToManyRelationship == null;
            oneToManyRelationship = oneToManyRelationship ?? targetMap.GetRelationshipForType<OneToManyRelationship>(subjectType);

            ManyToManyRelationship manyToManyRelationship = null;
            if (oneToManyRelationship == null)
            {
                manyToManyRelationship = subjectMap.GetRelationshipForType<ManyToManyRelationship>(targetType);
                manyToMany = true;
            }

            if (oneToManyRelationship == null && manyToManyRelationship == null)
            {
                throw new RepositoryException("No relationship has been defined between {0} and {1}", subjectType.FullName, targetType.FullName);
            }

            if (manyToMany)
                GetManyToManyFilter(subjectMap, targetMap, manyToManyRelationship, subject, instruction);
            else
                GetOneToManyFilter(subjectMap, targetMap, oneToManyRelationship, subject, instruction, inverse);

            return manyToMany;
        }

        /// <summary>
        /// SubjectPairs and RelativePairs are read in parallel by index, so RelativePairs needs at
        /// least as many entries. Each index adds a join from the relative's root table to the link
        /// table and a filter that tests a link-table column against the subject's value; all joins
        /// and all filters are ANDed.
        /// </summary>
        private void GetManyToManyFilter<S, T>(IBindingMap map, IBindingMap relativeMap, ManyToManyRelationship relationship, S subject, LoadInstruction<T> instruction)
        {
            var container = relationship.Container;

            var clauses = new List<IClause>();
            var joinClauses = new List<IClause>();
            for (var index = 0; index < container.SubjectPairs.Count; index++)
            {
                var subjectPair = container.SubjectPairs[index];
                var relativePair = container.RelativePairs[index];

                var subjectRoot = map.GetRoot();
                var relativeRoot = relativeMap.GetRoot();

                var joinAssignment = relativeMap.GetAssignmentByTargetField(relativeRoot.SourceName, relativePair.Target);
                var valueAssignment = map.GetAssignmentByTargetField(subjectRoot.SourceName, subjectPair.Target);

                // Joins the link table to the target's table on the target key columns so the
                // filter below can test link-table columns.
                joinClauses.Add(Criterion.Column(joinAssignment.Source.Field, joinAssignment.Source.Entity).EqualTo(
                        Column.Named(relativePair.Source).OwnedBy(container.ContainerName)).And());

                // The subject value is read through its mapped target field and sent as a literal;
                // for example, a pair of link column OrderId and subject field Id, with subject Id
                // 5, filters the link table's OrderId column to 5.
                var clause = Criterion.Column(subjectPair.Source, container.ContainerName)
                    .EqualTo(new Literal(subject.Read(valueAssignment.Target.Field))).And();

                clauses.Add(clause);
            }

            // The inner join is attached to the relative's root table, so only relative rows that
            // have a link-table row remain.
            instruction.JoinTable(relativeMap.GetRoot().SourceName, Table.InnerJoin(container.ContainerName).On(new CriteriaClause(joinClauses)));

            var filter = new CriteriaClause(clauses);
            // Existing criteria come first, and the link filter is ANDed after them.
            instruction.Where(instruction.Criteria.Count > 0 ? instruction.Criteria & filter : filter);
        }

        protected void GetOneToManyFilter<S, T>(IBindingMap subjectMap, IBindingMap relativeMap, OneToManyRelationship oneToManyRelationship, S subject, LoadInstruction<T> instruction, bool inverse)
        {
            // Each constraint maps a field of the map that declares it (Key) to a relative field
            // (Value), so the sides swap when it was declared on the target's map; all pairs are
            // ANDed, so composite foreign keys work.
            var constraintClause = new CriteriaClause(oneToManyRelationship.Constraints.Select(c =>
            {
                // Reads the subject's value through the subject-side assignment and compares the
                // relative's column with it as a literal; for example, a constraint on the
                // target's map with Key CustomerId and Value Id (inverse), and subject Id 9,
                // filters the relative's CustomerId column to 9.
                var valueAssignment = subjectMap.GetAssignmentsByTargetField(inverse ? c.Value : c.Key).FirstOrDefault();
                var relativeAssignment = relativeMap.GetAssignmentsByTargetField(inverse ? c.Key : c.Value).FirstOrDefault();
                return Criterion.Column(relativeAssignment.Source.Field, relativeAssignment.Source.Entity).EqualTo(new Literal(subject.Read(valueAssignment.Target.Field))).And();
            }).ToList());

            instruction.Where(instruction.Criteria.Count > 0 ? instruction.Criteria & constraintClause : constraintClause);
        }

        /// <summary>
        /// Adds DataRelations to a fetched DataSet from the target type's own relationships,
        /// linking the target's table to each relative's table in the set; relatives with no table
        /// in the set are skipped. Tables are found by type name and columns by "Entity.Field"
        /// names. Relations are named after the relative type, and a DataSet cannot hold two
        /// relations with the same name.
        /// </summary>
        protected void ConstructDataSet(Type targetType, DataSet set)
        {
            var map = _mapIndex[_repositoryName, targetType];
            map.Relationships.OfType<OneToManyRelationship>().ForEach(relationship =>
            {
                var relativeEntityName = relationship.RelativeType.Name;
                var sourceEntityName = targetType.Name;

                var parentTable = set.Tables[sourceEntityName];
                var childTable = set.Tables[relativeEntityName];

                if (childTable != null)
                {
                    var relativeMap = _mapIndex[_repositoryName, relationship.RelativeType];
                    var parentColumns =
                        relationship.Constraints.Select(constraint =>
                        {
                            // Parent columns follow each constraint's Key on the target's map and
                            // child columns its Value on the relative's map, in the same order, so
                            // the two arrays pair up.
                            var element = map.GetAssignmentsByTargetField(constraint.Key).FirstOrDefault();
                            var valueName = string.Format("{0}.{1}", element.Source.Entity, element.Source.Field);
                            return parentTable.Columns[valueName];
                        }).ToArray();

                    var childColumns = relationship.Constraints.Select(constraint =>
                    {
                        var element = relativeMap.GetAssignmentsByTargetField(constraint.Value).FirstOrDefault();
                        var idName = string.Format("{0}.{1}", element.Source.Entity, element.Source.Field);

                        return childTable.Columns[idName];
                    }).ToArray();

                    // Passing false for createConstraints adds the relation without unique or
                    // foreign-key constraints on the columns.
                    set.Relations.Add(relativeEntityName, parentColumns, childColumns, false);
                }
            });

            map.Relationships.OfType<ManyToManyRelationship>().ForEach(relationship =>
            {
                var relativeEntityName = relationship.RelativeType.Name;
                var sourceEntityName = targetType.Name;

                var parentTable = set.Tables[sourceEntityName];
                var childTable = set.Tables[relativeEntityName];

                if (childTable != null)
                {
                    var relativeMap = _mapIndex[_repositoryName, relationship.RelativeType];
                    var parentColumns =
                        relationship.Container.SubjectPairs.Select(pair =>
                        {
                            // Parent columns come from each subject pair's target field on the
                            // target's map.
                            var element = map.GetAssignmentsByTargetField(pair.Target).FirstOrDefault();
                            var valueName = string.Format("{0}.{1}", element.Source.Entity, element.Source.Field);
                            return parentTable.Columns[valueName];
                        }).ToArray();

                    var childColumns =
                        relationship.Container.SubjectPairs.Select(pair =>
                        {
                            // Child-side columns are the joined link table's, named after the
                            // container and the pair's source column.
                            var valueName = string.Format("{0}.{1}", relationship.Container.ContainerName, pair.Source);
                            return childTable.Columns[valueName];
                        }).ToArray();

                    set.Relations.Add(relativeEntityName, parentColumns, childColumns, false);
                }
            });
        }

        /// <summary>
        /// Runs the navigator once with the SelectVisitor to build the queries and table names,
        /// fetches them into one DataSet, then runs it again with the binder over that set.
        /// Instances come back only when the target's own table has rows; otherwise the result is
        /// an empty sequence.
        /// </summary>
        protected IEnumerable<T> Fetch<T>(ILoadInstruction instructions)
            where T : class, new()
        {
            var targetType = typeof(T);

            // Reading RepositoryMapIndex here makes sure _repositoryMapIndex is set before GetSet
            // below receives the field directly.
            var selectVisitor = new SelectVisitor(instructions, _database.Provider, RepositoryMapIndex);
            var navigator = new PersistableTypeNavigator(targetType, instructions, RepositoryMapIndex);
            navigator.Accept(selectVisitor);

            var queryList = selectVisitor.GetQuery();
            var tableNames = selectVisitor.TableNames;

            var set = _database.GetSet(queryList, "set", tableNames, _repositoryMapIndex);

            // The target's table is found by the type's short name and must be a
            // DataRecordCollection, or the cast throws.
            var table = (DataRecordCollection)set.Tables[targetType.Name];
            // Return type instances bound to retrieved data.
            if (table.Count > 0)
            {
                var binder = new PersistableTypeBinder<T>(RepositoryMapIndex, set);
                navigator.Accept(binder);

                return binder.Instances;
            }

            // Else, return an empty enumerable result set.
            return new List<T>().Select(t => t);
        }

        protected IPersistable GetPersistableInstance<T>(T instance)
        {
            return (PersistenceDecorator.Create(instance));
        }

        /// <summary>
        /// Select and Cast are lazy, so each decorator is created only as the sequence is
        /// enumerated.
        /// </summary>
        protected IEnumerable<IPersistable> GetPersistableCollection<T>(IEnumerable<T> collection)
        {
            return collection.Select(i => PersistenceDecorator.Create(i)).Cast<IPersistable>();
        }

        #endregion

        #region c'tor

        /// <summary>
        /// The connection name also serves as the repository name that keys every map lookup, and
        /// it must exist among the configured connection strings or construction throws. It is
        /// assigned before the first unit of work is created, because creating that reads
        /// RepositoryMapIndex, which caches the name current at that moment.
        /// </summary>
        public DatabaseRepository(string connectionName)
        {
            var connection = System.Configuration.ConfigurationManager.ConnectionStrings[connectionName];

            if (connection == null)
            {
                throw new DataInterfaceException("The connection string name '{0}' was not present in the configuration file. Please provide a valid connection string name.", connectionName);
            }

            _database = new DataInterface(connection);
            _repositoryName = connectionName;
            UnitOfWork = CreateImmediateUnitOfWork();
        }

        #endregion

        #region ITransactionManager

        /// <summary>
        /// Rolls back and returns to an immediate unit of work; the current UnitOfWork must
        /// implement ITransactionComplete or the cast throws, so replacing UnitOfWork through its
        /// setter during a transaction breaks this.
        /// </summary>
        public void AbortTransaction()
        {
            if (!InTransaction)
                return;

            ((ITransactionComplete)UnitOfWork).Rollback();

            // Reset UnitOfWork
            UnitOfWork = CreateImmediateUnitOfWork();
            InTransaction = false;
        }

        /// <summary>
        /// Swaps in a transactional unit of work that shares the map index and database; calling
        /// this again during a transaction replaces the current unit without commit or rollback.
        /// </summary>
        public void BeginTransaction()
        {
            // Create new UnitOfWork.
            UnitOfWork = new TransactionalUnitOfWork(RepositoryMapIndex, _database);
            InTransaction = true;
        }

        /// <summary>
        /// Commits and returns to an immediate unit of work, with the same ITransactionComplete
        /// requirement as AbortTransaction.
        /// </summary>
        public void CompleteTransaction()
        {
            if (!InTransaction)
                return;

            ((ITransactionComplete)UnitOfWork).Commit();

            // Reset UnitOfWork
            UnitOfWork = CreateImmediateUnitOfWork();
            InTransaction = false;
        }

        /// <summary>
        /// Unit of work used outside transactions, created at construction and again after every
        /// commit or rollback.
        /// </summary>
        private IUnitOfWork CreateImmediateUnitOfWork()
        {
            return new ImmediateUnitOfWork(RepositoryMapIndex, _database);
        }
        #endregion
    }
}
