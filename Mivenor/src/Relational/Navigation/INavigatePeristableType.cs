/*
 * Declares an Accept method that takes an ITypeVisitor.
 */
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.Navigation
{
    public interface INavigatePeristableType
    {
        void Accept(ITypeVisitor visitor);
    }
}
