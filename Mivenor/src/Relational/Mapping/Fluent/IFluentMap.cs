/*
 * Declares one method that returns an IBindingMap.
 */
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Fluent
{
    public interface IFluentMap
    {
        IBindingMap GetMap();
    }
}
