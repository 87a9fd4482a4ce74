/*
 * Declares the options for loading a type: criteria, ordering, paging, selected properties,
 * recursion settings and extra joins. Nested instructions for other types are listed in
 * Instructions, looked up through GetInstructionForType, and defaulted by GetDefaultInstruction.
 */
using System;
using System.Collections.Generic;
using Mivenor.Data.Query;

namespace Mivenor.Relational.Repository
{
    public interface ILoadInstruction
    {
        Dictionary<string, Table> AdditionalJoins { get; set; }
        SearchCriteria Criteria { get; set; }
        bool CompleteLoad { get; set; }
        /// <summary>
        /// Each nested instruction has the same shape, so options can nest to any depth.
        /// </summary>
        List<ILoadInstruction> Instructions { get; set; }
        bool LimitByChildren { get; set; }
        Type LoadType { get; set; }
        bool RecursiveLoad { get; set; }
        int RecursionLevels { get; set; }
        Order OrderClause { get; set; }
        int PageIndex { get; set; }
        int PageSize { get; set; }
        List<string> Properties { get; set; }
        ILoadInstruction GetDefaultInstruction(Type target);
        ILoadInstruction GetInstructionForType<C>();
        ILoadInstruction GetInstructionForType(Type target);
    }
}
