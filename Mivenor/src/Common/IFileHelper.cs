/*
 * Declares a method returning the names of files under a path that match a search pattern.
 */
using System.Collections.Generic;

namespace Mivenor.Common
{
    public interface IFileHelper
    {
        List<string> GetFileNamesForPath(string path, string searchPattern);
    }

}
