/*
 * Declares one method that picks a Type for a given IRecord.
 */
using System;
using Mivenor.Relational.Record;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface IDiscriminate
    {
        Type GetAppropriateType(IRecord record);
    }
}
