/*
 * Declares how an IQueryObject becomes a list of IDbDataParameter, using a provider and a
 * repository map index. It also declares processing a query object into another one, and getting a
 * string for a value.
 */
using System.Collections.Generic;
using System.Data;
using Mivenor.Data.Query;
using Mivenor.Relational.Mapping.Index;

// ReSharper disable CheckNamespace
namespace Mivenor.Data
// ReSharper restore CheckNamespace
{
    public interface IParameterize
    {
        List<IDbDataParameter> Parameterize(IQueryObject query, IDatabaseProvider provider, IRepositoryMapIndex repositoryMapIndex);
        IQueryObject Process(IQueryObject queryObject);
        string GetParameter(object value);
    }
}
