using Mivenor.Relational.Mapping.Index;
using Mivenor.Data;

namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Unit of work that saves instanst as they are registered.
    /// </summary>
    public class ImmediateUnitOfWork : UnitOfWorkBase
    {
        public ImmediateUnitOfWork(IRepositoryMapIndex repositoryMapIndex, IDataInterface dataInterface) :
            base(repositoryMapIndex, dataInterface) { }

        #region Protected Members

        protected override void ExecuteCommand(ICommand command)
        {
            // Runs the command at once instead of deferring it, so its failures surface in this
            // call.
            command.Execute();
        }

        #endregion
    }
}
