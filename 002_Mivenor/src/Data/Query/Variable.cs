using System;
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
            throw new NotImplementedException();
        }

        public object ParseXElement(XElement element)
        {
            throw new NotImplementedException();
        }
        
        /// <summary>
        /// A new Variable has an empty name, not null, until one is assigned.
        /// </summary>
        protected string _name = "";

        public static Variable Declare(string name, Type variableType)
        {
            return new Variable(){ Name = name, VariableType = variableType};
        }
        /// <summary>
        /// Leaves VariableType null, so it only refers to a variable by name.
        /// </summary>
        public static Variable Named(string name)
        {
            return new Variable() { Name = name};
        }

        /// <summary>
        /// Returns this so a value can be assigned inline while building a query; it writes the
        /// same field as the Value setter.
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
