/*
 * Defines two enums: comparison kinds from Between to Substring, and the conjunctions None, And
 * and Or that IClause.Conjunction holds.
 */
namespace Mivenor.Data.Query
{
    public enum Comparisons
    {
        Between,
        Equal,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        Like,
        In,
        InFunction,
        NotEqual,
        Substring
    }

    public enum Conjunctions
    {
        None,     
        And,
        Or
    }
}
