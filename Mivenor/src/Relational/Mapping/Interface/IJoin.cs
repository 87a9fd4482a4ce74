/*
 * Declares a join between Subject and Relative names, using SearchCriteria as its join condition.
 */
using System;
using Mivenor.Data.Query;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface IJoin : ILinqToXml
    {

        String Subject { get; set; }
        String Relative { get; set; }
        SearchCriteria JoinCriteria { get; set; }
    }
}
