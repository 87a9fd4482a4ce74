/*
 * Declares an Accept method that takes an IBindingMap.
 */
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Navigation
{
    public interface INavigateMap
    {
        void Accept(IBindingMap map);
    }
}
