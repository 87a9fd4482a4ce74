using System;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;

namespace Mivenor.Extensions 
{
    /// <summary>
    /// A set of utility extensions.
    /// </summary>
    public static class UtilityExtensions
    {
        /// <summary>
        /// Determines if a <see cref = "System.IComparable" /> is between a lower and upper bound.
        /// </summary>
        /// <typeparam name="T">The type of the objects being compared.</typeparam>
        /// <param name = "value">The value to compare.</param>
        /// <param name = "lower">The lower bound.</param>
        /// <param name = "upper">The upper bound.</param>
        /// <returns>true if value is greater than or equal to lower bound and less then or equal upper bound.</returns>
        public static bool IsBetween<T>(this T value, T lower, T upper)
          where T : IComparable<T>
        {
            // Both bounds are inclusive. For example, 5.IsBetween(1, 5) and 1.IsBetween(1, 5) are
            // true, but 6.IsBetween(1, 5) is false.
            return (value.CompareTo(lower) >= 0 && !(value.CompareTo(upper) > 0));
        }
        /// <summary>
        /// Get a clean assemblyName
        /// </summary>
        /// <param name = "type">The type to process</param>
        /// <returns>A string qualifying the Namespace and assemblyName with clean naming.</returns>
        public static string GetCleanAssemblyQualifiedTypeName(this Type type)
        {
            // Uses the short assembly name without version, culture or key, so typeof(string)
            // gives "System.String, mscorlib".
            return string.Format("{0}, {1}", type.FullName, type.Assembly.GetName().Name);
        }
        
         public static IEnumerable<string> GetPropertyPath(this MemberExpression memberExpression)
        {
            // Recurses into the inner member first, so x => x.A.B yields "A" and then "B". The
            // recursion stops at any non-member expression, such as the lambda parameter.
            if (memberExpression.Expression !=null && memberExpression.Expression is MemberExpression)
                foreach (var nextProperty in (memberExpression.Expression as MemberExpression).GetPropertyPath())
                    yield return nextProperty;

            yield return  memberExpression.Member.Name;
        }
    }
  
}
