/*
 * Configures one binding map, given either by a file path or by a type name, and resolves the path
 * either against the application's base directory or as a full path. MapElementCollection keys the
 * elements by Name.
 */
using System;
using System.Configuration;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// One binding map: a map file (path) or an IFluentMap type (type).
    /// </summary>
    public class MapElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
        }

        [ConfigurationProperty("path")]
        public string Path
        {
            get { return (string)this["path"]; }
        }

        /// <summary>
        /// When Type is set, BindingMapLoaderFactory loads the map from that type and ignores Path.
        /// </summary>
        [ConfigurationProperty("type")]
        public string Type
        {
            get { return (string)this["type"]; }
        }

        [ConfigurationProperty("root", DefaultValue = StandardPaths.ExecutableRoot)]
        public StandardPaths Root
        {
            // The default is ExecutableRoot, so a relative Path is taken from the application's
            // base directory.
            get { return (StandardPaths)this["root"]; }
        }

        /// <summary>
        /// The path resolved against its root.
        /// </summary>
        public string FullPath
        {
            // Both resolution branches throw on a null path, so FullPath needs Path to be set.
            get { return GetFullPath(Root, Path); }
        }

        internal static string GetFullPath(StandardPaths root, string path)
        {
            // With ExecutableRoot the path is combined with the AppDomain base directory, and
            // Path.Combine returns a rooted path unchanged; e.g. base C:\app\ and maps\a.xml give
            // C:\app\maps\a.xml. Any other root resolves against the process's current directory
            // through GetFullPath.
            return root == StandardPaths.ExecutableRoot
                ? System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)
                : System.IO.Path.GetFullPath(path);
        }
    }

    public class MapElementCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new MapElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((MapElement)element).Name;
        }
    }
}
