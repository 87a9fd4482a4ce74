/*
 * Lists ExactMatch, SingleMatch and AnyMatch as requirements for a regular expression.
 */
namespace Mivenor.Relational.Binding
{
    public enum RegexRequirement
    {
        ExactMatch,
        SingleMatch,
        AnyMatch
    }
}
