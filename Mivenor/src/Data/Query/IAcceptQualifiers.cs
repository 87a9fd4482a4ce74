/*
 * Declares a read-only QueryList of qualifiers.
 */
namespace Mivenor.Data.Query
{
    public interface IAcceptQualifiers
    {
        QueryList Qualifiers { get; }
    }
}
