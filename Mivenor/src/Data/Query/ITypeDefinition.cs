/*
 * Declares a column's CLR type together with a list of type specification values.
 */
using System;
using System.Collections.Generic;

namespace Mivenor.Data.Query
{
    public interface ITypeDefinition
    {
        Type ColumnType { get; }
        List<Object> TypeSpecification { get; }
    }
}
