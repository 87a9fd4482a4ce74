// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Begin, complete or abort a transaction.
    /// </summary>
    public interface ITransactionManager
    {
        void AbortTransaction();
        void BeginTransaction();
        void CompleteTransaction();
    }
}
