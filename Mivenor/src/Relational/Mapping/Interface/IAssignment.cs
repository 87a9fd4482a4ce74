/*
 * Declares a mapping from a source IAssignmentPoint to a target IAssignmentPoint, with nullable
 * and persistable flags. Constructor-argument details are given by IsConstructorArgument,
 * ArgumentIndex, ConstructedType and ConstructedProperty. It also implements ILinqToXml.
 */
using System;
using Mivenor.Xml;
 
namespace Mivenor.Relational.Mapping.Interface
{
    public interface IAssignment : ILinqToXml
    {
        IAssignmentPoint Source { get; set; }
        IAssignmentPoint Target { get; set; }
        Boolean Nullable { get; set; }
        Boolean Persistable { get; set; }
        int ArgumentIndex { get; set; }
        Type ConstructedType { get; set; }
        String ConstructedProperty { get; set; }
        Boolean IsConstructorArgument { get; set; }
    }
}
