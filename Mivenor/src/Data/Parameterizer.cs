/*
 * Walks a query-object tree and replaces literal values with named parameter references,
 * collecting each distinct value so the provider can turn it into a data parameter. Parameterize
 * stores the provider and map index, then calls Process on the root node. Process sends each node,
 * by its runtime type, to a static visitor, and the visitor recurses into the node's children.
 * Where a child may be replaced, the visitor writes the returned node back into its parent.
 * Literals become references through GetParameter, which shares one value lookup across the whole
 * walk, and properties become mapped columns when the repository map has a matching assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Data.Query;
using Mivenor.Extensions;
using Mivenor.Relational.Mapping.Index;

namespace Mivenor.Data
{
	public class Parameterizer : IParameterize
	{
		/// <summary>
		/// Maps each parameter name to its value. New names are numbered from the entry count, and
		/// nothing removes entries, so names stay unique and the entries persist across
		/// Parameterize calls on the same instance.
		/// </summary>
		protected Dictionary<string, object>	_valueLookup	= new Dictionary<string, object>();
		/// <summary>
		/// Set by Parameterize. GetParameter reads its prefix, so parameters can only be created
		/// after Parameterize has started the walk.
		/// </summary>
		protected IDatabaseProvider				_provider;

		/// <summary>
		/// Set by Parameterize and read only by ProcessProperty to find a property's mapped column.
		/// </summary>
		protected IRepositoryMapIndex _repositoryMapIndex;

		/// <summary>
		/// Dispatch table keyed by exact runtime type; a subclass not listed here throws
		/// KeyNotFoundException, which Process passes on.
		/// </summary>
		private static readonly Dictionary<Type, Func<IQueryObject, Parameterizer, IQueryObject>> _visitors =
			new Dictionary<Type, Func<IQueryObject, Parameterizer, IQueryObject>>
			{										        											        
														{ typeof(AssignmentColumn) , ProcessAssignmentColumn       },
														{ typeof(Between)          , ProcessBetween                },
														{ typeof(Column)           , ProcessColumn                 },
														{ typeof(CriteriaClause)	, ProcessCriteriaClause		   },
														{ typeof(Criterion<>)   , ProcessCriterion              },
														{ typeof(Delete)           , ProcessDelete                 },
														{ typeof(Equal)            , ProcessEqual                  },
														{ typeof(Function)         , ProcessFunction               },
														{ typeof(Greater)          , ProcessGreater                },
														{ typeof(GreaterOrEqual)   , ProcessGreaterOrEqual         },
														{ typeof(Group)            , ProcessGroup                  },
														{ typeof(IfBlock)          , ProcessIfBlock                },
														{ typeof(In)               , ProcessIn                     },
														{ typeof(Insert)           , ProcessInsert                 },
														{ typeof(InsertColumn)     , ProcessInsertColumn           },
														{ typeof(Less)             , ProcessLess                   },
														{ typeof(LessOrEqual)      , ProcessLessOrEqual            },
														{ typeof(Like)             , ProcessLike                   },
														{ typeof(QueryList)        , ProcessQueryList              },
														{ typeof(Literal)          , ProcessLiteral                },
														{ typeof(NotEqual)         , ProcessNotEqual               },
														{ typeof(NullQueryObject)  , ProcessNullQueryObject        },
														{ typeof(Order)            , ProcessOrder                  },													
														{ typeof(OrderColumn)      , ProcessOrderColumn            },
														{ typeof(Page)             , ProcessPage                   },
														{ typeof(Property)         , ProcessProperty               },
														{ typeof(RaiseError)	   , ProcessRaiseError             },
														{ typeof(Reference)		   , ProcessReference              },
														{ typeof(SchemaColumn)	   , ProcessSchemaColumn           },
														{ typeof(SearchCriteria)   , ProcessSearchCriteria         },
														{ typeof(Select)           , ProcessSelect                 },				
														{ typeof(Table)            , ProcessTable                  },
														{ typeof(TableVariable)    , ProcessTableVariable          },
														{ typeof(Top)              , ProcessTop                    },
														{ typeof(Update)           , ProcessUpdate                 },
														{ typeof(Variable)         , ProcessVariable               },
														{ typeof(Where)            , ProcessWhere                  } 
			};

		public string GetParameter(object value)
		{
			if (value == null || value == DBNull.Value) return "NULL";
			else if (_valueLookup.ContainsValue(value)) return _valueLookup.GetKeyForValue(value);
			else
			{
				var reference = String.Format("{0}{1}{2}", _provider.ParameterPrefix, "param", _valueLookup.Count + 1);
				_valueLookup.Add(reference, value);
				return reference;
			}
		}

		public List<System.Data.IDbDataParameter> Parameterize(IQueryObject query, IDatabaseProvider provider,
			IRepositoryMapIndex repositoryMapIndex)
		{
			_provider = provider;
			_repositoryMapIndex = repositoryMapIndex;
			Process(query);
			// The runtime type of each value sets its parameter type. GetType cannot meet null
			// here because GetParameter never stores null or DBNull.
			return _valueLookup.Select(kvp => _provider.GetParameter(kvp.Key, kvp.Value, kvp.Value.GetType(), System.Data.ParameterDirection.Input)).ToList();
		}

		/// <summary>
		/// Visitors skip absent optional nodes. Any failure in a visitor, including an unregistered
		/// type, is written to the console and passed on to the caller, so no node is overwritten
		/// with null.
		/// </summary>
		public IQueryObject Process(IQueryObject queryObject)
		{
			try
			{
				var type = queryObject.GetType();
				// A generic type is looked up by its open definition, so every Criterion<T>,
				// whatever its T, goes to the Criterion<> entry.
				return type.IsGenericType ? _visitors[type.GetGenericTypeDefinition()](queryObject, this) : _visitors[type](queryObject, this);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				throw;
			}
		}
	
		public static IQueryObject ProcessAssignmentColumn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as AssignmentColumn;
			// The result is written back because a Literal value comes back as a new Reference
			// object.
			o.Value = parameterizer.Process(o.Value);
			return o;
		}

		public static IQueryObject ProcessBetween(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Between;
			o.Field = parameterizer.Process(o.Field);
			o.Lower = parameterizer.Process(o.Lower);
			o.Upper = parameterizer.Process(o.Upper);
			return o;
		}

		public static IQueryObject ProcessColumn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessCriteriaClause(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as CriteriaClause;
			// The results are discarded, so each criterion must change itself in place, as Equal
			// does when it writes back its own To.
			o.Criteria.ForEach(c => parameterizer.Process(c));
			return o;
		}

		public static IQueryObject ProcessCriterion(IQueryObject queryObject, Parameterizer parameterizer)
		{
			// The cast targets BaseCriterion because any Criterion<T> arrives here through the
			// open generic entry. Only Field is processed.
			var o = queryObject as BaseCriterion;
			o.Field = parameterizer.Process(o.Field);
			return o;
		}

		public static IQueryObject ProcessDelete(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Delete;
			// These results are discarded, so only changes made inside the children last. A child
			// that its visitor replaces, such as a bare Literal, is not swapped in.
			parameterizer.Process(o.ColumnList);
			parameterizer.Process(o.Table);
			parameterizer.Process(o.Qualifiers);
			return o;
		}

		public static IQueryObject ProcessEqual(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Equal;
			o.Field = parameterizer.Process(o.Field);
			o.To = parameterizer.Process(o.To);
			return o;
		}

		public static IQueryObject ProcessFunction(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Function;
			// The list is rebuilt from the results, so literal arguments become references.
			o.ParameterList = o.ParameterList.Select(o1 => parameterizer.Process(o1)).ToList();
			return o;
		}

		public static IQueryObject ProcessGreater(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Greater;
			o.Field = parameterizer.Process(o.Field);
			o.Than = parameterizer.Process(o.Than);
			return o;
		}

		public static IQueryObject ProcessGreaterOrEqual(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as GreaterOrEqual;
			o.Field = parameterizer.Process(o.Field);
			o.Than = parameterizer.Process(o.Than);
			return o;
		}

		public static IQueryObject ProcessGroup(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessIfBlock(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as IfBlock;
			// ProcessSearchCriteria returns the same object, so this cast keeps the criteria
			// rather than producing null.
			o.Criteria = parameterizer.Process(o.Criteria) as SearchCriteria;
			o.ActionIfTrue = parameterizer.Process(o.ActionIfTrue);
			// The false branch is optional; a null one would otherwise reach Process and throw.
			if (o.ActionIfFalse != null) o.ActionIfFalse = parameterizer.Process(o.ActionIfFalse);
			return o;
		}

		public static IQueryObject ProcessIn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as In;
			o.Field = parameterizer.Process(o.Field);
			o.Values = parameterizer.Process(o.Values);
			return o;
		}

		public static IQueryObject ProcessInsert(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Insert;
			// The column list and the select query are optional, and a null one would throw in
			// Process.
			if (o.ColumnList != null) parameterizer.Process(o.ColumnList);
			parameterizer.Process(o.Table);
			if (o.InsertValues != null && o.InsertValues.Count > 0)
			{
				// Processing has to come before Clear because ProcessQueryList builds its new list
				// from the old entries. Copying the results back keeps the same list instance on
				// the Insert.
				var result = parameterizer.Process(o.InsertValues);
				o.InsertValues.Clear();		
				o.InsertValues.AddRange(result as QueryList);
			}			
			if (o.SelectQuery != null) parameterizer.Process(o.SelectQuery);
			return o;
		}

		public static IQueryObject ProcessInsertColumn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessLess(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Less;
			o.Field = parameterizer.Process(o.Field);
			o.Than = parameterizer.Process(o.Than);
			return o;
		}

		public static IQueryObject ProcessLessOrEqual(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as LessOrEqual;
			o.Field = parameterizer.Process(o.Field);
			o.Than = parameterizer.Process(o.Than);
			return o;
		}

		public static IQueryObject ProcessLike(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Like;
			o.Field = parameterizer.Process(o.Field);
			o.Pattern = parameterizer.Process(o.Pattern);
			return o;
		}

		public static IQueryObject ProcessQueryList(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as QueryList;
			// Returns a new list rather than changing the old one. The ?? keeps the original entry
			// wherever a visitor yields null.
			return
				new QueryList().AddRange(
					o.Select(o1 => parameterizer.Process(o1) ?? o1));
		}

		private static IQueryObject ProcessRaiseError(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessLiteral(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Literal;			
			// A cast from string to Reference needs a user-defined conversion on Reference. A null
			// or DBNull literal becomes the reference NULL without adding a parameter.
			return (Reference)parameterizer.GetParameter(o.Value);
		}

		public static IQueryObject ProcessNotEqual(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as NotEqual;
			o.Field = parameterizer.Process(o.Field);
			o.To = parameterizer.Process(o.To);
			return o;
		}

		public static IQueryObject ProcessNullQueryObject(IQueryObject query, Parameterizer parameterizer)
		{
			// Gives the same NULL text that GetParameter returns for null, and adds no parameter.
			return QueryValue.Reference("NULL");
		}

		public static IQueryObject ProcessOrder(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Order;
			// The Order node is replaced in the tree by the result of processing its column list.
			return parameterizer.Process(o.ColumnList);
		}

		public static IQueryObject ProcessOrderColumn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessPage(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessProperty(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var property = queryObject as Property;
			// The map for the property's type is searched for the first assignment whose target
			// field equals the property's string conversion. With no match, or no assignments, the
			// property is returned unchanged.
			var assignment = parameterizer._repositoryMapIndex.GetMap(property.Type).GetAssignmentsByPredicate(_ => _.Target.Field == (string)property).FirstOrDefault();
			if (assignment != null)
			{
				// The new column is not processed any further.
				return BaseColumn<Column>.Named(assignment.Source.Field).OwnedBy(assignment.Source.Entity);
			}
			return property;
		}

		public static IQueryObject ProcessReference(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessSchemaColumn(IQueryObject queryObject, Parameterizer parameterizer)
		{
			return queryObject;
		}

		public static IQueryObject ProcessSearchCriteria(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as SearchCriteria;
			// The items are processed only for their in-place effects. Returning the same object
			// is what IfBlock's cast relies on.
			o.Cast<IQueryObject>().ForEach(c => parameterizer.Process(c));
			return o;
		}

		public static IQueryObject ProcessSelect(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Select;
			parameterizer.Process(o.ColumnList);
			parameterizer.Process(o.Table);
			// The Top clause is optional, and ProcessTop writes back its own Count.
			if (o.TopClause != null) parameterizer.Process(o.TopClause);
			parameterizer.Process(o.Qualifiers);
			return o;
		}

		public static IQueryObject ProcessTable(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Table;
			parameterizer.Process(o.JoinCriteria);
			// Each joined table goes through ProcessTable again, so join criteria are reached at
			// every level of nesting.
			o.JoinedTables.ForEach(j => parameterizer.Process(j));
			return o;
		}

		public static IQueryObject ProcessTableVariable(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as TableVariable;
			parameterizer.Process(o.ColumnList);
			parameterizer.Process(o.Table);
			return o;
		}

		public static IQueryObject ProcessTop(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Top;
			o.Count = parameterizer.Process(o.Count);
			return o;
		}

		public static IQueryObject ProcessUpdate(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Update;
			parameterizer.Process(o.ColumnList);
			parameterizer.Process(o.Table);
			parameterizer.Process(o.Qualifiers);
			return o;
		}

		public static IQueryObject ProcessVariable(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Variable;
			// A declaration or a reference has no value.
			if (o.Value != null) o.Value = parameterizer.Process(o.Value);
			return o;
		}

		public static IQueryObject ProcessWhere(IQueryObject queryObject, Parameterizer parameterizer)
		{
			var o = queryObject as Where;
			parameterizer.Process(o.SearchCriteria);
			return o;
		}
	}
}
