/*
 * Declares an index of IBindingMap objects keyed by repository name and type. It has members to
 * add maps and look them up, and GetRepositoryMapIndex returns an IRepositoryMapIndex for one
 * repository name.
 */
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    public interface IMapIndex
    {
        IBindingMap this[string repositoryName, System.Type type] { get; set; }
        void AddBindingMaps(IEnumerable<IBindingMap> maps);
        /// <summary>
        /// The arguments here are type then repository name, which is the reverse of the indexer's
        /// order.
        /// </summary>
        bool HasBindingMap(System.Type type, string repositoryName);
        void AddBindingMap(IBindingMap bindingMap);
        IRepositoryMapIndex GetRepositoryMapIndex(string repositoryName);
    }
}
