/*
 * Declares a list of IRecord that is also its own enumerator. It therefore keeps a current
 * position moved by MoveNext and MovePrevious, with EndOfRecords as a flag and ReadSchema taking a
 * source map.
 */
using System;
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Interface;

namespace Mivenor.Relational.Record
{
    /// <summary>
    /// Because it extends IEnumerator, one instance holds one cursor, and callers sharing it also
    /// share that position.
    /// </summary>
    public interface IRecordCollection : IList<IRecord>, IEnumerator<IRecord>, IDisposable
    {
        IRecord CreateRecord();
        Boolean EndOfRecords { get; }
        IRecord GetFirstRecord();
        IRecord GetLastRecord();
        List<IRecord> GetRecordList();
        String Name { get; }
        bool MovePrevious();
        void ReadSchema(ISourceMap sourceMap);
    }
}
