using Mivenor.Data;
using Mivenor.Relational.Mapping.Index;

namespace Mivenor.Relational.UnitOfWork
{
    /// <summary>
    /// Builds one command per request and hands it to <see cref="ExecuteCommand"/>; the derived class decides
    /// whether it runs now or later.
    /// </summary>
    public abstract class UnitOfWorkBase : IUnitOfWork
    {
        protected IRepositoryMapIndex _repositoryMapIndex;
        protected IDataInterface _dataInterface;

        public bool EnforceConcurrency { get; set; }

        protected UnitOfWorkBase(IRepositoryMapIndex repositoryMapIndex, IDataInterface dataInterface)
        {
            _repositoryMapIndex = repositoryMapIndex;
            _dataInterface = dataInterface;
        }

        public void Persist<T>(T instance, bool useTransaction)
        {
            ExecuteCommand(new PersistCommand(_repositoryMapIndex, _dataInterface, instance, useTransaction, EnforceConcurrency));
        }

        public void Delete<T>(T instance, bool recursive, bool useTransaction)
        {
            ExecuteCommand(new DeleteCommand(_repositoryMapIndex, _dataInterface, instance, recursive, useTransaction));
        }

        protected abstract void ExecuteCommand(ICommand command);
    }
}
