/*
 * Declares one method that returns a sequence of binding maps.
 */
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    public interface IMapLoader
    {
        IEnumerable<IBindingMap> GetMaps();
    }
}
