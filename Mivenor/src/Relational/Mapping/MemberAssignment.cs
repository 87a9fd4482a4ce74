using System;

namespace Mivenor.Relational.Mapping
{
    /// <summary>
    /// Assigns a source field to a member of the target.
    /// </summary>
    [Serializable]
    public class MemberAssignment : Assignment
    {
        public MemberAssignment()
        {
        }

        public MemberAssignment(string sourceEntity, string targetEntity) : base(sourceEntity, targetEntity)
        {
        }
    }
}
