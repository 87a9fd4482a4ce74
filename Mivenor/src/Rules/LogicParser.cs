/*
 * Evaluates small condition expressions in two modes: as true/false comparisons, or as set
 * operations over named lists. Each public Evaluate strips spaces, then repeatedly replaces the
 * innermost bracket group with the text Solve returns for it, so nesting resolves from the inside
 * out, and finally solves what remains. In the boolean mode, Solve turns comparisons into True or
 * False and then combines them, with ++ as and and || as or. In the list modes, operands are keys
 * of the caller's collection, and each combined list is added back into that collection under a
 * generated name. GetConditions works apart from these and only extracts the comparison texts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Mivenor.Rules
{
    /// <summary>
    /// Provides the ability to parse logical conditions.
    /// </summary>
    public class LogicParser
    {
        /// <summary>
        /// Evaluates the specified expression.
        /// </summary>
        /// <param name="Expression">The expression.</param>
        /// <returns><c>true</c> when valid; otherwise <c>false</c></returns>
        public static bool Evaluate(string Expression)
        {
            try
            {
                Expression = Expression.Replace(" ", "");
                // The inner part excludes brackets, so only a group with no nested group can
                // match; letters just before the bracket and a trailing ^ or ! are captured so
                // they can be put back around the result.
                Regex reg = new Regex(@"([a-z]*)\(([^\(\)]+)\)(\^|!?)", RegexOptions.IgnoreCase);
                Match m = reg.Match(Expression);
                while (m.Success)
                {
                    // string.Replace swaps every identical occurrence of the matched text at once,
                    // so a repeated group is solved only once. Example: "(1>2)||(3<4)" becomes
                    // "False||(3<4)", then "False||True".
                    if (m.Groups[3].Value.Length > 0)
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value) + m.Groups[3].Value);
                    else
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value));
                    // The string changed, so matching restarts from its start; the loop ends when
                    // no bracket group is left.
                    m = reg.Match(Expression);
                }
                // bool.Parse accepts only a True or False text, so anything Solve leaves
                // unreduced, such as a bare name with no comparison, throws here.
                return bool.Parse(Solve(Expression));
            }
            catch (Exception)
            {
                // Any failure, including a null expression or a non-numeric side in a numeric
                // comparison, gives false, so false does not tell a false condition from a
                // malformed one.
                return false;
            }
        }

        /// <summary>
        /// Evaluates expressions utilizing array lists.
        /// </summary>
        /// <param name="Expression">The expression.</param>
        /// <param name="listCollection">The list collection.</param>
        /// <returns></returns>
        public static ArrayList Evaluate(string Expression, Hashtable listCollection)
        {
            ArrayList results = new ArrayList();
            try
            {
                Expression = Expression.Replace(" ", "");
                Regex reg = new Regex(@"([a-z]*)\(([^\(\)]+)\)(\^|!?)", RegexOptions.IgnoreCase);
                Match m = reg.Match(Expression);
                while (m.Success)
                {
                    // Each bracket group is replaced by the name of the list it combines to.
                    if (m.Groups[3].Value.Length > 0)
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, listCollection) + m.Groups[3].Value);
                    else
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, listCollection));
                    m = reg.Match(Expression);
                }
                // The last remaining name is looked up; a plain key with no operator returns its
                // own list. A missing key gives null from the Hashtable, which AddRange rejects,
                // so the result is empty.
                results.AddRange((ICollection)(listCollection[Solve(Expression, listCollection)]));
                return results;
            }
            catch (Exception)
            {
                // Failures such as a missing key or a generated name that is already a key end
                // here with an empty list, while lists already added to listCollection stay there.
                return new ArrayList();
            }
        }

        /// <summary>
        /// Evaluates the specified expression.
        /// </summary>
        /// <param name="Expression">The expression.</param>
        /// <param name="listCollection">The list collection.</param>
        /// <returns></returns>
        public static List<Guid> Evaluate(string Expression, Dictionary<string, List<Guid>> listCollection)
        {
            List<Guid> results = new List<Guid>();
            try
            {
                Expression = Expression.Replace(" ", "");
                Regex reg = new Regex(@"([a-z]*)\(([^\(\)]+)\)(\^|!?)", RegexOptions.IgnoreCase);
                Match m = reg.Match(Expression);
                while (m.Success)
                {
                    if (m.Groups[3].Value.Length > 0)
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, listCollection) + m.Groups[3].Value);
                    else
                        Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, listCollection));
                    m = reg.Match(Expression);
                }
                // Same flow as the Hashtable overload, but a missing key makes the Dictionary
                // indexer throw, which also ends in an empty list.
                results.AddRange(listCollection[Solve(Expression, listCollection)]);
                return results;
            }
            catch (Exception)
            {
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Gets the conditions.
        /// </summary>
        /// <param name="Expression">The expression.</param>
        /// <returns></returns>
        public static string[] GetConditions(string Expression)
        {
            // Each match is one comparison: a left side with no operator, bracket or + character,
            // a run of = < > !, and a right side; up to two & or | on either side are consumed but
            // not returned. Example: "(a==1)&&(b>2)" gives "a==1" and "b>2".
            Regex reg = new Regex(@"([\&\|]{0,2})([^\!\=\<\>\&\|\(\)\+]+[" + @"\=\<\>\!]+[^\!\=\<\>\&\|\(\)\+]+)([\&\|]{0,2})");
            MatchCollection ms = reg.Matches(Expression);
            ArrayList Conditions = new ArrayList();
            foreach (Match m in ms)
                Conditions.Add(m.Groups[2].Value.Trim());
            string[] strConditions = new string[Conditions.Count];
            Conditions.CopyTo(strConditions, 0);
            return strConditions;
        }

        /// <summary>
        /// Solves the specified sub expression.
        /// </summary>
        /// <param name="SubExpression">The sub expression.</param>
        /// <param name="listCollection">The list collection.</param>
        /// <returns></returns>
        private static string Solve(string SubExpression, Hashtable listCollection)
        {
            // results is reused across steps and cleared after each copy is stored; temp and
            // candidates are replaced on each and-step.
            ArrayList results = new ArrayList();
            ArrayList temp = new ArrayList();
            ArrayList candidates = new ArrayList();
            string newName = "";
            // The leftmost pair matches first, so chains combine left to right with no precedence:
            // "A||B++C" is (A||B)++C. An operator run other than ++ or || hits no case and stores
            // an empty list.
            Regex reg = new Regex(@"([^\=\<\>\!\+\|]+)([\+\|]+)([^\=\<\>\!\+\|]+)");
            Match m = reg.Match(SubExpression);
            while (m.Success)
            {
                // The name comes from the current entry count, so each step gets the next number;
                // Hashtable.Add throws if that name is already a key, and Evaluate then returns an
                // empty list.
                newName = "Condition" + (listCollection.Count + 1).ToString();
                switch (m.Groups[2].Value)
                {
                    case "++":
                        // And is an intersection: the smaller list is scanned and each item kept
                        // if the larger one contains it, so the order follows the smaller list,
                        // the left one on a tie. Example: A=[1,2,3], B=[2,3,4] keeps [2,3].
                        if (((ICollection)listCollection[m.Groups[1].Value]).Count > ((ICollection)(listCollection[m.Groups[3].Value])).Count)
                        {
                            temp = new ArrayList((ICollection)listCollection[m.Groups[3].Value]);
                            candidates = new ArrayList((ICollection)(listCollection[m.Groups[1].Value]));
                        }
                        else
                        {
                            temp = new ArrayList((ICollection)listCollection[m.Groups[1].Value]);
                            candidates = new ArrayList((ICollection)(listCollection[m.Groups[3].Value]));
                        }
                        for (int i = 0; i < temp.Count; i++)
                            if (candidates.Contains(temp[i])) results.Add(temp[i]);
                        break;
                    case "||":
                        // Each item is added once. The cast needs ArrayList entries, not any
                        // ICollection.
                        foreach (string name in new[] { m.Groups[1].Value, m.Groups[3].Value })
                            foreach (object item in (ArrayList)listCollection[name])
                                if (!results.Contains(item)) results.Add(item);
                        break;
                }
                // ArrayList.Clone makes a shallow copy, so clearing results next leaves the stored
                // list intact.
                listCollection.Add(newName, results.Clone());
                results.Clear();
                // Only the first match is replaced by the new name, so the next pass combines that
                // name with the following operand.
                SubExpression = reg.Replace(SubExpression, newName, 1);
                m = reg.Match(SubExpression);
            }
            // A fully reduced sub-expression comes back as a single key of listCollection.
            return SubExpression;
        }

        /// <summary>
        /// Solves the specified sub expression.
        /// </summary>
        /// <param name="SubExpression">The sub expression.</param>
        /// <param name="listCollection">The list collection.</param>
        /// <returns></returns>
        private static string Solve(string SubExpression, Dictionary<string, List<Guid>> listCollection)
        {
            List<Guid> results = new List<Guid>();
            List<Guid> temp = new List<Guid>();
            List<Guid> candidates = new List<Guid>();
            string newName = "";
            Regex reg = new Regex(@"([^\=\<\>\!\+\|]+)([\+\|]+)([^\=\<\>\!\+\|]+)");
            Match m = reg.Match(SubExpression);
            while (m.Success)
            {
                // Same naming as the Hashtable version; Dictionary.Add also throws on an existing
                // key.
                newName = "Condition" + (listCollection.Count + 1).ToString();
                switch (m.Groups[2].Value)
                {
                    case "++":
                        // Same smaller-list scan as the Hashtable version; List.Contains is
                        // linear, so each and-step costs about the product of both sizes.
                        if (listCollection[m.Groups[1].Value].Count > listCollection[m.Groups[3].Value].Count)
                        {
                            temp = new List<Guid>(listCollection[m.Groups[3].Value]);
                            candidates = new List<Guid>(listCollection[m.Groups[1].Value]);
                        }
                        else
                        {
                            temp = new List<Guid>(listCollection[m.Groups[1].Value]);
                            candidates = new List<Guid>(listCollection[m.Groups[3].Value]);
                        }
                        for (int i = 0; i < temp.Count; i++)
                            if (candidates.Contains(temp[i])) results.Add(temp[i]);
                        break;
                    case "||":
                        foreach (string name in new[] { m.Groups[1].Value, m.Groups[3].Value })
                            foreach (Guid item in listCollection[name])
                                if (!results.Contains(item)) results.Add(item);
                        break;
                }
                // results is cleared next, so what is stored is the value Reflector.Clone returns
                // for it.
                listCollection.Add(newName, Mivenor.Common.Reflection.Reflector.Clone<List<Guid>>(results));
                results.Clear();
                SubExpression = reg.Replace(SubExpression, newName, 1);
                m = reg.Match(SubExpression);
            }
            return SubExpression;
        }

        /// <summary>
        /// Solves the specified sub expression.
        /// </summary>
        /// <param name="SubExpression">The sub expression.</param>
        /// <returns></returns>
        private static string Solve(string SubExpression)
        {
            // Any run of three or more of these operator characters is deleted outright, joining
            // its neighbours: "a===b" becomes "ab".
            Regex reg = new Regex(@"[\=\<\>\!\+\|]{3,}");
            Match m = reg.Match(SubExpression);
            while (m.Success)
            {
                SubExpression = SubExpression.Replace(m.Value, "");
                m = reg.Match(SubExpression);
            }
            // All comparisons are solved, leftmost first, before any ++ or ||, so comparison binds
            // tighter than and/or.
            reg = new Regex(@"([^\=\<\>\!\+\|]+)([\=\<\>\!]+)([^\=\<\>\!\+\|]+)");
            m = reg.Match(SubExpression);
            string val;
            while (m.Success)
            {
                val = "";
                // == and != compare raw text, so "1.0==1" is False; the other four parse both
                // sides as double and throw on non-numbers. Any other operator run, such as a
                // single =, leaves val empty and the comparison is erased.
                switch (m.Groups[2].Value)
                {
                    case "==":
                        val = (m.Groups[1].Value == m.Groups[3].Value) ? "True" : "False";
                        break;
                    case ">":
                        val = (double.Parse(m.Groups[1].Value) > double.Parse(m.Groups[3].Value)) ? "True" : "False";
                        break;
                    case "<":
                        val = (double.Parse(m.Groups[1].Value) < double.Parse(m.Groups[3].Value)) ? "True" : "False";
                        break;
                    case ">=":
                        val = double.Parse(m.Groups[1].Value) >= double.Parse(m.Groups[3].Value) ? "True" : "False";
                        break;
                    case "<=":
                        val = double.Parse(m.Groups[1].Value) <= double.Parse(m.Groups[3].Value) ? "True" : "False";
                        break;
                    case "!=":
                        val = (m.Groups[1].Value != m.Groups[3].Value) ? "True" : "False";
                        break;
                }
                // Replacing only the first match keeps the text in step with m; rematching then
                // finds the next comparison.
                SubExpression = reg.Replace(SubExpression, val, 1);
                m = reg.Match(SubExpression);
            }

            // And/or run left to right with no precedence: "True||False++False" becomes
            // "True++False" and then "False".
            reg = new Regex(@"([^\=\<\>\!\+\|]+)([\+\|]+)([^\=\<\>\!\+\|]+)");
            m = reg.Match(SubExpression);

            while (m.Success)
            {
                val = "";
                switch (m.Groups[2].Value)
                {
                    case "++":
                        // Only the exact text True counts as true; any other operand counts as
                        // false.
                        val = (m.Groups[1].Value == "True" && m.Groups[3].Value == "True") ? "True" : "False";
                        break;
                    case "||":
                        val = (m.Groups[1].Value == "True" || m.Groups[3].Value == "True") ? "True" : "False";
                        break;
                }
                SubExpression = reg.Replace(SubExpression, val, 1);
                m = reg.Match(SubExpression);
            }

            // A fully reduced expression comes back as "True" or "False"; any leftover text makes
            // bool.Parse in Evaluate fail.
            return SubExpression;
        }
    }
}
