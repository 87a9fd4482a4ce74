/*
 * Declares three ways to get an IBindingMapLoader: from a MapElement and a map type, from a mapped
 * type alone, or from a path string and a map type.
 */
using System;


namespace Mivenor.Relational.Mapping.Index
{
    public interface IBindingMapLoaderFactory
    {
        IBindingMapLoader GetBindingMapLoader(MapElement bindingElement, Type bindingMapType);
        IBindingMapLoader GetBindingMapLoader(Type mappedType);
        IBindingMapLoader GetBindingMapLoader(String path, Type bindingMapType);
    }
}
