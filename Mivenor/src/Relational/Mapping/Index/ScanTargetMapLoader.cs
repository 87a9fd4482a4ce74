/*
 * Lists the files matching each scan target's pattern and loads each one as an XML map file into
 * the given binding map type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Mapping.Index
{
    /// <summary>
    /// Loads every map file found in the scanned folders.
    /// </summary>
    public class ScanTargetMapLoader : IMapLoader
    {
        private readonly IEnumerable<ScanTarget> _targets;
        private readonly Type _bindingMapType;
        private readonly IBindingMapLoaderFactory _loaderFactory = new BindingMapLoaderFactory();

        public ScanTargetMapLoader(IEnumerable<ScanTarget> targets, Type bindingMapType)
        {
            _targets = targets;
            _bindingMapType = bindingMapType;
        }

        public IEnumerable<IBindingMap> GetMaps()
        {
            // Each folder is listed only when the result is enumerated. A missing folder throws
            // DirectoryNotFoundException, and the file order within a folder is not guaranteed.
            // Every matching file is parsed as a map.
            return _targets.SelectMany(t => Directory.GetFiles(t.FullPath, t.SearchPattern))
                .Select(f => _loaderFactory.GetBindingMapLoader(f, _bindingMapType).GetMap());
        }
    }
}
