/*
 * Configures one folder to scan for map files. It holds the folder's path, a file name pattern
 * defaulting to *.xml, and the root the path resolves against, using the same rule as MapElement.
 * ScanTargetCollection keys the targets by path.
 */
using System.Configuration;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// A folder whose map files matching SearchPattern are all loaded.
    /// </summary>
    public class ScanTarget : ConfigurationElement
    {
        [ConfigurationProperty("path", IsRequired = true, IsKey = true)]
        public string Path
        {
            get { return (string)this["path"]; }
        }

        /// <summary>
        /// Passed to Directory.GetFiles, which accepts * and ? wildcards and searches only the top
        /// folder.
        /// </summary>
        [ConfigurationProperty("searchPattern", DefaultValue = "*.xml")]
        public string SearchPattern
        {
            get { return (string)this["searchPattern"]; }
        }

        [ConfigurationProperty("root", DefaultValue = StandardPaths.ExecutableRoot)]
        public StandardPaths Root
        {
            get { return (StandardPaths)this["root"]; }
        }

        public string FullPath
        {
            // Uses MapElement's resolution, so by default a relative path is taken from the
            // application's base directory.
            get { return MapElement.GetFullPath(Root, Path); }
        }
    }

    public class ScanTargetCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ScanTarget();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // The key is the path text as written, so two spellings of the same folder count as
            // separate targets.
            return ((ScanTarget)element).Path;
        }
    }
}
