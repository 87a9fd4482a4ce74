/*
 * Declares one source within a binding map. It holds its name and SourceMapType, its assignments,
 * select, insert, update and delete flags, a creation order number, a join, and whether the target
 * requires a constructor.
 */
using System.Collections.Generic;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface ISourceMap : ILinqToXml
    {
        List<IAssignment> Assignments { get; set; }
        bool CanDelete { get; set; }
        bool CanInsert { get; set; }
        bool CanSelect { get; set; }
        bool CanUpdate { get; set; }
        int CreateOrder { get; set; }
        IJoin Join { get; set; }
        string SourceName { get; set; }
        SourceMapType SourceType { get; set; }
        bool TargetRequiresConstructor { get; set; }
    }
}
