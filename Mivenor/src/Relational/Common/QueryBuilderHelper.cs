using System;
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Common
{
    public static class QueryBuilderHelper
    {
        /// <summary>
        /// The relationships declared by the map of the type.
        /// </summary>
        public static IEnumerable<ITargetRelationship> GetRelatives(IRepositoryMapIndex repositoryMapIndex, Type type)
        {
            return repositoryMapIndex.GetMap(type).Relationships;
        }
    }
}
