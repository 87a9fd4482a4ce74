using System;
using Mivenor.Xml;

namespace Mivenor.Data.Query
{
    /// <summary>
    /// Each method turns a partial criterion into a finished operator. Only Conjunction and Field
    /// are copied from it, and the criterion itself is left unchanged.
    /// </summary>
    [Serializable]
    public static class CriterionExtenders
    {
        #region Between
        /// <summary>
        /// Gets the finalized representation of the criterion as a Between operator.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="lowerLimit">The lower limit the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Between Between(this Criterion criterion, IQueryObject lowerLimit)
        {
            // Only the lower limit is set here. The Between returned has no other limit assigned
            // by this method.
            return new Between { Conjunction = criterion.Conjunction, Field = criterion.Field, Lower = lowerLimit };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a Between operator.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="lowerLimit">The lower limit the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Between Between(this Criterion criterion, Literal lowerLimit)
        {
            // A Literal argument is stored as given. It is not wrapped in another Literal.
            return new Between { Conjunction = criterion.Conjunction, Field = criterion.Field, Lower = lowerLimit };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a Between operator.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="lowerLimit">The lower limit the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Between Between<T>(this Criterion<T> criterion, IQueryObject lowerLimit)
        {
            // The generic criterion accepts any query object as the lower limit, for example a
            // column or subquery, not only a value of T.
            return new Between { Conjunction = criterion.Conjunction, Field = criterion.Field, Lower = lowerLimit };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a Between operator.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="lowerLimit">The lower limit the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Between Between<T>(this Criterion<T> criterion, T lowerLimit)
        {
            // A raw value of T is wrapped in a new Literal. For example, Between(5) stores
            // Literal(5) as Lower.
            return new Between { Conjunction = criterion.Conjunction, Field = criterion.Field, Lower = new Literal(lowerLimit) };
        }
        #endregion
        
        #region Equality
        /// <summary>
        /// Gets the finalized representation of the criterion as an Equal operator.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Equal EqualTo(this Criterion criterion, IQueryObject value)
        {
            // The value is stored as the right-hand side of the equality without conversion.
            return new Equal { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as an Equal operator.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Equal EqualTo(this Criterion criterion, Literal value)
        {
            // A Literal argument is kept as is, so the same instance ends up in To.
            return new Equal { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as an Equal operator.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Equal EqualTo<T>(this Criterion<T> criterion, IQueryObject value)
        {
            // This lets a typed criterion be compared with another query object, not only with a T
            // value.
            return new Equal { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as an Equal operator.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Equal EqualTo<T>(this Criterion<T> criterion, T value)
        {
            // A plain T value becomes a Literal, so EqualTo(3) yields To = Literal(3).
            return new Equal { Conjunction = criterion.Conjunction, Field = criterion.Field, To = new Literal(value) };
        } 
        #endregion

        #region Comparison
        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Greater GreaterThan(this Criterion criterion, IQueryObject value)
        {
            // Than holds the right-hand operand, so the result reads as Field > value.
            return new Greater { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Greater GreaterThan(this Criterion criterion, Literal value)
        {
            return new Greater { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Greater GreaterThan<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new Greater { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Greater GreaterThan<T>(this Criterion<T> criterion, T value)
        {
            // A plain T value is wrapped in a Literal before it is stored in Than.
            return new Greater { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = new Literal(value) };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than or equal to.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static GreaterOrEqual GreaterOrEqualThan(this Criterion criterion, IQueryObject value)
        {
            // This is the same shape as Greater, with Field >= value semantics carried by the
            // type.
            return new GreaterOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than or equal to.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static GreaterOrEqual GreaterOrEqualThan(this Criterion criterion, Literal value)
        {
            return new GreaterOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than or equal to.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static GreaterOrEqual GreaterOrEqualThan<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new GreaterOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Greater than or equal to.
        /// </summary>
        /// <typeparam name="T">The criterion's type</typeparam>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static GreaterOrEqual GreaterOrEqualThan<T>(this Criterion<T> criterion, T value)
        {
            // A plain T value is wrapped in a Literal before it is stored in Than.
            return new GreaterOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = new Literal(value) };
        }


        /// <summary>
        /// Than holds the right-hand operand, so the result reads as Field &lt; value.
        /// </summary>
        public static Less LessThan(this Criterion criterion, IQueryObject value)
        {
            return new Less { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        public static Less LessThan(this Criterion criterion, Literal value)
        {
            return new Less { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        public static Less LessThan<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new Less { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// A plain T value is wrapped in a Literal before it is stored.
        /// </summary>
        public static Less LessThan<T>(this Criterion<T> criterion, T value)
        {
            return new Less { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = new Literal(value) };
        }

        /// <summary>
        /// Than holds the right-hand operand, so the result reads as Field &lt;= value.
        /// </summary>
        public static LessOrEqual LessOrEqualThan(this Criterion criterion, IQueryObject value)
        {
            return new LessOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        public static LessOrEqual LessOrEqualThan(this Criterion criterion, Literal value)
        {
            return new LessOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        public static LessOrEqual LessOrEqualThan<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new LessOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = value };
        }

        /// <summary>
        /// A plain T value is wrapped in a Literal before it is stored.
        /// </summary>
        public static LessOrEqual LessOrEqualThan<T>(this Criterion<T> criterion, T value)
        {
            return new LessOrEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, Than = new Literal(value) };
        } 
        #endregion

        #region Pattern Match
        /// <summary>
        /// Gets the finalized representation of the criterion as a comparison of Like.
        /// </summary>
        /// <param name="criterion">The criterion in partial state.</param>
        /// <param name="value">The value the criterion will evaluate against.</param>
        /// <returns></returns>
        public static Like Like(this Criterion criterion, IQueryObject value)
        {
            // Pattern holds the match expression. It is stored without any escaping or wildcard
            // handling here.
            return new Like { Conjunction = criterion.Conjunction, Field = criterion.Field, Pattern = value };
        }

        public static Like Like(this Criterion criterion, Literal value)
        {
            return new Like { Conjunction = criterion.Conjunction, Field = criterion.Field, Pattern = value };
        }

        public static Like Like<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new Like { Conjunction = criterion.Conjunction, Field = criterion.Field, Pattern = value };
        }

        public static Like Like<T>(this Criterion<T> criterion, T value)
        {
            // A typed value, usually a pattern string, is wrapped in a Literal.
            return new Like { Conjunction = criterion.Conjunction, Field = criterion.Field, Pattern = new Literal(value) };
        }

        /// <summary>
        /// In exists only for the non-generic criterion. Values is a single query object, such as a
        /// list or subquery.
        /// </summary>
        public static In In(this Criterion criterion, IQueryObject value)
        {
            return new In { Conjunction = criterion.Conjunction, Field = criterion.Field, Values = value };
        }

        public static In In(this Criterion criterion, Literal value)
        {
            return new In { Conjunction = criterion.Conjunction, Field = criterion.Field, Values = value };
        }
        #endregion

        #region Non-Equality
        /// <summary>
        /// To holds the right-hand operand, so the result reads as Field &lt;&gt; value.
        /// </summary>
        public static NotEqual NotEqualTo(this Criterion criterion, IQueryObject value)
        {
            return new NotEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        public static NotEqual NotEqualTo(this Criterion criterion, Literal value)
        {
            return new NotEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        public static NotEqual NotEqualTo<T>(this Criterion<T> criterion, IQueryObject value)
        {
            return new NotEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, To = value };
        }

        public static NotEqual NotEqualTo<T>(this Criterion<T> criterion, T value)
        {
            // A plain T value is wrapped in a Literal before it is stored.
            return new NotEqual { Conjunction = criterion.Conjunction, Field = criterion.Field, To = new Literal(value) };
        }
        #endregion
    }
}
