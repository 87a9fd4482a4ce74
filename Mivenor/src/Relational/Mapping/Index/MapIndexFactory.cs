/*
 * Produces the map index shared across the process. It reads the index from a binary cache file
 * while caching is on and the file is younger than the configured expiry. Otherwise it merges the
 * maps from the loaders built out of the configuration section and writes them back to the cache.
 * The index lives in a static volatile field guarded by a lock, so every factory instance returns
 * the first index loaded. ResetMapIndex clears that field so the next CreateMapIndex loads again.
 * CacheBinder limits which types deserialization may bind.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using Mivenor.Common;
using Mivenor.Logging;

namespace Mivenor.Relational.Mapping.Index
{
	public class MapIndexFactory
	{
        private readonly MapConfigurationSection _section;

        private static volatile IMapIndex _mapIndex;
		private readonly IEnumerable<IMapLoader> _mapLoaders;

        /// <summary>
        /// The cast gives a null section when no "MapConfiguration" section exists, and the members
        /// below then treat caching as off.
        /// </summary>
        public MapIndexFactory()
            : this((MapConfigurationSection)ConfigurationManager.GetSection("MapConfiguration"))
		{ }

        internal MapIndexFactory(MapConfigurationSection configurationSection)
		{
			_section = configurationSection;
			_mapLoaders = GetMapLoadersFromConfiguration();
			// Validation only logs an error when no maps are configured; construction still goes
			// on.
			ValidateConfiguration();
		}

		/// <summary>
		/// This constructor leaves the section null, so caching is off and no validation runs.
		/// </summary>
		internal MapIndexFactory(IEnumerable<IMapLoader> mapLoaders)
		{ _mapLoaders = mapLoaders; }

		string CachePath
		{
			get { return Path.Combine(_section.CacheDirectory, "mapindex.cache"); }
		}

		Type BindingMapType
		{
			get { return typeof(BindingMap); }
		}

		public IMapIndex CreateMapIndex()
		{
			#region Loading Map Index - Notify We're Starting
			Trace.TraceInformation("MapIndex began loading at {0}", DateTime.Now.ToLongTimeString());
			#endregion

			// The outer check skips the lock once an index exists; the inner check stops two
			// threads that both saw null from loading twice.
			if (_mapIndex == null)
			{
				lock (typeof(MapIndexFactory))
				{
					if (_mapIndex == null)
					{
						_mapIndex = LoadMapIndex();
					}
				}
			}

			return _mapIndex;
		}

        public void ResetMapIndex()
        {
            lock (typeof(MapIndexFactory))
            {
                // Only the field is cleared, so a cache file younger than the expiry is read back
                // on the next load.
                _mapIndex = null;
            }
        }

		protected virtual IMapIndex LoadMapIndex()
		{
			var index = LoadFromCache();
			if (index == null)
			{
				index = new MapIndex();

				foreach (var mapLoader in _mapLoaders)
				{
					// Maps from every loader go into one index, in loader order.
					index.AddBindingMaps(mapLoader.GetMaps());
				}

				// The cache is written only after a fresh build, never after a cache hit, so the
				// file's age measures time since the last build.
				WriteToCache(index);
			}

			return index;
		}


		protected IEnumerable<IMapLoader> GetMapLoadersFromConfiguration()
		{
			var loaders = new List<IMapLoader>();

			if (_section != null)
			{
				if (_section.BindingElements != null && _section.BindingElements.Count > 0)
				{


					loaders.Add(
						new MapElementMapLoader(_section.BindingElements.Cast<MapElement>(), BindingMapType));
				}

				if (_section.MapScanCollection != null && _section.MapScanCollection.Count > 0)
				{
					loaders.Add(
						new ScanTargetMapLoader(_section.MapScanCollection.Cast<ScanTarget>(), BindingMapType));
				}
			}
			
			return loaders;
		}

        void ValidateConfiguration()
        {
            if (_section == null
                || (_section.BindingElements.Count == 0 
                && _section.RelationalElements.Count == 0 
                && _section.MapScanCollection.Count == 0)) LogManager.LogError(new MapIndexException("There were no maps loaded during MapIndex initialization."), Severities.Low);
        }

		void WriteToCache(IMapIndex mapIndex)
		{
			if (_section == null || !_section.CachingEnabled)
				return;

			var bf = new BinaryFormatter();
			// FileMode.Create makes a new file or truncates an existing one.
			using (Stream stream = new FileStream(CachePath, FileMode.Create))
			{
				bf.Serialize(stream, mapIndex);
				stream.Flush();
			}
			// FileMode.Create overwrites the old file in place, which may keep its original
			// creation time, so the rewritten file is stamped as new for expiry.
			File.SetCreationTime(CachePath, DateTime.Now);
		}

		IMapIndex LoadFromCache()
		{
			if (_section != null && _section.CachingEnabled && File.Exists(CachePath))
			{
				var creationTime = File.GetCreationTime(CachePath);
				// Expiration is in hours: with an Expiration of 24, a file created 30 hours ago
				// fails this test and the index is rebuilt.
				if (DateTime.Now.Subtract(creationTime).TotalHours < _section.Expiration)
				{
					var bf = new BinaryFormatter { Binder = new CacheBinder() };
					try
					{
						using (Stream stream = new FileStream(CachePath, FileMode.Open))
						{
							return (IMapIndex)bf.Deserialize(stream);
						}
					}
					// A file that cannot be read back, such as a truncated one or one holding a type
					// the binder refuses, is rebuilt.
					catch (SerializationException) { }
				}
			}

			return null;
		}

		/// <summary>
		/// Binds only the types an index is built of: this library's own, and the strings, types and
		/// generic collections of the core library that hold them; any other type, such as a
		/// delegate's, is refused.
		/// </summary>
		class CacheBinder : SerializationBinder
		{
			static readonly string[] CoreTypes = { "System.String", "System.Type", "System.UnitySerializationHolder",
				"System.Collections.Generic.List`1", "System.Collections.Generic.Dictionary`2",
				"System.Collections.Generic.KeyValuePair`2", "System.Collections.Generic.GenericEqualityComparer`1" };

			public override Type BindToType(string assemblyName, string typeName)
			{
				// Passing false makes an unresolved name return null rather than throw. Both
				// unresolved and refused types raise a SerializationException, which LoadFromCache
				// turns into a rebuild.
				var type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == null || !IsIndexType(type))
					throw new SerializationException("The map index cache holds a type an index is not built of: " + typeName);
				return type;
			}

			static bool IsIndexType(Type type)
			{
				// Checks the generic definition and then each type argument in turn:
				// Dictionary<string, List<string>> passes, while List<Action> is refused because
				// Action is not in CoreTypes.
				var definition = type.IsGenericType ? type.GetGenericTypeDefinition() : type;
				return (definition.Assembly == typeof(MapIndex).Assembly
					|| definition.Assembly == typeof(object).Assembly && CoreTypes.Contains(definition.FullName))
					&& type.GetGenericArguments().All(IsIndexType);
			}
		}
	}
}
