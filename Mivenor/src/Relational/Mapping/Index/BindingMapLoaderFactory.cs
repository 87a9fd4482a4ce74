using System;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Gives a map file loader for a path, and a fluent map loader for a type.
    /// </summary>
    public class BindingMapLoaderFactory : IBindingMapLoaderFactory
    {
        public IBindingMapLoader GetBindingMapLoader(MapElement bindingElement, Type bindingMapType)
        {
            return string.IsNullOrEmpty(bindingElement.Type)
                ? GetBindingMapLoader(bindingElement.FullPath, bindingMapType)
                : GetBindingMapLoader(Type.GetType(bindingElement.Type, true));
        }

        public IBindingMapLoader GetBindingMapLoader(Type mappedType)
        {
            return new TypeBindingMapLoader(mappedType);
        }

        public IBindingMapLoader GetBindingMapLoader(string path, Type bindingMapType)
        {
            return new XmlBindingMapLoader(path, bindingMapType);
        }
    }
}
