using Mivenor.Data.Query;

namespace Mivenor.Data.Try
{
    public static class LiteralExtensions
    {
        /// <summary>
        /// Wraps any value, null included, as a literal.
        /// </summary>
        public static Literal Literal(this object value)
        {
            return new Literal(value);
        }
    }
}
