/*
 * Wraps a map index for one repository name. Every lookup and permission check passes that name
 * along with the type, and each generic overload just passes typeof(T). The permission checks read
 * the map's flags, so with MapIndex a type that has no map throws MapIndexException instead of
 * returning false; call HasMap first when a map may be absent.
 */
using System;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// The maps of one repository.
    /// </summary>
    public class RepositoryMapIndex : IRepositoryMapIndex
    {
        /// <summary>
        /// Both properties have public setters, and later calls use whatever values they hold at
        /// that time.
        /// </summary>
        public IMapIndex MapIndex { get; set; }
        public string RepositoryName { get; set; }

        public RepositoryMapIndex(IMapIndex mapIndex, string repositoryName)
        {
            MapIndex = mapIndex;
            RepositoryName = repositoryName;
        }

        public IBindingMap GetMap<T>()
        {
            return GetMap(typeof(T));
        }

        public IBindingMap GetMap(Type type)
        {
            return MapIndex[RepositoryName, type];
        }

        public bool HasMap<T>()
        {
            return HasMap(typeof(T));
        }

        public bool HasMap(Type type)
        {
            // The type comes first here and the repository second, the reverse of the indexer's
            // order.
            return MapIndex.HasBindingMap(type, RepositoryName);
        }

        public bool CanDelete<T>()
        {
            return CanDelete(typeof(T));
        }

        public bool CanDelete(Type type)
        {
            // Reads the flag from the map; e.g. a map file with canDelete="false" makes this
            // false, and when the attribute is absent it is true.
            return GetMap(type).CanDelete;
        }

        public bool CanInsert<T>()
        {
            return CanInsert(typeof(T));
        }

        public bool CanInsert(Type type)
        {
            return GetMap(type).CanInsert;
        }

        public bool CanSelect<T>()
        {
            return CanSelect(typeof(T));
        }

        public bool CanSelect(Type type)
        {
            return GetMap(type).CanSelect;
        }

        public bool CanUpdate<T>()
        {
            return CanUpdate(typeof(T));
        }

        public bool CanUpdate(Type type)
        {
            return GetMap(type).CanUpdate;
        }
    }
}
