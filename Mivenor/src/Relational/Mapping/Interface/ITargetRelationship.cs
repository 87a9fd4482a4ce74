/*
 * Declares a relationship between a subject and a relative, each with a name and a Type, plus the
 * relative's property and a Relationship kind. IsInverse compares it against another relationship.
 */
using System;
using Mivenor.Xml;

namespace Mivenor.Relational.Mapping.Interface
{
    public interface ITargetRelationship : ILinqToXml
    {
        bool IsInverse(ITargetRelationship relationship);
        Relationship Relationship { get; set; }
        String Relative { get; set; }
        Type RelativeType { get; set; }
        String RelativeProperty { get; set; }
        String Subject { get; set; }
        Type SubjectType { get; set; }
    }
}
