/*
 * Declares an object Instance with its InstanceType, a Guid PersistenceTicket, and relatives each
 * paired with an ITargetRelationship. GetRelativeTicket returns a Guid for a relative type and a
 * foreign-key property name.
 */
using System;
using System.Collections.Generic;
using Mivenor.Common;
using Mivenor.Relational.Mapping.Interface;
using Mivenor.Relational.State;

namespace Mivenor.Relational.Repository
{
    public interface IPersistable : IPersistenceState
    {
        Object Instance { get; set; }
        Type InstanceType { get; }
        Guid PersistenceTicket { get; }
        List<Mivenor.Common.Tuple<ITargetRelationship, IPersistable>> Relatives { get; }
        Guid GetRelativeTicket(Type relativeType, String foreignKeyProperty);
    }
}
