/*
 * Declares how a target type is mapped to named source maps, each holding assignments. It also
 * carries relationships, Inherits and InheritedBy type lists, a discriminator, and select, insert,
 * update and delete flags. Sources are held in a dictionary keyed by name. Several members walk
 * these sources: finding the root and child sources, ordering them for creation either forward or
 * in reverse, and locating assignments by source field, by target field or by predicate.
 */
using System;
using System.Collections.Generic;
using Mivenor.Relational.Record;
using Mivenor.Relational.State;

namespace Mivenor.Relational.Mapping.Interface
{
    
    public interface IBindingMap
    {
        bool CanDelete { get; set; }
        bool CanInsert { get; set; }
        bool CanSelect { get; set; }
        bool CanUpdate { get; set; }
        IDiscriminate Discriminator { get; set; }
        IList<Type> Inherits { get; set; }
        IList<Type> InheritedBy { get; set; }
        String RepositoryName { get; set; }
        String TargetName { get; set; }
        Type TargetType { get; set; }
        List<ITargetRelationship> Relationships { get; set; }
        /// <summary>
        /// Keyed by source name, so each name maps to at most one ISourceMap.
        /// </summary>
        Dictionary<String, ISourceMap> Sources { get; set; }
        void AddAssignment(IAssignment assignment);
        void AddSource(ISourceMap map);
        IEnumerable<IAssignment> GetAssignments();
        IEnumerable<IAssignment> GetAssignmentsByPredicate(Func<IAssignment, bool> predicate);
        IAssignment GetAssignmentBySourceField(String source, String field);
        IAssignment GetAssignmentByTargetField(String source, String field);
        IEnumerable<IAssignment> GetAssignmentsByTargetField(String field);
        IEnumerable<ISourceMap> GetChildSources();
        IEnumerable<ISourceMap> GetChildSources(String parentSourceName);
        IEnumerable<Type> GetChildTypes();
        /// <summary>
        /// The type parameter lets callers get the result typed as a specific ITargetRelationship,
        /// such as IRelateManyToMany.
        /// </summary>
        T GetRelationshipForType<T>(Type relatedType) where T : ITargetRelationship;
        String GetRootName();
        ISourceMap GetRoot();
        /// <summary>
        /// Takes an IRecord and returns assignments, connecting mapping to record data.
        /// </summary>
        IEnumerable<IAssignment> GetSuppliedAssignments(IRecord sourceRecord);
        IEnumerable<ISourceMap> GetSourceMapsInCreateOrder(bool reverse);
        /// <summary>
        /// Both Mark methods take an IPersistenceState, which IPersistable and
        /// INavigatingPersistable extend.
        /// </summary>
        void MarkPersistedSources(IPersistenceState state);
        void MarkTargetKeys(IPersistenceState state);
        void Merge(IBindingMap parentMap);
    }
    
}
