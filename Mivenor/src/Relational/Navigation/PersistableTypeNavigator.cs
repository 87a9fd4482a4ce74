using System;
using System.Linq;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Repository;
using Mivenor.Relational.Visitors;

namespace Mivenor.Relational.Navigation
{
    /// <summary>
    /// Walks a mapped type and the relationships a load instruction asks for: those with a child
    /// instruction for the relative type, or all of them under EagerLoad, down to
    /// RecursionLevels levels when that is set. Relationships the visitor has seen are skipped.
    /// </summary>
    public class PersistableTypeNavigator : INavigatePeristableType
    {
        protected Type _targetType;
        protected ILoadInstruction _instructions;
        protected IRepositoryMapIndex _maps;

        public PersistableTypeNavigator(Type targetType, ILoadInstruction instructions, IRepositoryMapIndex repositoryMapIndex)
        {
            _targetType = targetType;
            _instructions = instructions;
            _maps = repositoryMapIndex;
        }

        public void Accept(ITypeVisitor visitor)
        {
            visitor.Visit(_targetType);
            Navigate(_targetType, _instructions, 1, visitor);
        }

        protected void Navigate(Type type, ILoadInstruction instruction, int level, ITypeVisitor visitor)
        {
            var eager = _instructions.RecursiveLoad && (_instructions.RecursionLevels <= 0 || level <= _instructions.RecursionLevels);
            foreach (var relationship in _maps.GetMap(type).Relationships)
            {
                var child = instruction == null ? null : instruction.Instructions.FirstOrDefault(i => i.LoadType == relationship.RelativeType);
                if ((child == null && !eager) || visitor.Visited(relationship)) continue;
                visitor.Visit(relationship);
                Navigate(relationship.RelativeType, child, level + 1, visitor);
            }
        }
    }
}
