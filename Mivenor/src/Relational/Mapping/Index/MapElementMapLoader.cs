/*
 * Turns each configured map element into a binding map: the loader factory picks a type loader or
 * a file loader for the element, and that loader builds the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Loads the map of each configured binding element.
    /// </summary>
    public class MapElementMapLoader : IMapLoader
    {
        private readonly IEnumerable<MapElement> _elements;
        private readonly Type _bindingMapType;
        /// <summary>
        /// Which loader the factory returns depends only on each element's Type and path.
        /// </summary>
        private readonly IBindingMapLoaderFactory _loaderFactory = new BindingMapLoaderFactory();

        public MapElementMapLoader(IEnumerable<MapElement> elements, Type bindingMapType)
        {
            _elements = elements;
            _bindingMapType = bindingMapType;
        }

        public IEnumerable<IBindingMap> GetMaps()
        {
            // Deferred: no map is loaded until the result is enumerated, and enumerating it twice
            // loads every map again.
            return _elements.Select(e => _loaderFactory.GetBindingMapLoader(e, _bindingMapType).GetMap());
        }
    }
}
