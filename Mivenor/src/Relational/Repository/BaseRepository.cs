/*
 * Holds the state that every repository shares and leaves loading, deleting and persisting to
 * subclasses. The constructor builds the map index from MapIndexFactory. The RepositoryMapIndex
 * property wraps that index and the repository name into one object on its first read and keeps
 * that object afterwards. A subclass must therefore set the repository name before anything reads
 * RepositoryMapIndex, because a later change of name does not reach the cached wrapper.
 */
using System;
using System.Collections.Generic;
using Mivenor.Common.Reflection;
using Mivenor.Extensions;
using Mivenor.Logging;
using Mivenor.Relational.Mapping.Index;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.Mapping;

namespace Mivenor.Relational.Repository
{
    public abstract class BaseRepository : IRepository
    {
        #region fields

        /// <summary>
        /// Index of maps, looked up by repository name and type, as in _mapIndex[_repositoryName,
        /// type].
        /// </summary>
        protected Mivenor.Relational.Mapping.Index.IMapIndex _mapIndex;
        /// <summary>
        /// Empty until a subclass assigns it; it is the repository part of every map lookup key.
        /// </summary>
        protected string _repositoryName = "";
        /// <summary>
        /// Stays null until RepositoryMapIndex is first read, so code that uses this field directly
        /// must run after that first read.
        /// </summary>
        protected IRepositoryMapIndex _repositoryMapIndex;
        /// <summary>
        /// Off by default; DatabaseRepository copies it onto its unit of work on every Persist.
        /// </summary>
        protected bool _enforceConcurrency = false;

        #endregion

        #region IRepository

        public abstract int Delete<T>(T instance)
            where T : class, new();

        public abstract int Delete<T>(T instance, bool recursive)
            where T : class, new();

        public abstract int Delete<T>(IEnumerable<T> collection)
            where T : class, new();

        public abstract int Delete<T>(IEnumerable<T> collection, bool recursive)
            where T : class, new();

        public abstract T GetRelative<T, S>(S subject)
            where T : class, new();

        public abstract T GetRelative<T, S>(S subject, LoadInstruction<T> instructions)
            where T : class, new();

        public abstract IList<T> GetRelatives<T, S>(S subject)
            where T : class, new();

        public abstract IList<T> GetRelatives<T, S>(S subject, LoadInstruction<T> instructions)
            where T : class, new();

        public abstract T GetInstance<T>(LoadInstruction<T> instructions)
            where T : class, new();

        public abstract T GetInstance<T>(object id)
            where T : class, new();

        public abstract T GetInstance<T>(object id, LoadInstruction<T> instructions)
            where T : class, new();

        public abstract T GetInstance<T>(string[] keyList, object[] ids)
            where T : class, new();

        public abstract T GetInstance<T>(string[] keyList, object[] ids, LoadInstruction<T> instructions)
            where T : class, new();

        public abstract IList<T> GetCollection<T>()
            where T : class, new();

        public abstract IList<T> GetCollection<T>(LoadInstruction<T> instructions)
            where T : class, new();

        public abstract int Persist<T>(T instance)
            where T : class, new();

        public abstract int Persist<T>(IEnumerable<T> collection)
            where T : class, new();

        public bool EnforceConcurrency
        {
            get { return _enforceConcurrency; }
            set { _enforceConcurrency = value; }
        }

        public string RepositoryName
        {
            get { return _repositoryName; }
            set { _repositoryName = value; }
        }

        public IRepositoryMapIndex RepositoryMapIndex
        {
            get
            {
                // Built once from the map index and the repository name set at this moment; later
                // reads return the same instance even if RepositoryName changes.
                _repositoryMapIndex = _repositoryMapIndex ?? new Mivenor.Relational.Mapping.Index.RepositoryMapIndex(_mapIndex, _repositoryName);
                return _repositoryMapIndex;
            }
        }

        #endregion

        #region c'tor
        
        /// <summary>
        /// Loads the map index while the base constructor runs, before any subclass constructor
        /// body, so a subclass can use _mapIndex at once.
        /// </summary>
        protected BaseRepository()
        {
            try
            {
                // Load the map index.
                if (_mapIndex == null)
                {
                    _mapIndex = new MapIndexFactory().CreateMapIndex();
                }
            }
            catch (Exception ex)
            {
                // A failure is logged as critical and rethrown, so a failed load aborts
                // construction instead of leaving a repository without its index.
                LogManager.LogError(ex, Severities.Critical, "An error occurred while attempting to load the MapIndex.");
                throw;
            }
        }

        #endregion
    }
}
