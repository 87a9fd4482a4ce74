/*
 * Declares an Accept method that takes an ITypeVisitor.
 */
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.Repository
{
    public interface INavigatingType
    {
        void Accept(ITypeVisitor visitor);
    }
}
