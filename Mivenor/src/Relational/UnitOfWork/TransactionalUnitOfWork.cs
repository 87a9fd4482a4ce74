using System.Collections.Generic;
using Mivenor.Data;
using Mivenor.Relational.Mapping.Index;

namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Unit of work that queues its commands and runs them in one transaction at commit.
    /// </summary>
    public class TransactionalUnitOfWork : UnitOfWorkBase, ITransactionComplete
    {
        private readonly List<ICommand> _commands = new List<ICommand>();

        public TransactionalUnitOfWork(IRepositoryMapIndex repositoryMapIndex, IDataInterface dataInterface) :
            base(repositoryMapIndex, dataInterface) { }

        protected override void ExecuteCommand(ICommand command)
        {
            _commands.Add(command);
        }

        /// <summary>
        /// Runs the queued commands in order; a failing command leaves the transaction uncompleted, so it rolls back.
        /// </summary>
        public void Commit()
        {
            using (var transaction = new TransactionManager())
            {
                transaction.BeginTransaction();
                _commands.ForEach(c => c.Execute());
                transaction.CompleteTransaction();
            }
            _commands.Clear();
        }

        public void Rollback()
        {
            _commands.Clear();
        }
    }
}
