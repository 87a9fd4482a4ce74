/*
 * Declares an entity and field pair with a primary-key flag.
 */
using System;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface IAssignmentPoint 
    {
        String Entity { get; set; }
        String Field { get; set; }
        bool PrimaryKey { get; set; }
    }  
}
