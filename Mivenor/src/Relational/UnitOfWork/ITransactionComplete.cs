namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Ends a unit of work that holds its commands until commit.
    /// </summary>
    public interface ITransactionComplete
    {
        void Commit();
        void Rollback();
    }
}
