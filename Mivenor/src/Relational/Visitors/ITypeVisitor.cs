using System;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Visitors
{
    /// <summary>
    /// Visits a mapped type, then the relationships followed from it.
    /// </summary>
    public interface ITypeVisitor
    {
        void Visit(Type type);
        void Visit(ITargetRelationship relative);
        bool Visited(ITargetRelationship relationship);
    }
}
