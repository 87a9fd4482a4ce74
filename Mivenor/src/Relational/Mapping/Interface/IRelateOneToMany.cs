/*
 * Declares a target relationship with a Constraints dictionary whose keys and values are both of
 * type T.
 */
using System.Collections.Generic;
using Mivenor.Xml;


// ReSharper disable UnusedTypeParameter
namespace Mivenor.Relational.Mapping.Interface
{
    public interface IRelateOneToMany<T> : ITargetRelationship, ILinqToXml
    {
        Dictionary<T,T> Constraints { get; }
    }
}
