/*
 * Turns a tree of query objects into T-SQL text for SQL Server 2005 or 2008. Translate looks up a
 * handler for the node's exact runtime type in a per-instance table. Each handler formats its own
 * clause and calls Translate again on its child nodes, so the text is built depth first. Criterion
 * handlers share PrefixCriterion to add AND or OR, and column and variable type declarations come
 * from a static provider shared by all visitor instances. A Select carrying a Page qualifier is
 * first rewritten by PageSelect, with GetQueryOrder choosing the ROW_NUMBER ordering, before it is
 * formatted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Mivenor.Common;
using Mivenor.Data.Query;
using Mivenor.Extensions;

namespace Mivenor.Data
{
	/// <summary>
	/// Visitor pattern implementation for generating MSSQL 2005 or 2008 specific intepretations of a data manipulation query.
	/// </summary>
	public class MSSQL9Visitor : IQueryVisitor 
	{
		/// <summary>
		/// The main interface to the query visitor that supplies query objects to be transformed. The various 
		/// excecution context methods within the <see cref="IQueryVisitor"/> interface target this visitors 
		/// interpretation of and operations on the query objects supplied here.
		/// </summary>
		/// <param name="queryObject">The <see cref="IQueryObject"/> to manipulate.</param>
		/// <returns>A T-SQL dialog intepretation of the query model being visited.</returns>
		public string Translate(IQueryObject queryObject)
		{
			// Any exception thrown while translating, including an unregistered node type, is
			// written to the console and passed on to the caller, so no statement is built with a
			// piece missing.
			try
			{
				// The lookup uses the exact runtime type, so a subclass of a registered type has
				// no handler of its own. The visitor passes itself to every handler so that the
				// handler can recurse into child nodes through Translate.
				return _visitors[queryObject.GetType()](queryObject, this);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				throw;
			}
		}

		/// <summary>
		/// Resolves the database provider currently being used in translations.
		/// </summary>
		public IDatabaseProvider Provider
		{
			get { return _provider; }
			// The backing field is static, so setting the provider on one visitor changes it for
			// every instance and for the static handlers that read the field directly.
			set { _provider = value; }
		}

		#region Process<QueryObjectType> methods
		
		#region DotNet Primitives

		/// <summary>
		/// Processes a <see cref="QueryObject{T}"/> as a string, coloring it with brackets.
		/// </summary>
		public string GetQueryObjectName<T>(QueryObject<T> queryObject) where T : QueryComponent
		{
            // An empty separator means each AppendFormat call follows the previous text directly.
            DelimitedBuilder builder = new DelimitedBuilder("");
			// With Owner "dbo", Name "Users" and Alias "u", the result is "[dbo].[Users] AS [u]".
			if ( queryObject.Owner != "" )
			{
				// A "*" name is left without brackets, because "[*]" would name a column called
				// "*" rather than select all columns. With Owner "t" the result is "t.*".
				if ( queryObject.Name != "*" )
					builder.AppendFormat("[{0}].[{1}]",
						queryObject.Owner,
						queryObject.Name);
				else
					builder.AppendFormat("{0}.*",
						queryObject.Owner);
			}
			else
				builder.AppendFormat(queryObject.Name != "*" ? "[{0}]" : "{0}",
					queryObject.Name);

			// An empty alias adds nothing, so the name is returned bare.
			if ( queryObject.Alias != "" ) 
				builder.AppendFormat(" AS [{0}]",
					queryObject.Alias);

            return builder.ToString();
		}
		
		protected static string ProcessColumn(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var column = queryObject as Column;

			return visitor.GetQueryObjectName(column);
		}

		protected static string ProcessEqual(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Equal;
            // A Reference whose text is "NULL" becomes IS NULL, because "= NULL" never matches in
            // SQL. For example, Field Age with a NULL reference gives "[Age] IS NULL", or "AND
            // [Age] IS NULL" when the conjunction is And.
            var query = (obj.To is Reference && (obj.To as Reference).Value.ToString() == "NULL")
			                                          ? string.Format("{0} IS NULL", visitor.Translate(obj.Field))
            	: string.Format("{0} = {1}", visitor.Translate(obj.Field), visitor.Translate(obj.To));
            return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessBetween(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Between;
            // Lower and Upper are written in the order given, and BETWEEN includes both bounds.
            var query = string.Format ("{0} BETWEEN {1} AND {2}", visitor.Translate(obj.Field), visitor.Translate(obj.Lower), visitor.Translate(obj.Upper));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessFunction(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var function = queryObject as Function;
			var builder = new DelimitedBuilder(" ");
			// An aliased call is wrapped in parentheses and given a bracketed alias. Brackets
			// already in the alias are stripped first, so "[Total]" and "Total" both end up as
			// "[Total]".
			if ( function.Alias != "" ) builder.Append("(");
			if ( function.Owner != "" ) builder.Append(function.Owner, "", ".", false);
            // Each parameter is translated on its own and the results are joined with ", ", so a
            // parameter may itself be a column, literal or nested function.
            builder.AppendFormat("{0}({1})", function.Name, DelimitedBuilder.Construct(function.ParameterList.Select(p => visitor.Translate(p)), ", "));
            if ( function.Alias != "" ) builder.AppendFormat(") AS [{0}]", function.Alias.Replace("[", "").Replace("]", ""));
            return builder.ToString();
		}

		protected static string ProcessGreater(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Greater;
			var query = string.Format ("{0} > {1}", visitor.Translate(obj.Field), visitor.Translate(obj.Than));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessGreaterOrEqual(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as GreaterOrEqual;
			var query = string.Format ("{0} >= {1}", visitor.Translate(obj.Field), visitor.Translate(obj.Than));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessGroup(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Group;
			// Each grouping column is translated separately and the results are joined with commas
			// after a single GROUP BY keyword.
			return string.Format("GROUP BY {0}", DelimitedBuilder.Construct(obj.ColumnList.Select(c => visitor.Translate(c)), ", "));
		}

        protected static string ProcessIfBlock(IQueryObject queryObject, MSSQL9Visitor visitor)
        {
            var block = queryObject as IfBlock;
            // The criteria and the true branch are translated on their own, and each branch is
            // wrapped in BEGIN and END so it may hold several statements.
            var query = string.Format("IF {0}\r\n BEGIN\r\n{1}\r\n END",visitor.Translate(block.Criteria), visitor.Translate(block.ActionIfTrue));
            // ELSE is written only when a false branch exists.
            if (block.ActionIfFalse != null)
            {
                query += string.Format("\r\n ELSE\r\n BEGIN\r\n{0}\r\n END", visitor.Translate(block.ActionIfFalse));
            }
            return query;
        }

		protected static string ProcessIn(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as In;
			// Values is translated as a whole. A QueryList of literals is therefore joined with
			// commas inside the parentheses.
			var query = string.Format ("{0} IN ({1})", visitor.Translate(obj.Field), visitor.Translate(obj.Values));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessLess(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Less;
			var query = string.Format ("{0} < {1}", visitor.Translate(obj.Field), visitor.Translate(obj.Than));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessLessOrEqual(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as LessOrEqual;
			var query = string.Format ("{0} <= {1}", visitor.Translate(obj.Field), visitor.Translate(obj.Than));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessLike(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as Like;
			// The pattern is translated like any other value, so any wildcards must already be in
			// it.
			var query = string.Format ("{0} like {1}", visitor.Translate(obj.Field), visitor.Translate(obj.Pattern));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessLiteral(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			// The value's text is written unchanged, so any quoting it needs must already be part
			// of the value.
			return (queryObject as Literal).Value.ToString();
		}

		protected static string ProcessNotEqual(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var obj = queryObject as NotEqual;
			// This mirrors ProcessEqual: a "NULL" reference turns into IS NOT NULL, and any other
			// value gives "<>".
			var query = (obj.To is Reference && (obj.To as Reference).Value.ToString() == "NULL")
			                                       	? string.Format("{0} IS NOT NULL", visitor.Translate(obj.Field))
			                                       	: string.Format("{0} <> {1}", visitor.Translate(obj.Field), visitor.Translate(obj.To));
			return visitor.PrefixCriterion(obj, query);
		}

		protected static string ProcessOrder(IQueryObject q, MSSQL9Visitor v)
		{
			var o = q as Order;
			// An empty column list yields no text at all, so no bare ORDER BY keyword is written.
			if ( o.ColumnList.Count == 0 ) return "";
			var builder = new DelimitedBuilder(" ");
            builder.AppendFormat("\r\nORDER BY {0}", true, DelimitedBuilder.Construct(o.ColumnList.Select(c => v.Translate(c)), ", "));
			return builder.ToString();
		}

		protected static string ProcessOrderColumn(IQueryObject q, MSSQL9Visitor v)
		{
			var c = q as OrderColumn;
			var builder = new DelimitedBuilder("");
			builder.Append(v.GetQueryObjectName(c));
			// An unspecified direction leaves the keyword off, and SQL Server then sorts
			// ascending.
			if ( c.Order != SortOrder.Unspecified )
				builder.AppendFormat(" {0}", c.Order == SortOrder.Ascending ?
				 "ASC" : "DESC");
			return builder.ToString();
		}

        protected static string ProcessOutput(IQueryObject q, MSSQL9Visitor v)
        {
            var o = q as Output;
            var builder = new DelimitedBuilder(" ");
            // The target table's name gets an "@" prefix, so the OUTPUT rows go into a table
            // variable of that name.
            builder.AppendFormat("\r\nOUTPUT {0} INTO @{1}", true, DelimitedBuilder.Construct(o.ColumnList.Select(c => v.Translate(c)), ", "),o.Table.Name);
            return builder.ToString();
        } 
        
		protected static string ProcessPage(IQueryObject q, MSSQL9Visitor v)
		{
			// A Page writes no text of its own. Paging is done by ProcessSelect, which rewrites
			// the whole Select through PageSelect.
			return "";
		}

		protected static string ProcessProperty(IQueryObject q, MSSQL9Visitor v)
		{
            // This relies on the Property type's own conversion to string.
            return (string)(q as Property);
		}

		protected static string ProcessQueryList(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
            var list = queryObject as QueryList;
            var builder = new DelimitedBuilder(", ");
            // An empty list produces an empty string.
            if (list.Count > 0)
            {
                // The separator is chosen from the first item only. Statements, qualifiers, nested
                // lists, criteria and variable declarations or assignments are joined with spaces, while anything
                // else, such as columns or values, is joined with commas.
                if (list.First() is ITableAction || list.First() is IQueryQualifier || list.First() is QueryList ||
                    list.First() is SearchCriteria || (list.First() is Variable && ((list.First() as Variable).Value != null || (list.First() as Variable).VariableType != null)))
                    builder = new DelimitedBuilder(" ");
                // Items are translated and appended in list order.
                list.ForEach(i => builder.Append(visitor.Translate(i)));
            }
            return builder.ToString();
		}

		protected static string ProcessRaiseError(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
            RaiseError raise = queryObject as RaiseError;
		    // The translated message is placed inside single quotes, so it must not carry quotes
		    // of its own. Severity and code are written as translated, for example 16 and 1 give
		    // "RAISERROR('msg',16,1)".
		    return string.Format("RAISERROR('{0}',{1},{2})",visitor.Translate(raise.ErrorMessage),visitor.Translate(raise.Severity),visitor.Translate(raise.ErrorCode));

		}

        protected static string ProcessReference(IQueryObject q, MSSQL9Visitor v)
		{
			// Like a literal, the reference text is written unchanged. This is how raw SQL
			// fragments, such as the ROW_NUMBER expression, reach the output.
			return (q as Reference).Value.ToString();
		}

		protected static string ProcessSearchCriteria(IQueryObject q, MSSQL9Visitor v)
		{
			var s = q as SearchCriteria;
			// The first criterion's conjunction is cleared so the clause does not open with AND or
			// OR. The change is made on the object itself and stays after translation. At least
			// one criterion is needed here, and ProcessWhere skips empty criteria before reaching
			// this point.
			s.First().Conjunction = Conjunctions.None;
			return DelimitedBuilder.Construct(s.Select(c => v.Translate(c)), " ");
		}

        protected static string ProcessSchemaColumn(IQueryObject q, MSSQL9Visitor v)
        {
            var c = q as SchemaColumn;
            var builder = new DelimitedBuilder("");
            // Brackets from the qualified name are stripped, and the whole name is wrapped once,
            // so Name "Id" gives "[Id]".
            builder.AppendFormat("[{0}]", v.GetQueryObjectName(c).Replace("[", "").Replace("]", ""));
            // The column type is mapped to a SQL type declaration through the shared static
            // provider.
            builder.AppendFormat("    {0}", _provider.GetTypeDeclarationFromType(c.ColumnType));
            // IDENTITY(1,1) starts numbering at 1 and steps by 1.
            if (c.Identity) builder.Append(" IDENTITY(1,1)");
            if (c.PrimaryKey) builder.Append(" PRIMARY KEY");
            
            return builder.ToString();
        }

		#endregion

		protected static string ProcessAssignmentColumn(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var column = queryObject as AssignmentColumn;

			// This produces the "[Col] = value" pairs used in an UPDATE SET list.
			return string.Format ("{0} = {1}",
				visitor.GetQueryObjectName(column),
				visitor.Translate(column.Value));
		}

		protected static string ProcessCriteria(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var criteria = queryObject as CriteriaClause;
            var builder = new DelimitedBuilder(" ");

			builder.Append("(");
            // Each inner criterion is translated with its own AND or OR prefix from
            // PrefixCriterion. Nothing here clears the first one, unlike ProcessSearchCriteria.
            // The group's own conjunction is then placed before the opening parenthesis.
            criteria.Criteria.ForEach(c => builder.Append(visitor.Translate(c)));
			builder.Append(")");

			return visitor.PrefixCriterion(criteria, builder.ToString());
		}

		protected static string ProcessDelete(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var del = queryObject as Delete;
            var builder = new DelimitedBuilder(" ");
            // A missing Output becomes an empty string. Qualifiers such as Where are translated as
            // a list after it.
            builder.AppendFormat("DELETE FROM {0} {1} {2}",
				visitor.Translate(del.Table),
				del.Output != null ? visitor.Translate(del.Output) : "",
				visitor.Translate(del.Qualifiers));

            return builder.ToString();
		}

		protected static string ProcessInsert(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var insert = queryObject as Insert;
			// In every shape below, OUTPUT follows the table and column list and comes before the
			// SELECT or VALUES part, which is where T-SQL expects it.
			var output = insert.Output == null ? "" : visitor.Translate(insert.Output);
			// When a SelectQuery is present, rows come from it and InsertValues is ignored.
			if (insert.SelectQuery != null)
			{
				if (insert.ColumnList != null && insert.ColumnList.Count > 0)
					return string.Format ("\r\nINSERT {0} ({1}) {2}\r\n {3}",
                       visitor.Translate(insert.Table),
					   visitor.Translate(insert.ColumnList),
                       output,
					   visitor.Translate(insert.SelectQuery));
				return string.Format("\r\nINSERT {0} {1}\r\n {2}",
					visitor.Translate(insert.Table),
                    output,
					visitor.Translate(insert.SelectQuery));
			}
		    // A column list is written only when it is non-null and non-empty. Otherwise the
		    // values must match the table's column order.
		    if ( insert.ColumnList != null && insert.ColumnList.Count > 0 )
                return string.Format("\r\nINSERT INTO {0} ({1}) {2}\r\n Values({3})",
					visitor.Translate(insert.Table),
					visitor.Translate(insert.ColumnList),
                    output,
					visitor.Translate(insert.InsertValues));

		    return string.Format("\r\nINSERT INTO {0} {1}\r\n Values({2})",
				visitor.Translate(insert.Table),
                output,
				visitor.Translate(insert.InsertValues));

		}

		protected static string ProcessInsertColumn(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var column = queryObject as InsertColumn;
			// Brackets are stripped from the whole formatted name, and one pair is put around the
			// result, so Name "Age" gives "[Age]".
			var name = visitor.GetQueryObjectName(column).Replace("[", "").Replace("]", "");
            return string.Format("[{0}]",name);
		}

	    protected static string ProcessSelect(IQueryObject q, MSSQL9Visitor v)
		{
			var builder = new DelimitedBuilder(" ");
			var select = q as Select;
			// Only the first Page qualifier is used.
			var page = v.GetPage(select);
			var alias = select.Alias;
			// An aliased select is wrapped in parentheses so it can serve as a derived table or
			// subquery.
			if ( alias != "" ) builder.Append("(");
			if ( page != null )
			{
				// The page is rebuilt into an outer select over a numbered derived table, so the
				// columns and FROM below come from the rewritten object and not from the one
				// passed in. An aliased page is itself a derived table, which takes no ORDER BY.
				select = v.PageSelect(select, page);
				// This removes the ORDER BY from the rewritten outer select. Only the ROW_NUMBER
				// ordering inside it remains.
				if ( alias != "" ) select.Qualifiers.RemoveAll(o => o is Order);
                builder.AppendFormat("\r\nSELECT {0} {1}",
					select.TopClause == null ? "" : v.Translate(select.TopClause),
					v.Translate(select.ColumnList));

                builder.AppendFormat("\r\nFROM {0}",
					v.Translate(select.DerivedQuery));

				// Qualifiers are appended right after FROM, in list order, for example WHERE and
				// then ORDER BY.
				builder.Append(v.Translate(select.Qualifiers));
			}
			else
			{
                builder.AppendFormat("\r\nSELECT {0} {1}",
					select.TopClause == null ? "" : v.Translate(select.TopClause),
					v.Translate(select.ColumnList));

                builder.AppendFormat("\r\nFROM {0}",
					v.Translate(select.Table));

				builder.Append(v.Translate(select.Qualifiers));
			}
			// The alias is written after the closing parenthesis without brackets.
			if ( alias != "" ) builder.AppendFormat(") {0}", alias);

			return builder.ToString();
		}

		protected static string ProcessTable(IQueryObject q, MSSQL9Visitor v)
		{
			var builder = new DelimitedBuilder(" ");
			var table = q as Table;
            
			// A table with join criteria is written as a join target: the join keyword, the name,
			// then ON with the translated criteria.
			if ( table.JoinCriteria.Count > 0 )
			{
                // The join keyword is looked up by JoinType. A type missing from _joinNames has no
                // entry, and the lookup throws.
                builder.AppendFormat("\r\n{0}", v._joinNames[table.JoinType]);
				if ( table.Owner != "" ) builder.AppendFormat("{0}.", table.Owner);
				builder.Append(table.Name);
				if ( table.Alias != "" ) builder.AppendFormat("{0}", table.Alias);
				builder.AppendFormat("ON {0}", v.Translate(table.JoinCriteria));
			}
			else
			{
				if ( table.Owner != "" ) builder.AppendFormat("{0}.", table.Owner);
				// Only a table that is not a join target gets the "@" prefix for a table variable.
				builder.Append(table.IsVariable ? "@" + table.Name : table.Name);
				if ( table.Alias != "" ) builder.AppendFormat("AS {0}", table.Alias);
			}

            // Joined tables are translated after this table, each through this same method. Their
            // join criteria make them render as JOIN clauses.
            table.JoinedTables.ForEach(j => builder.Append(v.Translate(j)));

			return builder.ToString();
		}

		protected static string ProcessTop(IQueryObject q, MSSQL9Visitor v)
		{
			var builder = new DelimitedBuilder(" ");
			var top = q as Top;
            // The count is kept in parentheses, so it may be an expression or a variable as well
            // as a number.
            builder.AppendFormat("TOP ({0})",
				v.Translate(top.Count));

			return builder.ToString();
		}

		protected static string ProcessTableVariable(IQueryObject q, MSSQL9Visitor v)
		{
			var variable = q as TableVariable;
            var builder = new DelimitedBuilder("");
			// The column list is usually a QueryList of SchemaColumns, which are joined with
			// commas.
			var columns = v.Translate(variable.ColumnList);

            builder.AppendFormat("\r\nDECLARE @{0} TABLE ( {1} )",variable.Table.Name, columns);

			return builder.ToString();
		}

		protected static string ProcessUpdate(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var update = queryObject as Update;
            var builder = new DelimitedBuilder("");

			var output = update.Output == null ? "" : visitor.Translate(update.Output);
            // Only the table's bare name is written, without owner or alias.
            builder.AppendFormat("\r\nUPDATE {0} SET {1}",
                 update.Table.Name,
                 visitor.Translate(update.ColumnList));
            builder.Append(output);                      
            // Only the first Where qualifier is used. An Update must carry one, even if it is
            // empty, because First throws when there is none. An empty Where writes nothing.
            builder.Append(visitor.Translate(update.Qualifiers.OfType<Where>().First()));

            return builder.ToString();
		}

		protected static string ProcessVariable(IQueryObject queryObject, MSSQL9Visitor visitor)
		{
			var variable = queryObject as Variable;
		    var builder = new DelimitedBuilder("");
		    // The type is checked first, so a variable with both a type and a value is only
		    // declared. The assignment must come from a separate Variable holding just the value.
		    if (variable.VariableType != null)
		    {
                builder.AppendFormat("\r\nDECLARE @{0}      {1}", variable.Name,
                                           _provider.GetTypeDeclarationFromType(variable.VariableType));

		    }
		    else if (variable.Value != null)
		    {
                // The value is wrapped in parentheses, so a Select can be assigned as a scalar
                // subquery.
                builder.AppendFormat("\r\nSET @{0} = ({1})", variable.Name,
                                       visitor.Translate(variable.Value));
		    }
            else
            {
                // A variable with neither type nor value is written as a plain reference, such as
                // "@Total".
                builder.AppendFormat("@{0}", variable.Name);
            }
            return builder.ToString();
		}

		protected static string ProcessWhere(IQueryObject q, MSSQL9Visitor v)
		{
			var where = q as Where;
            // No criteria means no WHERE keyword is written.
            if (where.SearchCriteria.Count == 0) return "";
            var query = v.Translate (where.SearchCriteria);
            return string.Format("\r\nWHERE {0}", query);
		}

		#endregion

		/// <summary>
		/// This field is shared by all visitor instances and is replaced through the Provider
		/// property.
		/// </summary>
		protected static IDatabaseProvider _provider = new MSSQL9Provider();

		/// <summary>
		/// This maps each query node type to its handler. Types are matched exactly, and a node
		/// type with no entry cannot be translated.
		/// </summary>
		private readonly Dictionary<Type, Func<IQueryObject, MSSQL9Visitor, string>> _visitors =
			new Dictionary<Type, Func<IQueryObject, MSSQL9Visitor, string>>
			{
				{typeof(AssignmentColumn), ProcessAssignmentColumn},
				{typeof(Between), ProcessBetween},
				{typeof(Column), ProcessColumn},
				{typeof(CriteriaClause), ProcessCriteria},
				{typeof(Delete), ProcessDelete},
				{typeof(Equal), ProcessEqual},
				{typeof(Function), ProcessFunction},
				{typeof(Greater), ProcessGreater},
				{typeof(GreaterOrEqual), ProcessGreaterOrEqual},
				{typeof(Group), ProcessGroup},
                {typeof(IfBlock), ProcessIfBlock},
				{typeof(In), ProcessIn},
				{typeof(Insert), ProcessInsert},
				{typeof(InsertColumn), ProcessInsertColumn},
				{typeof(Less), ProcessLess},
				{typeof(LessOrEqual), ProcessLessOrEqual},
                {typeof(Like), ProcessLike},
				{typeof(Literal), ProcessLiteral},
				{typeof(NotEqual), ProcessNotEqual},
				{typeof(Order), ProcessOrder},
				{typeof(OrderColumn), ProcessOrderColumn},
                {typeof(Output), ProcessOutput},
				{typeof(Page), ProcessPage},
				{typeof(Property), ProcessProperty},
				{typeof(QueryList), ProcessQueryList},
                {typeof(RaiseError), ProcessRaiseError},
				{typeof(Reference), ProcessReference},
                {typeof(SchemaColumn), ProcessSchemaColumn},
				{typeof(SearchCriteria), ProcessSearchCriteria},
				{typeof(Select), ProcessSelect},
				{typeof(Table), ProcessTable},
				{typeof(TableVariable), ProcessTableVariable},
				{typeof(Top), ProcessTop},
				{typeof(Update), ProcessUpdate},
				{typeof(Variable), ProcessVariable},
				{typeof(Where), ProcessWhere}
			};

		/// <summary>
		/// These are the join keywords written by ProcessTable, covering four join types.
		/// </summary>
		private readonly Dictionary<JoinType, string> _joinNames = new Dictionary<JoinType, string>
		{
			{JoinType.Inner, "JOIN"},
			{JoinType.Left, "LEFT JOIN"},
			{JoinType.Right, "RIGHT JOIN"},
			{JoinType.FullOuter, "FULL OUTER JOIN"}
		};

        #region Database Visitor Implementation
        
		/// <summary>
		/// Processes a criterion or clause as a string, prefixing it with AND/OR when necessary.
		/// </summary>
		protected string PrefixCriterion(IClause criterion, string representation)
		{
			// For example, a criterion "[Age] > 5" with conjunction Or becomes "OR [Age] > 5". Any
			// conjunction other than None or And is written as OR.
			if ( criterion.Conjunction == Conjunctions.None ) return representation;
			return string.Format ("{0} {1}", criterion.Conjunction == Conjunctions.And ? "AND" : "OR", representation);
		}
		
		/// <summary>
		/// Retrieves the <see cref="Page"/> qualifier from a Select object, segregated as data input for pagination.
		/// </summary>
		protected Page GetPage(Select query)
		{
			// A Select without a Page qualifier gets null here and is not paged.
			return query.Qualifiers.OfType<Page>().FirstOrDefault();
		}

		/// <summary>
		/// Takes the original <see cref="Select"/> statement and returns a paged version which uses a derived table and adds a RowNumber column for access via a WHERE clause.
		/// </summary>
		protected Select PageSelect(Select query, Page page)
		{
		    var order = GetQueryOrder(query);
            // The ordering is turned into the OVER clause of ROW_NUMBER, so the row numbers follow
            // the query's sort.
            var rowNumber = (Reference) string.Format("ROW_NUMBER() OVER({0}) AS RowNumber", Translate(order));
			// Each column is cast to Column, so a column list holding anything else cannot be
			// paged. The outer select names each column "Owner.Name", which matches the inner
			// aliases built below.
			var pageColumns = new QueryList().
				AddRange(
					from Column c in query.ColumnList
					select
						Column.Named(string.Format ("{0}.{1}", c.Owner, c.Name))
					);

			// Inner columns keep their real owner and name and take the alias "Owner.Name". For
			// example, Id owned by u becomes "[u].[Id] AS [u.Id]", and the outer select reads it
			// back as "[u.Id]".
			var queryColumns = new QueryList().
				AddRange(
					from Column c in query.ColumnList
					select
						Column.Named(c.Name).OwnedBy(c.Owner).As(string.Format ("{0}.{1}", c.Owner, c.Name))
					).
					Add(rowNumber);

			// The outer ORDER BY repeats the inner ordering using the dotted alias names, so the
			// page comes back in the same order.
			var outerOrderClause = Order.By();
			order.ColumnList.Cast<OrderColumn>().ForEach( c =>
			                                              	{
			                                              		string name = string.Format ("{0}.{1}", c.Owner, c.Name);
			                                              		// Only Descending is kept as descending. Ascending
			                                              		// and unspecified columns are both sorted ascending.
			                                              		if (c.Order == SortOrder.Descending)
			                                              		{
			                                              			outerOrderClause.Descending(name);
			                                              		}
			                                              		else
			                                              		{
			                                              			outerOrderClause.Ascending(name);
			                                              		}
			                                              	});

			// The inner select is a copy with the new columns and without the Page and Order
			// qualifiers, so the caller's Select translates the same way again.
			var inner = new Select(query.Table, queryColumns) { TopClause = query.TopClause };
			// Where and other qualifiers stay on the inner select, so filtering happens before
			// rows are numbered.
			inner.Qualifiers.AddRange(query.Qualifiers.Where(q => !(q is Page) && !(q is Order)));

			// Wraps the inner select as a derived table aliased table name plus "1". Rows
			// are kept where RowNumber lies between (Index - 1) * Size + 1 and Index * Size, so
			// Index 3 with Size 20 keeps rows 41 through 60. Index is treated as one-based.
			return new Select(
				inner.As(query.Table.Name+"1"),
				pageColumns,
				Where.Criteria(
					(SearchCriteria) (Criterion) Criterion.Column("RowNumber", "").Between((Literal) ((page.Index - 1) * page.Size + 1)).And((Literal) (page.Index * page.Size))
					),
				outerOrderClause
			);
		}
        #endregion

        #region Internal Query Element Generation

        /// <summary>
        /// This returns the query's first Order qualifier when it has columns. Otherwise it builds
        /// an ordering for ROW_NUMBER, because OVER needs one.
        /// </summary>
        protected Order GetQueryOrder(Select query)
        {
            var order = query.Qualifiers.OfType<Order>().FirstOrDefault();
            if (order == null || order.ColumnList.Count == 0)
            {
                // All primary key columns are used in list order and sorted ascending. Without
                // any, the first column is used, so the list needs at least one Column or First
                // throws.
                var primaryKeys = query.ColumnList.OfType<Column>().Where(c => c.PrimaryKey);
                var firstColumn = query.ColumnList.OfType<Column>().First();
                order = primaryKeys.Any()
                    ? primaryKeys.Aggregate(Order.By(), (c, k) => c.Ascending(k.Name, k.Owner))
                    : Order.By().Ascending(firstColumn.Name, firstColumn.Owner);
            }
            return order;
        }
        #endregion
    }
}
