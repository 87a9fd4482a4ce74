namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Accepts persist and delete requests and turns them into commands, which run now or at commit.
    /// </summary>
    public interface IUnitOfWork
    {
        /// <summary>
        /// When set, updates compare the stored dates and fail with a ConcurrencyException when no row matches.
        /// </summary>
        bool EnforceConcurrency { get; set; }
        void Persist<T>(T instance, bool useTransaction);
        void Delete<T>(T instance, bool recursive, bool useTransaction);
    }
}
