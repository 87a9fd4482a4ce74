/*
 * Declares a factory method that returns a StreamReader for a given path.
 */
using System.IO;

namespace Mivenor.Common
{
    public interface IStreamReaderFactory
    {
        StreamReader Create(string path);
    }
}
