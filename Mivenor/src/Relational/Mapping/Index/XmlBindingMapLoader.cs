using System;
using System.Xml.Linq;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Xml;

// Map file format: one <map> per file; every flag and createOrder is optional (flags default to true).
// <map repository="Shop" targetType="Shop.Order, Shop" canSelect="true" canInsert="true" canUpdate="true" canDelete="true">
//   <source name="Orders" sourceType="Parent" createOrder="0" canSelect=".." canInsert=".." canUpdate=".." canDelete="..">
//     <assignment source="OrderId" target="Id" sourceKey="true" targetKey="true" persistable="true" nullable="false"/>
//   </source>
//   <source name="Customers" sourceType="Child" createOrder="1">
//     <join subject="Orders" relative="Customers">
//       <criteria><clause><equal><column name="CustomerId" owner="Orders"/><column name="CustomerId" owner="Customers"/></equal></clause></criteria>
//     </join>
//     <assignment source="Name" target="CustomerName"/>
//   </source>
//   <oneToMany relativeType="Shop.Line, Shop" relativeProperty="Lines">
//     <constraint key="Id" value="OrderId"/>         key: property of this type, value: property of the relative
//   </oneToMany>
//   <manyToMany relativeType="Shop.Tag, Shop" relativeProperty="Tags">
//     <container name="OrderTag">                      the link table
//       <parentAssignment source="OrderId" target="Id"/>  link column, property of this type
//       <childAssignment source="TagId" target="Id"/>     link column, property of the relative (same order)
//     </container>
//   </manyToMany>
// </map>
// Each assignment's source entity is its source's name and its target entity the target type's name.
// A join is a LeftJoin; its criteria are SearchCriteria XML (criteria, clause, equal, column, ...).
namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Loads a binding map from a map file.
    /// </summary>
    public class XmlBindingMapLoader : IBindingMapLoader
    {
        private readonly string _path;
        private readonly Type _bindingMapType;

        public XmlBindingMapLoader(string path, Type bindingMapType)
        {
            _path = path;
            _bindingMapType = bindingMapType;
        }

        public IBindingMap GetMap()
        {
            var map = (ILinqToXml)Activator.CreateInstance(_bindingMapType);
            return (IBindingMap)map.ParseXElement(XElement.Load(_path));
        }
    }
}
