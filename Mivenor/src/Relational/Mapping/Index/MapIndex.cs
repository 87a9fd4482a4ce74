/*
 * Stores binding maps in one dictionary under a key built from the repository name and the type's
 * assembly-qualified name. Adding a map overwrites any map already under that key, and reading a
 * missing key throws. GetRepositoryMapIndex returns a view that fixes the repository name for
 * later lookups.
 */
using System;
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Binding maps keyed by repository name and target type.
    /// </summary>
    [Serializable]
    public class MapIndex : IMapIndex
    {
        private readonly Dictionary<string, IBindingMap> _maps = new Dictionary<string, IBindingMap>();

        private static string GetKey(string repositoryName, Type type)
        {
            // The "|" separates the two parts; e.g. repository Shop and type Shop.Order give
            // "Shop|Shop.Order, Shop, ...". A null repository name becomes empty in the
            // concatenation, and a null type throws.
            return repositoryName + "|" + type.AssemblyQualifiedName;
        }

        /// <summary>
        /// Throws MapIndexException when the repository has no map for the type.
        /// </summary>
        public IBindingMap this[string repositoryName, Type type]
        {
            get
            {
                IBindingMap map;
                if (!_maps.TryGetValue(GetKey(repositoryName, type), out map))
                    throw new MapIndexException("Map for {0} in {1} missing", type.FullName, repositoryName);
                return map;
            }
            // The setter replaces silently, so a later map for the same repository and type wins.
            set { _maps[GetKey(repositoryName, type)] = value; }
        }

        public void AddBindingMaps(IEnumerable<IBindingMap> maps)
        {
            // Maps are added in sequence order, so when two share a key the last one stays.
            foreach (var map in maps) AddBindingMap(map);
        }

        public bool HasBindingMap(Type type, string repositoryName)
        {
            return _maps.ContainsKey(GetKey(repositoryName, type));
        }

        public void AddBindingMap(IBindingMap bindingMap)
        {
            this[bindingMap.RepositoryName, bindingMap.TargetType] = bindingMap;
        }

        public IRepositoryMapIndex GetRepositoryMapIndex(string repositoryName)
        {
            // Each call makes a new view over this same index, so maps added later are visible
            // through it.
            return new RepositoryMapIndex(this, repositoryName);
        }
    }
}
