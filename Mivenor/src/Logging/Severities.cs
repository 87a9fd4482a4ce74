/*
 * Ranks severities from Low at 1 to Critical at 4, so severity < ErrorLevel compares them by rank.
 */
namespace Mivenor.Logging
{
    public enum Severities
    {
        Low = 1,
        Moderate,
        High,
        Critical
    }
}
