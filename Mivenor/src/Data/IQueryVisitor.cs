/*
 * Declares translating an IQueryObject to a string, with a settable provider and a name lookup for
 * generic query objects.
 */
using Mivenor.Data.Query;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    public interface IQueryVisitor
    {
        string Translate(IQueryObject query);
        IDatabaseProvider Provider { get; set;}
        string GetQueryObjectName<T>(QueryObject<T> queryObject) where T : QueryComponent;
    }
}
