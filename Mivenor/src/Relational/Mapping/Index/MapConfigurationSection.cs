/*
 * Declares the MapConfiguration section read through System.Configuration. It holds the cache
 * settings for the map index and three collections naming where maps come from: single binding
 * elements, relational elements and folders to scan.
 */
using System.Configuration;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// The "MapConfiguration" section: where maps come from and how the index is cached.
    /// </summary>
    public class MapConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Optional; it is "." when the attribute is absent.
        /// </summary>
        [ConfigurationProperty("cacheDirectory", DefaultValue = ".")]
        public string CacheDirectory
        {
            get { return (string)this["cacheDirectory"]; }
        }

        [ConfigurationProperty("cachingEnabled", DefaultValue = false)]
        public bool CachingEnabled
        {
            // Caching stays off unless the attribute is set to true.
            get { return (bool)this["cachingEnabled"]; }
        }

        /// <summary>
        /// Hours a cache file is reused.
        /// </summary>
        [ConfigurationProperty("expiration", DefaultValue = 24.0)]
        public double Expiration
        {
            // Being a double, it allows fractional hours: 0.5 means thirty minutes, and the
            // default of 24.0 means one day.
            get { return (double)this["expiration"]; }
        }

        [ConfigurationProperty("bindingElements")]
        public MapElementCollection BindingElements
        {
            get { return (MapElementCollection)this["bindingElements"]; }
        }

        [ConfigurationProperty("relationalElements")]
        public MapElementCollection RelationalElements
        {
            get { return (MapElementCollection)this["relationalElements"]; }
        }

        [ConfigurationProperty("mapScan")]
        public ScanTargetCollection MapScanCollection
        {
            // Each child of the mapScan element is a ScanTarget, keyed by its path.
            get { return (ScanTargetCollection)this["mapScan"]; }
        }
    }
}
