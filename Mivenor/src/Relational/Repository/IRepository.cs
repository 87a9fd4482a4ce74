/*
 * Declares the operations of one named repository: loading single instances, relatives and whole
 * collections; persisting instances or collections; and deleting them. The map index it uses is
 * exposed as a property.
 */
using System.Collections.Generic;
using Mivenor.Relational.Mapping.Index;

namespace Mivenor.Relational.Repository
{
    /// <summary>
    /// Loads, persists and deletes mapped objects for one named repository.
    /// </summary>
    public interface IRepository
    {
        /// <summary>
        /// Every generic member requires T to be a class with a parameterless constructor. The
        /// delete overloads without the recursive flag leave that choice to the implementation.
        /// </summary>
        int Delete<T>(T instance) where T : class, new();
        int Delete<T>(T instance, bool recursive) where T : class, new();
        int Delete<T>(IEnumerable<T> collection) where T : class, new();
        int Delete<T>(IEnumerable<T> collection, bool recursive) where T : class, new();
        /// <summary>
        /// T is the type loaded and S is the subject the relatives belong to. S carries no
        /// constraint, and the single and list forms differ only in result shape.
        /// </summary>
        T GetRelative<T, S>(S subject) where T : class, new();
        T GetRelative<T, S>(S subject, LoadInstruction<T> instructions) where T : class, new();
        IList<T> GetRelatives<T, S>(S subject) where T : class, new();
        IList<T> GetRelatives<T, S>(S subject, LoadInstruction<T> instructions) where T : class, new();
        T GetInstance<T>(LoadInstruction<T> instructions) where T : class, new();
        T GetInstance<T>(object id) where T : class, new();
        T GetInstance<T>(object id, LoadInstruction<T> instructions) where T : class, new();
        /// <summary>
        /// The key names and values are passed as two separate arrays.
        /// </summary>
        T GetInstance<T>(string[] keyList, object[] ids) where T : class, new();
        T GetInstance<T>(string[] keyList, object[] ids, LoadInstruction<T> instructions) where T : class, new();
        IList<T> GetCollection<T>() where T : class, new();
        IList<T> GetCollection<T>(LoadInstruction<T> instructions) where T : class, new();
        int Persist<T>(T instance) where T : class, new();
        int Persist<T>(IEnumerable<T> collection) where T : class, new();
        bool EnforceConcurrency { get; set; }
        string RepositoryName { get; set; }
        IRepositoryMapIndex RepositoryMapIndex { get; }
    }
}
