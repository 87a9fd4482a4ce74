/*
 * Builds and compiles expression trees that create a new T from an IRecord, setting T's properties
 * from that record. The map for the source name and target type comes from a static index that the
 * static constructor loads once through MapIndexFactory. GetNestedBindingLambda combines two kinds
 * of member binding: one for each assignment the record supplies, with the value converted through
 * TypeCaster, and one for each child property that tracks state. A child binding picks a single or
 * enumerable binder by reflection. That binder compiles a nested lambda for the related schema
 * record and embeds a call to it in the parent tree, so one delegate binds a whole object graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Mivenor.Common;
using Mivenor.Common.Reflection;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Provider;
using Mivenor.Relational.Record;
using Mivenor.Relational.State;

namespace Mivenor.Relational.Mapping
{
    //binder expressions
    internal class BindingLambdaFactory
    {
        private static readonly IMapIndex MapIndex;
        private static readonly Func<Expression, Type, Expression> convert;

        static BindingLambdaFactory()
        {
            // Wraps a value expression in a conversion to type t, using the conversion method
            // TypeCaster supplies for t, so the object a record returns becomes the property's
            // type.
            convert = (v, t) => Expression.Convert(v, t, TypeCaster.GetConvertMethodInfo(t));
            index = new BindingDelegateIndex();
            var factory = new MapIndexFactory();
            // The factory keeps its index in a static field, so every binder built here reads the
            // same index.
            MapIndex = factory.CreateMapIndex();
        }

        public static Func<IRecord, T> GetBindingLambda<T>(string source, IRecord record) where T : new()
        {
           return GetNestedBindingLambda<T>(source, record, null);
           
        }
        
        static Func<IRecord, T> GetNestedBindingLambda<T>(string source, IRecord record, Type parentType) where T : new()
        {
            var targetType = typeof (T);

            var map = MapIndex[source, targetType];

            // A single parameter is shared by every binding, including the nested binders invoked
            // with it, so the compiled delegate takes just one record.
            var parameterExpression = Expression.Parameter(typeof(IRecord), "record");

            var memberBindings = new List<MemberBinding>();

            // Only assignments the record supplies are bound; any other property keeps the value
            // the parameterless constructor gives it.
            memberBindings.AddRange(
                map.GetSuppliedAssignments(record).Select(a => GetBindingExpressionForAssignment<T>(parameterExpression, a)).Cast<MemberBinding>());

            memberBindings.AddRange(
                GetChildProperties<T>().Select(p => GetChildBindingExpression<T>(p, record, source, parameterExpression)).
                    Cast<MemberBinding>());

            // Together these form the tree for new T { P1 = ..., P2 = ... }, wrapped in a lambda
            // over the record parameter.
            var memberInitExpression = Expression.MemberInit(Expression.New(targetType), memberBindings);
            var bindMethodLambda = Expression.Lambda(typeof(Func<IRecord, T>), memberInitExpression, parameterExpression);
            // Each call compiles a new delegate; nothing in this method stores it.
            return (Func<IRecord, T>)bindMethodLambda.Compile();
        }

        static PropertyInfo GetTargetPropertyInfo(Type target, IAssignment assignment)
        {
            var property = Reflector.GetPropertyInfo(target, assignment.Target.Field, false);
            // A target field with no matching property stops the build with the type's full name
            // and the field name.
            if (property == null)
            {
                const string message = "Type {0} does not contain a definition for property {1}";
                throw new ReflectorException(message
                    , new[] { target.FullName, assignment.Target.Field });
            }

            return property;
        }


        static System.Linq.Expressions.MemberAssignment GetBindingExpressionForAssignment<T>(ParameterExpression parameterExpression,
                                                                     IAssignment assignment)
        {
            var targetType = typeof(T);

            //get the propertyInfo for the target property
            var propertyInfo = GetTargetPropertyInfo(targetType, assignment);

            var propertyType = propertyInfo.PropertyType;

            // The lambda captures the assignment, so its source key is fixed in the tree, while
            // the record comes from the shared parameter when the delegate runs.
            Expression<Func<IRecord, object>> getValue = (i => i.GetValueForAssignment(assignment.Source));

            Expression conversionLambda = convert.Invoke(Expression.Invoke(getValue, parameterExpression), propertyType);
            return Reflector.GetPropertyBindExpression(targetType, assignment.Target.Field, conversionLambda);
        }

        static System.Linq.Expressions.MemberAssignment GetBindingExpressionForContributors<T>(ParameterExpression parameterExpression, Expression mapExpression)
        {
            var targetType = typeof (T);

            // Builds a binding of a property named Loaded to the list of sources the record
            // reports as contributing to the map given by mapExpression.
            Expression<Func<IRecord, IBindingMap, List<string>>> getLoaded = (r, m) => r.GetContributingSources(m);
            
            var loadedExpression = Expression.Invoke(getLoaded, parameterExpression, mapExpression);

            return Reflector.GetPropertyBindExpression(targetType, "Loaded", loadedExpression);
        }

        static System.Linq.Expressions.MemberAssignment GetChildBindingExpression<T>(string property, IRecord record, string source,
                                                                    ParameterExpression parameter) where T : new()
        {
            var targetType = typeof(T);
            var propertyType = Reflector.GetPropertyInfo(targetType, property, true).PropertyType;
            // For a List<Order> property the element type is Order, so the enumerable binder runs
            // with generic arguments Order and List<Order> and relation name "Order". For an
            // Address property the single binder runs with relation name "Address".
            var enumeratedChildType = GetEnumerableArgumentType(propertyType);
            bool isEnumerable = enumeratedChildType != null;
            var methodName = isEnumerable ? "GetEnumerableChildBinderLambda" : "GetSingleChildBinderLambda";


            // The binder methods are generic over types known only as Type values, so they are
            // called through reflection.
            var binderLambdaExpression = (Expression)Reflector.CallMethod(typeof(BindingLambdaFactory),
                                                      methodName,
                                                      new object[]{record,source, 
                                                      isEnumerable? enumeratedChildType.Name: propertyType.Name
                                                      ,parameter},
                                                      isEnumerable? new []{enumeratedChildType,propertyType}:new[]{propertyType});

            // The binder returns an IEnumerable<T> or a T, and this converts it to the property's
            // declared type.
            var childLambda = convert.Invoke(binderLambdaExpression, propertyType);

            return Reflector.GetPropertyBindExpression(targetType, property, childLambda);

        }

        static Expression GetEnumerableChildBinderLambda<T,E>(IRecord parent,string source, string relationName, ParameterExpression parameter)
            where T : class,new()
            where E: class, IEnumerable<T>
        {


            //get the related record's properties
            var relatedRecord = parent.GetRelatedSchemaRecord(relationName);
            
            // A nested binder is compiled only when the related schema record has fields;
            // otherwise the property is bound to an empty sequence.
            if (relatedRecord != null && relatedRecord.FieldCount > 0)
            {
                // This recursion happens while the tree is built, and the compiled child delegate
                // is captured as a constant in the parent's tree.
                var bind = GetBindingLambda<T>(source, relatedRecord);
                Expression<Func<IRecord, IEnumerable<T>>> getMultiple =
                    i => GetInstancesFromRecords<T, E>(bind, i.GetRelatedRecords(relationName));

                return Expression.Invoke(getMultiple, parameter);
            }
            else //empty list
            {
                Expression<Func<IRecord, IEnumerable<T>>> emptyList = i => new List<T>().Select(item => item);

                return Expression.Invoke(emptyList, parameter);

            }

        }

        static Expression GetSingleChildBinderLambda<T>(IRecord parent, string source, string relationName, ParameterExpression parameter)
            where T : new()
        {
            //get the related record's properties
            var relatedRecord = parent.GetRelatedSchemaRecord(relationName);
  
            if(relatedRecord!=null)
            {
                var bind = GetBindingLambda<T>(source, relatedRecord);

                Expression<Func<IRecord, T>> getSingle =
                    i => GetInstanceFromRecords<T>(bind, i.GetRelatedRecords(relationName));

                return Expression.Invoke(getSingle, parameter);
            }
            // Without a related schema record, the property is bound to a fresh T rather than left
            // at its default.
            return Expression.New(typeof(T));
        }

        static Type GetEnumerableArgumentType(Type propertyType)
        {
            // Takes the first generic argument when the generic type definition is reported to
            // implement IEnumerable, for example Order from List<Order>; a non-generic type yields
            // null.
            return(propertyType.IsGenericType && Reflector.ImplementsInterface(propertyType.GetGenericTypeDefinition(), typeof (IEnumerable)))
                    ? propertyType.GetGenericArguments().First()
                    : null;
        }

        private static readonly BindingDelegateIndex index;

        static IEnumerable<T> GetInstancesFromRecords<T, E>(Func<IRecord, T> bindingLambda, List<IRecord> records) where E:class,IEnumerable<T>
        {
            var targetType = typeof(E);

            // IList<T> gets a StatefulList and ICollection<T> gets a StatefulCollection; any other
            // interface gets the lazy Select sequence, which rebinds on each enumeration.
            var isList = targetType.Equals(typeof(IList<T>));
            var isCollection = targetType.Equals(typeof(ICollection<T>));
            var isStateful = isCollection || isList;

            // Select is lazy, so bindingLambda runs only when the sequence is enumerated.
            var transformed = records.Select(bindingLambda);

            var result = isStateful ? (isCollection ?  (IEnumerable<T>)new StatefulCollection<T>(transformed): new StatefulList<T>(transformed)) : transformed;

            // With zero records, an empty sequence is returned instead of a stateful wrapper,
            // whatever E is.
            return (records.Count>0)?result:new List<T>().Select(t=>t);
        }

        static T GetInstanceFromRecords<T>(Func<IRecord, T> bindingLambda, List<IRecord> records)
        {
            // Only the first related record is bound and any others are ignored; with none, the
            // result is default(T), which is null for reference types.
            return (records.Count > 0) ? bindingLambda.Invoke(records.First()) : default(T);
        }

        static List<string> GetChildProperties<T> ()
        {
            // A property is a child when its own type implements ITrackState, or when its generic
            // type argument does, for example the Order in a List<Order>. Using object when there
            // is no argument keeps such a property out.
            return Reflector.GetPropertyInfoList(typeof(T))
                .Where(p => Reflector.ImplementsInterface(p.PropertyType, typeof(ITrackState)) ||
                           Reflector.ImplementsInterface(Reflector.GetGenericTypeArgument(typeof(T), p.Name) ?? typeof(object), typeof(ITrackState)))
                .Select(p => p.Name).ToList();
        }
    }

    /// <summary>
    /// Stores compiled binders keyed by target type and the record's field names joined with "|",
    /// so records with the same fields can share one binder.
    /// </summary>
    public class BindingDelegateIndex
    {
        private Mivenor.Common.Tuple<Type,string> CreateIndexKey<T>(IRecord record)
        {
            return Mivenor.Common.Tuple.Create(typeof(T), DelimitedBuilder.Construct(record.FieldNames, "|"));
        }
        private readonly Dictionary<Mivenor.Common.Tuple<Type, string>, Delegate> _delegateLookup = new Dictionary<Mivenor.Common.Tuple<Type, string>, Delegate>();
        public void AddDelegate<T>(IRecord record, Delegate binder)
        {
            // Dictionary.Add throws on a key already present, so a binder can be added only once
            // per type and field layout.
            _delegateLookup.Add(CreateIndexKey<T>(record), binder);
        }

        public Func<IRecord, T> GetDelegate<T>(IRecord record)
        {
            // The indexer throws when no binder exists for the key; the as cast yields null when
            // the stored delegate is not a Func<IRecord, T>.
            return _delegateLookup[CreateIndexKey<T>(record)] as Func<IRecord, T>;
        }
    }
}
