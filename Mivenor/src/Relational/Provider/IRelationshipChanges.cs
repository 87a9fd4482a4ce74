/*
 * Declares access to removed and added relatives as object arrays, plus a ResetState method.
 * IStatefulList adds typed Inserted and Deleted lists.
 */
using System.Collections.Generic;

namespace Mivenor.Relational.Provider
{
    public interface IRelationshipChanges
    {  
        object[] GetRemovedRelatives();
        object[] GetAddedRelatives();
        void ResetState();
    }

    public interface IStatefulList<T> : IRelationshipChanges
    {
        List<T> InsertedSet { get; set; }
        List<T> DeletedSet { get; set; }
    }
    
}
