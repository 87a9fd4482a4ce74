/*
 * Turns the tables of a DataSet into object graphs rooted at type T. The constructor first links
 * the tables with DataRelations. It starts at T's table and follows each mapped one-to-many and
 * many-to-many relationship to a table named by the relative's type plus the property name. Visit
 * calls then create instances from each table's rows, fill their fields and record them under
 * their mapped type and row. On the first read of Instances, every root's child properties are
 * filled by following those relations, so all visits must come before that read.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using Mivenor.Common;
using Mivenor.Common.Reflection;
using Mivenor.Extensions;
using Mivenor.Relational.Common;
using Mivenor.Relational.Mapping;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Record;
using Mivenor.Relational.State;
using Mivenor.Relational.Visitors;

#endregion

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Builds instances of T and of its related types from one DataSet, caching each instance by
    /// mapped type and source record until Instances links them together.
    /// </summary>
    public class PersistableTypeBinder<T> : TypeVisitorBase, ITypeVisitor
    {
        protected IRepositoryMapIndex RepositoryMapIndex { get; set; }
        protected DataSet SourceDataSet { get; set; }

        /// <summary>
        /// Several keys can point to one instance when rows repeat a primary key; the type part is
        /// the mapped type, not the runtime type a discriminator may pick.
        /// </summary>
        protected Dictionary<Mivenor.Common.Tuple<Type, IRecord>, Object> _instanceDictionary = new Dictionary<Mivenor.Common.Tuple<Type, IRecord>, object>();
        /// <summary>
        /// Types already walked by ConstructDataSet; it is checked by type alone, so a type reached
        /// again under another property suffix is not walked twice.
        /// </summary>
        protected List<Type> _subjectsProcessed = new List<Type>();

        protected DynamicAccessorCache _dynamicAccessor = new DynamicAccessorCache();
        /// <summary>
        /// Set once BuildRelationships has run, so later reads of Instances do not fill child
        /// properties again.
        /// </summary>
        protected Boolean _relationshipsEstablished = false;

        public PersistableTypeBinder(IRepositoryMapIndex repositoryMapIndex, DataSet sourceDataSet)
        {
            this.RepositoryMapIndex = repositoryMapIndex;
            this.SourceDataSet = sourceDataSet;
            // Relations must exist before BuildRelationships, because GetChildPropertyValue finds
            // children through GetRelatedRecords on these relation names.
            this.ConstructDataSet(typeof(T), "", sourceDataSet);
        }

       

        protected DataRecordCollection GetRecordCollection(Type type, String suffix) 
        {
            // The root table has no suffix, e.g. "Order"; a child reached through property Lines
            // is read from "LineLines". The cast requires the table to be a DataRecordCollection.
            return (DataRecordCollection)SourceDataSet.Tables[type.Name + suffix];
        }

        public IEnumerable<T> Instances
        {
            get
            {
                if (!_relationshipsEstablished)
                {
                    BuildRelationships();
                    _relationshipsEstablished = true;
                }
                // Only entries keyed by T are roots; Distinct collapses the several row keys that
                // share one instance.
                return _instanceDictionary.Where(p => p.Key.Value1.Equals(typeof(T))).Select(p => p.Value).Distinct().Cast<T>();
            }
        }

        public void Visit(Type type)
        {
            this.Visit(type, "");
        }

        public void Visit(ITargetRelationship relative)
        {
            // Records the relationship in the base class's visited set before reading its table.
            this._visited.Add(relative);
            // The property name is the suffix, so each relationship reads its own table even when
            // two relationships lead to the same type.
            this.Visit(relative.RelativeType, relative.RelativeProperty);
        }

        protected void Visit(Type type, String suffix)
        {
            IBindingMap map = RepositoryMapIndex.GetMap(type);
            // A missing or empty table yields no instances for this type and suffix, and returning
            // here also keeps records[0] below from failing.
            if (SourceDataSet.Tables[type.Name + suffix] == null || SourceDataSet.Tables[type.Name + suffix].Rows.Count == 0) return;
            DataRecordCollection records = GetRecordCollection(type, suffix);
            // Assignments are taken from the first row and reused for every row, so all rows of
            // one table must share the same column layout.
            IEnumerable<IAssignment> assignments = map.GetSuppliedAssignments(records[0]);
            List<IAssignment> keys = assignments.Where(a => a.Source.PrimaryKey).ToList();
            // Local to this call, so key sharing only joins rows of the same table and suffix.
            Dictionary<String, Object> loaded = new Dictionary<String, Object>();
            records.ForEach(r =>
            {
                // Rows repeated by a many-to-many join share the instance made for their key.
                String key = keys.Count == 0 ? null : String.Join("|", keys.Select(a => r[a.Source]));
                // For key columns Id and Region with values 5 and "N" the key is "5|N"; a map with
                // no primary key gives a null key, so every row gets its own instance.
                if (key != null && loaded.ContainsKey(key))
                {
                    _instanceDictionary[Mivenor.Common.Tuple.Create<Type, IRecord>(type, r)] = loaded[key];
                    return;
                }
                // With a discriminator the row chooses the concrete type; otherwise the mapped
                // type itself is created.
                object instance = map.Discriminator != null ? CreateNewInstance(map.Discriminator.GetAppropriateType(r)) : CreateNewInstance(type);
                // A row whose chosen type is neither the mapped type nor derived from it is
                // skipped and produces no instance.
                if (instance.GetType().Equals(type) || Reflector.InheritsFrom(instance.GetType(), type) || Reflector.HasBaseTypeOf(instance.GetType(), type))
                {
                    if (!_instanceDictionary.ContainsKey(Mivenor.Common.Tuple.Create<Type, IRecord>(type, r)))
                    {
                        // Only settable fields are written here, after the parameterless
                        // construction in CreateNewInstance.
                        assignments.Where(a => !a.IsConstructorArgument).ForEach(a => _dynamicAccessor.Write(instance, a.Target.Field, r[a.Source]));
                        // Stored under the mapped type, so GetChildPropertyValue finds it by the
                        // relationship's type even if a subtype was created.
                        _instanceDictionary.Add(Mivenor.Common.Tuple.Create<Type, IRecord>(type, r), instance);
                        if (key != null) loaded[key] = instance;

                        IEnumerable<IGrouping<Type, IAssignment>> constructorGroups = assignments.Where(a => a.IsConstructorArgument).GroupBy(a => a.ConstructedType, a => a);
                        constructorGroups.ForEach(g =>
                        {
                            Type constructedType = g.Key;
                            IOrderedEnumerable<IAssignment> orderedAssignments = g.OrderBy(a => a.ArgumentIndex);
                            IEnumerable<object> propertyValues = orderedAssignments.Select(a => r[a.Source]);
                            IEnumerable<Type> types = propertyValues.Select(v => v.GetType());
                        });
                        // Runs after all fields are written, so the state marked as persisted
                        // reflects the loaded values.
                        PostBinding(instance, map);

                    }
                }
            });
        }

        protected Object CreateNewInstance(Type type)
        {
            // Activator.CreateInstance needs a public parameterless constructor and throws
            // MissingMethodException without one.
            Object instance = Activator.CreateInstance(type);
            if (instance is ITrackState)
            {
                ITrackState trackInstance = instance as ITrackState;
                // Stays true while fields are written; PostBinding turns it off once the state has
                // been reset.
                trackInstance.Deserializing = true;
            }
            return instance;
        }

        protected void ConstructDataSet(Type targetType, String suffix, DataSet set)
        {
            if (_subjectsProcessed.Contains(targetType)) return;
            _subjectsProcessed.Add(targetType);
                        // E.g. parent Order, child Line and property Lines give
                        // "OrdertoLineinLines", the same format GetChildPropertyValue builds.
                        Func<String, String, String, String> createRelationName = new Func<String, String, String, String>((String parent, String child, String property)
                            => String.Format("{0}to{1}in{2}", parent, child, property));

                        IBindingMap map = RepositoryMapIndex.GetMap(targetType);
                        foreach (OneToManyRelationship relationship in map.Relationships.OfType<OneToManyRelationship>())
                        {
                            String childType = relationship.RelativeType.Name;
                            String parentType = targetType.Name;

                            Func<KeyValuePair<String, String>, DataColumn> getParentColumn =
                                constraint =>
                                {
                                    // A constraint's Key names the parent's target field. Its
                                    // source column is named "{Entity}{suffix}.{Field}", e.g.
                                    // "Orders.Id" for the root, where the suffix is empty.
                                    IAssignment relatedAssignment = map
                                                                        .GetAssignmentsByTargetField(constraint.Key)
                                                                        .FirstOrDefault();
                                    string parentFieldName = String.Format("{0}.{1}", relatedAssignment.Source.Entity + suffix, relatedAssignment.Source.Field);
                                    return set.Tables[parentType + suffix].Columns[parentFieldName];
                                };

                            DataTable parentTable = set.Tables[parentType + suffix];
                            // When this table is absent the relationship gets no relation and its
                            // type is not walked further.
                            DataTable childTable = set.Tables[childType + relationship.RelativeProperty];

                            String relationName = createRelationName(parentType, childType, relationship.RelativeProperty);
                            String inverseRelationName = createRelationName(childType, parentType, relationship.RelativeProperty);

                            //build relation
                            if (childTable != null)
                            {
                                IBindingMap relativeMap = RepositoryMapIndex.GetMap(relationship.RelativeType);
                                Func<KeyValuePair<String, String>, DataColumn> getChildColumn =
                                    constraint =>
                                    {
                                        IAssignment relatedAssignment = relativeMap
                                                                            .GetAssignmentsByTargetField(constraint.Value)
                                                                            .FirstOrDefault();
                                        // Child columns carry the relationship's property as
                                        // suffix, matching the table name used for childTable.
                                        string childFieldName = String.Format("{0}.{1}", relatedAssignment.Source.Entity + relationship.RelativeProperty, relatedAssignment.Source.Field);
                                        return childTable.Columns[childFieldName];
                                    };

                                // Parent and child columns are paired by position, in the order of
                                // the relationship's constraints.
                                DataColumn[] parentColumns = relationship.Constraints.Select(getParentColumn).ToArray();
                                DataColumn[] childColumns = relationship.Constraints.Select(constraint => getChildColumn(constraint)).ToArray();

                                try
                                {
                                    // The name check avoids a duplicate add when the same pair is
                                    // reached twice. Any other failure in creating the relation is
                                    // written to the console and fails the load, rather than leave
                                    // the children unbound.
                                    if (set.Relations[relationName] == null) 
                                        set.Relations.Add(relationName, parentColumns, childColumns, false);
                                }
                                catch (Exception ex)
                                {
                                        Console.WriteLine(ex);
                                        throw;
                                }

                                // Recurses with the property as suffix so the child's own
                                // relationships are resolved against its suffixed table.
                                ConstructDataSet(relationship.RelativeType, relationship.RelativeProperty, set);
                            }
                        }

                        // Here the child table holds link rows joined to the relative, and the
                        // relation links the parent to them through the container's subject pairs.
                        foreach (ManyToManyRelationship relationship in map.Relationships.OfType<ManyToManyRelationship>())
                        {
                            String childType = relationship.RelativeType.Name;
                            String parentType = targetType.Name;

                            Func<RelationPair, DataColumn> getParentColumn =
                                pair =>
                                {
                                    IAssignment relatedAssignment = map
                                                                        .GetAssignmentsByTargetField(pair.Target)
                                                                        .FirstOrDefault();
                                    // A pair's Target is the parent's target field, resolved to
                                    // the parent's suffixed source column as in the one-to-many
                                    // branch.
                                    string parentFieldName = String.Format("{0}.{1}", relatedAssignment.Source.Entity + suffix, relatedAssignment.Source.Field);
                                    return set.Tables[parentType + suffix].Columns[parentFieldName];
                                };

                            Func<RelationPair, DataColumn> getChildColumn =
                                pair =>
                                {
                                    // Many-to-many child columns are the link table's, looked up on
                                    // the container name plus property and the pair's source column.
                                    string childFieldName = String.Format("{0}.{1}", relationship.Container.ContainerName + relationship.RelativeProperty, pair.Source);
                                    return set.Tables[childType + relationship.RelativeProperty].Columns[childFieldName];
                                };

                            DataTable parentTable = set.Tables[parentType + suffix];
                            DataTable childTable = set.Tables[childType + relationship.RelativeProperty];

                            String relationName = createRelationName(parentType, childType, relationship.RelativeProperty);

                            //build relation
                            if (childTable != null)
                            {
                                IBindingMap relativeMap = RepositoryMapIndex.GetMap(relationship.RelativeType);

                                DataColumn[] parentColumns = relationship.Container.SubjectPairs.Select(getParentColumn).ToArray();
                                DataColumn[] childColumns = relationship.Container.SubjectPairs.Select(getChildColumn).ToArray();

                                // Passing false creates no unique or foreign key constraints, so
                                // parent keys repeated by joined rows are allowed. This add has no
                                // name check around it.
                                set.Relations.Add(relationName, parentColumns, childColumns, false);

                                ConstructDataSet(relationship.RelativeType, relationship.RelativeProperty, set);
                            }
                        }
                    }

        protected void BuildRelationships()
        {
            // Each root starts with an empty type stack, so cycle detection is per root graph.
            _instanceDictionary.Where(p => p.Key.Value1.Equals(typeof(T)))
                               .ForEach(i => PopulateChildProperties(i.Value, i.Key.Value1, i.Key.Value2, new List<Type> { }));
            return;
        }

        protected Object GetChildPropertyValue(Type type, Type domainType, IRecord record, String property, List<Type> typeStack)
        {
            Type relativeType = Reflector.GetMemberType(type, property);
            // Same format as createRelationName, e.g. "OrdertoLineinLines", naming the relation
            // from this type's table to the relative's.
            String relationName = String.Format("{0}to{1}in{2}", type.Name, domainType.Name, property);
            List<IRecord> relatedRecords = record.GetRelatedRecords(relationName);            
            if (relatedRecords.Count == 0)
            {
                // Falls back to a name without the "in" part, e.g. "LinestoOrder", when the first
                // name gave no rows.
                relationName = String.Format("{0}to{1}", property, type.Name);
                relatedRecords = record.GetRelatedRecords(relationName);                
            }

            if (relatedRecords != null && relatedRecords.Count > 0)
            {
                var tuples = relatedRecords.Select(r =>
               {
                   Mivenor.Common.Tuple<Type, IRecord> lookup = Mivenor.Common.Tuple.Create<Type, IRecord>(domainType, r);
                   // The dictionary indexer throws KeyNotFoundException if a related row was never
                   // visited under domainType.
                   return Mivenor.Common.Tuple.Create<IRecord, object>(r, _instanceDictionary[lookup]);
               });

                // The stack holds the types on the path from the root to this instance; a type on it
                // is not descended into again, which stops infinite recursion on cycles. The tuples
                // are re-evaluated lazily, but the dictionary lookup returns the same instances each time.
                if (!typeStack.Contains(domainType))
                    tuples.ForEach(i => PopulateChildProperties(i.Value2, domainType, i.Value1, typeStack));

                // A single reference, where the property type is the relative type itself, gets
                // the first instance. A collection property gets a distinct sequence of objects,
                // and the accessor writes that sequence as it is.
                if (relativeType.Equals(domainType))
                {
                    return tuples.Select(i => i.Value2).FirstOrDefault();
                }
                else
                {
                    return tuples.Select(i => i.Value2).Distinct();
                }
            }
            else return null;
        }

        protected Type GetObjectType(PropertyInfo propertyInfo)
        {
            // E.g. a List<Line> property gives Line, and a Line property gives Line itself.
            return Reflector.IsEnumerable(propertyInfo.PropertyType) ? propertyInfo.PropertyType.GetGenericArguments().First() : propertyInfo.PropertyType;
        }

        /// <summary>
        /// The mapped type, not the runtime one, names the relations and the map, so a type picked
        /// by a discriminator gets its children too.
        /// </summary>
        protected Object PopulateChildProperties(Object instance, Type type, IRecord record, List<Type> typeStack)
        {
            // The type is pushed for the duration of this call and popped afterwards, so the stack
            // always mirrors the current path.
            typeStack.Add(type);
            var relatives = QueryBuilderHelper.GetRelatives(this.RepositoryMapIndex, type);
            // Every relative property is written, including null when no related rows exist, which
            // overwrites any existing value.
            relatives.ForEach(p => _dynamicAccessor.Write(instance, p.RelativeProperty, GetChildPropertyValue(type, p.RelativeType, record, p.RelativeProperty, typeStack)));
            typeStack.RemoveAt(typeStack.Count - 1);
            return this;
        }

        protected void PostBinding(Object instance, IBindingMap map)
        {
            ITrackState trackInstance = instance as ITrackState;
            if (trackInstance != null)
            {
                // Sources and keys are marked before the dirty state is cleared, so the field
                // writes made during binding do not count as changes.
                map.MarkPersistedSources(trackInstance.InstanceState);
                map.MarkTargetKeys(trackInstance.InstanceState);
                trackInstance.InstanceState.ClearDirtyState();
                // Cleared last, after the state reset, so tracking resumes only for changes made
                // after loading.
                trackInstance.Deserializing = false;
            }
        }
    }
}
