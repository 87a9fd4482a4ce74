/*
 * Models a query variable with a name, an optional CLR type and an optional query-object value,
 * and round-trips it through XML. GetXElementRepresentation writes a "variable" element, and
 * ParseXElement reads that same layout back, overwriting all three fields and returning the
 * instance.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    [Serializable]
    public class Variable : IQueryObject, ILinqToXml
    {
        protected Type _type;
        public Type VariableType
        {
            get{return _type;}
            set{_type = value;}
        
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public XElement GetXElementRepresentation()
        {
            // XElement skips null content, so a missing type or value simply leaves out that
            // attribute or child.
            return new XElement("variable", new XAttribute("name", _name),
                                _type != null ? new XAttribute("type", _type.AssemblyQualifiedName) : null,
                                _value != null ? _value.GetXElementRepresentation() : null);
        }

        public object ParseXElement(XElement element)
        {
            var type = element.GetAttributeValue("type");
            var value = element.Elements().FirstOrDefault();
            _name = element.GetAttributeValue("name") ?? "";
            // If the stored assembly-qualified name cannot be resolved, Type.GetType returns null
            // and the variable ends up untyped.
            _type = type != null ? Type.GetType(type) : null;
            // Only the first child element is read, matching the single value child that
            // serialization writes.
            _value = value != null ? QueryDeserializer.DeserializeAmbiguousChild<IQueryObject>(value) : null;
            return this;
        }
        
        protected string _name = "";

        public static Variable Declare(string name, Type variableType)
        {
            return new Variable(){ Name = name, VariableType = variableType};
        }
        public static Variable Named(string name)
        {
            return new Variable() { Name = name};
        }

        /// <summary>
        /// Returns this so calls can chain, e.g. Variable.Named("x").Set(v).
        /// </summary>
        public Variable Set(IQueryObject value)
        {
            _value = value;
            return this;
        }
        protected IQueryObject _value = null;
        public IQueryObject Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
