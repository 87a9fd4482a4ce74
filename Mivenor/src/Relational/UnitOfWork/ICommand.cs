namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// One unit of database work, run when the unit of work decides.
    /// </summary>
    public interface ICommand
    {
        void Execute();
    }
}
