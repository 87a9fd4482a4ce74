/*
 * Query nodes for a function call, RAISERROR, an IF block and a table variable declaration. Each
 * one holds its parts as query nodes and writes them as child elements. Each reads them back
 * either by position or by wrapper element, through QueryDeserializer, so the write order and the
 * parse order must match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// A function call, e.g. COUNT(x), usable as a column or a value.
    /// </summary>
    [Serializable]
    public class Function : QueryObject<Function>
    {
        public List<IQueryObject> ParameterList { get; set; }

        public Function()
        {
            ParameterList = new List<IQueryObject>();
        }

        public static Function Named(string name, params IQueryObject[] parameters)
        {
            // The initializer replaces the constructor's empty list with a list built from the
            // arguments; calling with no parameters gives an empty list.
            return new Function { _name = name, ParameterList = parameters.ToList() };
        }

        public override XElement GetXElementRepresentation()
        {
            var x = base.GetXElementRepresentation();
            // The parameters follow the name, owner and alias attributes as child elements, in
            // argument order.
            x.Add(ParameterList.Select(p => p.GetXElementRepresentation()));
            return x;
        }

        public override object ParseXElement(XElement element)
        {
            base.ParseXElement(element);
            // Every child element is taken as a parameter, since the base data sits in attributes.
            ParameterList = element.Elements().Select(x => QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(x)).ToList();
            return this;
        }
    }

    /// <summary>
    /// RAISERROR(message, severity, state); the error code is passed as the state.
    /// </summary>
    [Serializable]
    public class RaiseError : QueryComponent
    {
        public IQueryObject ErrorMessage { get; protected set; }
        public IQueryObject Severity { get; protected set; }
        public IQueryObject ErrorCode { get; protected set; }

        public RaiseError()
        {
        }

        public RaiseError(IQueryObject errorMessage, IQueryObject severity, IQueryObject errorCode)
        {
            ErrorMessage = errorMessage;
            Severity = severity;
            ErrorCode = errorCode;
        }

        public override XElement GetXElementRepresentation()
        {
            // All three parts must be set, as each one is dereferenced here.
            return new XElement("raiseError", ErrorMessage.GetXElementRepresentation(),
                                Severity.GetXElementRepresentation(), ErrorCode.GetXElementRepresentation());
        }

        public override object ParseXElement(XElement element)
        {
            // Children are read by position: message, then severity, then error code, the order
            // the writer uses. With fewer than three children the indexing throws.
            var parts = element.Elements().Select(x => QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(x)).ToList();
            ErrorMessage = parts[0];
            Severity = parts[1];
            ErrorCode = parts[2];
            return this;
        }
    }

    /// <summary>
    /// IF criteria BEGIN ... END, with an optional ELSE branch.
    /// </summary>
    [Serializable]
    public class IfBlock : QueryComponent
    {
        public SearchCriteria Criteria { get; set; }
        public IQueryObject ActionIfTrue { get; set; }
        public IQueryObject ActionIfFalse { get; set; }

        public override XElement GetXElementRepresentation()
        {
            // The criteria element is written directly, while the actions are wrapped in then and
            // else; else is left out when ActionIfFalse is null. Criteria and ActionIfTrue must be
            // set.
            return new XElement("ifBlock", Criteria.GetXElementRepresentation(),
                                new XElement("then", ActionIfTrue.GetXElementRepresentation()),
                                ActionIfFalse != null ? new XElement("else", ActionIfFalse.GetXElementRepresentation()) : null);
        }

        public override object ParseXElement(XElement element)
        {
            var otherwise = element.Element("else");
            // Finds the criteria by the element name "criteria", the same name Table.ParseXElement
            // uses for join criteria.
            Criteria = (SearchCriteria)new SearchCriteria().ParseXElement(element.Element("criteria"));
            ActionIfTrue = QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(element.Element("then").Elements().First());
            // A missing else element leaves ActionIfFalse null, which matches the case the writer
            // omits.
            ActionIfFalse = otherwise != null ? QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(otherwise.Elements().First()) : null;
            return this;
        }
    }

    /// <summary>
    /// DECLARE @name TABLE ( schema columns ).
    /// </summary>
    [Serializable]
    public class TableVariable : ColumnContainer<SchemaColumn>, ITableAction
    {
        protected Table _table;

        public Table Table { get { return _table; } }

        public TableVariable()
        {
        }

        public TableVariable(Table table, QueryList columns)
        {
            _table = table;
            // Both the table and the columns are kept as given; both must be non-null before
            // GetXElementRepresentation.
            _columns = columns;
        }

        public override XElement GetXElementRepresentation()
        {
            return new XElement("tableVariable",
                                new XElement("table", _table.GetXElementRepresentation()),
                                new XElement("columns", _columns.GetXElementRepresentation()));
        }

        public override object ParseXElement(XElement element)
        {
            // Each wrapper holds one child element, which is read through the deserializer.
            _table = QueryDeserializer.DeserializeAmbiguousChild<Table>(element.Element("table").Elements().First());
            _columns = QueryDeserializer.DeserializeAmbiguousChild<QueryList>(element.Element("columns").Elements().First());
            return this;
        }
    }
}
