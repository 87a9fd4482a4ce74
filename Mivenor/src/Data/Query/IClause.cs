/*
 * Declares a clause with a settable conjunction, plus And and Or methods that return IClause.
 */
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    public interface IClause : IQueryObject, ILinqToXml
    {
        Conjunctions Conjunction { get; set; }
        IClause And();
        IClause Or();
    }
}
