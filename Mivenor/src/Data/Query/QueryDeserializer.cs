/*
 * Maps XML element local names to factories that rebuild the matching query object, so a parent
 * element can restore a child whose concrete type is known only from its tag. Each factory creates
 * a fresh instance, calls its ParseXElement with the element, and casts the returned object to
 * IQueryObject with as. DeserializeAmbiguousChild picks the factory by local name, ignoring
 * namespace, and casts the result to the caller's T.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Mivenor.Data.Query
{
	/// <summary>
	/// The lookup table is static, built once when the type initializes and shared by every call. A
	/// repeated key in its initializer would make that initialization fail. A query type serialized
	/// under a new element name needs its own entry before it can be read back.
	/// </summary>
	internal class QueryDeserializer
	{
		#region Readonly Field
		// Add more when referencing other items in Mivenor.
		private static Dictionary<string, Func<XElement, IQueryObject>> _deserializerLookup = new Dictionary<string, Func<XElement, IQueryObject>>()
		{
			// Other elements
			{ "assignmentColumn", x => new AssignmentColumn().ParseXElement(x) as IQueryObject },
			{ "between", x => new Between().ParseXElement(x) as IQueryObject },
            { "column", x => new Column().ParseXElement(x) as IQueryObject },

			// Criteria elements
            { "clause", x => new CriteriaClause().ParseXElement(x) as IQueryObject },
            { "criteria", x => new SearchCriteria().ParseXElement(x) as IQueryObject },

            // Operation elements
            { "delete", x => new Delete().ParseXElement(x) as IQueryObject },

            // Comparison elements
            { "equal", x => new Equal().ParseXElement(x) as IQueryObject },

            // More other elements
			{ "function", x => new Function().ParseXElement(x) as IQueryObject },
			{ "greater", x => new Greater().ParseXElement(x) as IQueryObject },
			{ "group", x => new Group().ParseXElement(x) as IQueryObject },

            // More comparison elements
			{ "greaterOrEqual", x => new GreaterOrEqual().ParseXElement(x) as IQueryObject },
			{ "in", x => new In().ParseXElement(x) as IQueryObject },

            // Operation elements
			{ "insert", x => new Insert().ParseXElement(x) as IQueryObject },
			{ "insertColumn", x => new InsertColumn().ParseXElement(x) as IQueryObject },

            // More comparison elements
			{ "less", x => new Less().ParseXElement(x) as IQueryObject },
			{ "lessOrEqual", x => new LessOrEqual().ParseXElement(x) as IQueryObject },
			{ "like", x => new Like().ParseXElement(x) as IQueryObject },

			// More other elements
			{ "list", x => new QueryList().ParseXElement(x) as IQueryObject },
			{ "literal", x => new Literal().ParseXElement(x) as IQueryObject },

            // More comparison elements
			{ "notEqual", x => new NotEqual().ParseXElement(x) as IQueryObject },

            // More other elements
			{ "output", x => new Output().ParseXElement(x) as IQueryObject },
			{ "order", x => new Order().ParseXElement(x) as IQueryObject },
			{ "orderColumn", x => new OrderColumn().ParseXElement(x) as IQueryObject },
			{ "page", x => new Page().ParseXElement(x) as IQueryObject },
			{ "property", x => new Property().ParseXElement(x) as IQueryObject },
			{ "reference", x => new Reference().ParseXElement(x) as IQueryObject },
            { "schemaColumn", x => new SchemaColumn().ParseXElement(x) as IQueryObject },

			// More operation elements
            { "select", x => new Select().ParseXElement(x) as IQueryObject },
			{ "table", x => new Table().ParseXElement(x) as IQueryObject },
			{ "top", x => new Top().ParseXElement(x) as IQueryObject },
			{ "ifBlock", x => new IfBlock().ParseXElement(x) as IQueryObject },
			{ "raiseError", x => new RaiseError().ParseXElement(x) as IQueryObject },
			{ "variable", x => new Variable().ParseXElement(x) as IQueryObject },
			{ "tableVariable", x => new TableVariable().ParseXElement(x) as IQueryObject },
			{ "update", x => new Update().ParseXElement(x) as IQueryObject },

			// More criteria elements
			{ "where", x => new Where().ParseXElement(x) as IQueryObject  },


		};
		#endregion

		#region Public Methods
		/// <summary>
		/// T must be a class because the final cast uses as. A mismatch returns null rather than
		/// throwing: a "greater" element asked for as IQueryObject yields a Greater, but asked for
		/// as Column it yields null.
		/// </summary>
		public static T DeserializeAmbiguousChild<T>( XElement element )
			where T : class
		{
			// String keys use ordinal, case-sensitive comparison. "Greater" is not found, and any
			// unknown name throws KeyNotFoundException.
			return _deserializerLookup[element.Name.LocalName]( element ) as T;
		}
		#endregion
	}

}
