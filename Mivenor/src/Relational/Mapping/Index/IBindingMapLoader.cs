/*
 * Declares one method that returns an IBindingMap.
 */
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    public interface IBindingMapLoader
    {
        IBindingMap GetMap();
    }
}
