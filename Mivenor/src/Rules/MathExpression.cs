/*
 * Evaluates arithmetic expression strings to a Number by rewriting the text step by step with
 * regular expressions. Evaluate strips spaces and replaces each numeric literal with a single
 * alias letter whose value is kept in a dictionary. It then rejoins exponent literals, resolves
 * innermost brackets, and finally resolves the whole expression through the alias-based Solve.
 * Solve reduces powers, then products and quotients, then sums and differences, storing each
 * step's result under a fresh letter. Because of this, the shared dictionary and the alias counter
 * passed by ref must advance together across calls.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Mivenor.Common;

namespace Mivenor.Rules
{
	public class MathExpression
	{
		public MathExpression()
		{ }

		/// <summary>
		/// utility function to determine if a string is numeric
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public static bool IsNumeric(string value)
		{
			// Every literal match is deleted, and the result is true when no ASCII letter remains,
			// so "12abc" gives false while "", "+" and "1+2" give true.
			Regex r = new Regex(@"[-+]?[0-9]*\.?[0-9]+([eE][-+]?[0-9]+)?", RegexOptions.IgnoreCase);
			MatchCollection mc = r.Matches(value);
			foreach (Match m in mc)
			{
				value = value.Replace(m.Value, "");
			}
			Regex r1 = new System.Text.RegularExpressions.Regex("[a-zA-Z]+");
			Match match1 = r1.Match(value);
			if (match1.Success)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Any exception, such as a letter with no alias value, a parse failure or running past the
		/// last alias letter, is caught and turned into 0, so callers see 0 for both errors and a
		/// true zero.
		/// </summary>
		public static Number Evaluate(string Expression)
		{
			// Alias letters skip e and E so an alias is never read as an exponent marker. The 50
			// letters cap the literals plus intermediate results that one expression can create.
			string AliasKey = "abcdfghijklmnopqrstuvwxyzABCDFGHIJKLMNOPQRSTUVWXYZ";
			Dictionary<string, Number> AliasHash = new Dictionary<string, Number>();
			try
			{
				Expression = Expression.Replace(" ", "");
				// Matches one numeric literal, with an optional leading minus at the very start or
				// after an operator or an opening bracket, so "2*-3" and "5-(-2)" hold -3 and -2.
				// Each literal is replaced by one alias letter, one at a time, so that later
				// passes see only letters and operators. For example, "2+3*4" becomes "a+b*c" with
				// a=2, b=3 and c=4.
				Regex r = new Regex(@"(((?<=[+\-\/\*\^\(])[\-])|(\A[\-]?))?[^a-zA-Z\/\*\+\-\^\(\)]+");
				Match m = r.Match(Expression);
				int AliasIndex = 0;

				string _key;

				// Only the first match is replaced on each pass, and the text is rescanned
				// afterwards, since every substitution shifts it.
				while (m.Success)
				{
					_key = AliasKey[AliasIndex].ToString();
					AliasHash[_key] = Number.Parse(m.Value);
					Expression = r.Replace(Expression, _key, 1);
					AliasIndex++;
					m = r.Match(Expression);
				}
				// The literal pass splits a literal such as 1e-5 into "ae-b", because e is not a
				// literal character and a minus after e is not absorbed; this pass rebuilds those
				// literals.
				r = new Regex(@"[eE]");
				if (r.Match(Expression).Success)
				{
					r = new Regex(@"[a-df-zA-DF-Z]+([eE][-+]?[a-df-zA-DF-Z]+)?");
					MatchCollection mc = r.Matches(Expression);
					foreach (Match m1 in mc)
					{
						string Lmatch = m1.Value;
						Regex r1 = new Regex(@"[a-df-zA-DF-Z]");
						Match m2 = r1.Match(m1.Value);
						_key = null;
						// Each alias letter in the run is swapped for its value's text, and the
						// last letter seen receives the reparsed number, so "ae-b" holding 1 and 5
						// is parsed from "1e-5", stored under b, and collapsed to "b".
						while (m2.Success)
						{
							Lmatch = Lmatch.Replace(m2.Value, AliasHash[m2.Value].ToString());
							_key = m2.Value;
							m2 = r1.Match(Lmatch);
						}
						Number n = Number.Parse(Lmatch);
						AliasHash[_key] = n;
						Expression = Expression.Replace(m1.Value, _key);

					}
				}
				// Matches an innermost bracket, whose content holds no brackets, together with any
				// letters directly before it and a following ^ or !. The content is solved to one
				// alias, and the letters and operator are kept around it. Repeating until no match
				// is left unwinds nested brackets from the inside out.
				r = new Regex(@"([a-zA-Z]*)\(([^\(\)]+)\)(\^|!?)", RegexOptions.IgnoreCase);
				m = r.Match(Expression);
				while (m.Success)
				{
					if (m.Groups[3].Value.Length > 0)
					{
						Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, ref AliasIndex, AliasHash) + m.Groups[3].Value);
					}
					else
					{
						Expression = Expression.Replace(m.Value, m.Groups[1].Value + Solve(m.Groups[2].Value, ref AliasIndex, AliasHash));
					}
					m = r.Match(Expression);
				}
				// For "2*(3+4)" the aliases are a=2, b=3 and c=4; the bracket yields d=7, and this
				// call yields f=14 (e is skipped), so "f" is looked up and 14 returned.
				string s = Solve(Expression, ref AliasIndex, AliasHash);
				// An empty leftover, as from an empty expression, yields 0; any other leftover
				// that is not a single alias fails the lookup and falls to the catch.
				if (s == "")
					return 0;
				return AliasHash[s];
			}
			catch (Exception)
			{
				return 0;
			}
		}
		/// <summary>
		/// Reduces a bracket-free alias expression in three passes, each working left to right by
		/// replacing the leftmost pair with a new alias holding its result. As a result, "a^b^c" is
		/// computed as (a^b)^c and "a-b+c" as (a-b)+c.
		/// </summary>
		private static string Solve(string Expression, ref int AliasIndex, Dictionary<string, Number> aliasHash)
		{
			Number lnum = 0;
			Number rnum = 0;
			Number answer = 0;
			// Must match the alphabet in Evaluate, since both index it with the same shared
			// counter.
			string AliasKey = "abcdfghijklmnopqrstuvwxyzABCDFGHIJKLMNOPQRSTUVWXYZ";
			string _key = "";

			// The [\^]+ part lets a run of carets act as one power operator.
			Regex r = new Regex(@"([a-zA-Z])([\^]+)([a-zA-Z])");
			Match m = r.Match(Expression, 0);
			while (m.Success)
			{
				lnum = aliasHash[m.Groups[1].Value];
				rnum = aliasHash[m.Groups[3].Value];
				answer = Math.Pow(lnum, rnum);
				_key = AliasKey[AliasIndex].ToString();
				aliasHash[_key] = answer;
				Expression = r.Replace(Expression, _key, 1);
				m = r.Match(Expression);
				AliasIndex++;
			}

			r = new Regex(@"([a-zA-Z])([\*\/])([a-zA-Z])");
			m = r.Match(Expression, 0);
			while (m.Success)
			{

				switch (m.Groups[2].Value)
				{
					case "*":
						lnum = aliasHash[m.Groups[1].Value];
						rnum = aliasHash[m.Groups[3].Value];
						answer = lnum * rnum;
						_key = AliasKey[AliasIndex].ToString();
						aliasHash[_key] = answer;
						Expression = r.Replace(Expression, _key, 1);
						m = r.Match(Expression);
						AliasIndex++;
						break;
					case "/":
						lnum = aliasHash[m.Groups[1].Value];
						rnum = aliasHash[m.Groups[3].Value];
						answer = lnum / rnum;
						_key = AliasKey[AliasIndex].ToString();
						aliasHash[_key] = answer;
						Expression = r.Replace(Expression, _key, 1);
						m = r.Match(Expression);
						AliasIndex++;
						break;
				}
			}
			// Folds "+-" into "-" because the add and subtract pattern accepts exactly one sign
			// between two letters.
			Expression = Expression.Replace("+-", "-");
			r = new Regex(@"([^\/\*\+\-\^]+)([\+\-]+)$");
			m = r.Match(Expression, 0);
			if (m.Success)
			{
				// A dangling trailing sign gets an alias for 0 appended so the binary pattern can
				// still match it.
				_key = AliasKey[AliasIndex++].ToString();
				aliasHash[_key] = 0;
				Expression = Expression.Replace(m.Value, m.Value + _key);
			}
			r = new Regex(@"([a-zA-Z])([\+\-])([a-zA-Z])");
			m = r.Match(Expression, 0);
			while (m.Success)
			{
				switch (m.Groups[2].Value)
				{
					case "+":
						lnum = aliasHash[m.Groups[1].Value];
						rnum = aliasHash[m.Groups[3].Value];
						answer = lnum + rnum;
						_key = AliasKey[AliasIndex].ToString();
						aliasHash[_key] = answer;
						Expression = r.Replace(Expression, _key, 1);
						m = r.Match(Expression);
						AliasIndex++;
						break;
					case "-":
						lnum = aliasHash[m.Groups[1].Value];
						rnum = aliasHash[m.Groups[3].Value];
						answer = lnum - rnum;
						_key = AliasKey[AliasIndex].ToString();
						aliasHash[_key] = answer;
						Expression = r.Replace(Expression, _key, 1);
						m = r.Match(Expression);
						AliasIndex++;
						break;
				}
			}
			if (Expression.StartsWith("--"))
				Expression = Expression.Substring(2);
			return Expression;
		}

		/// <summary>
		/// Applies the same precedence passes directly to numeric text, parsing operands on every
		/// step and writing results back as text. Operands written like 1e+5 are matched whole so
		/// the exponent's sign is not taken as an operator, and power results use the round-trip
		/// "R" format.
		/// </summary>
		private static string Solve(string Expression)
		{
			Regex r = new Regex(@"((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^]+?!=[eE]))([\^]+)((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^]+?!=[eE]))");
			Match m = r.Match(Expression, 0);
			while (m.Success)
			{
				Expression = r.Replace(Expression, Math.Pow(Number.Parse(m.Groups[1].Value), Number.Parse(m.Groups[3].Value)).ToString("R"), 1);
				m = r.Match(Expression);
			}

			r = new Regex(@"((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^]+))([\*\/]+)((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^eE]+))");
			m = r.Match(Expression, 0);
			while (m.Success)
			{
				Number n;
				switch (m.Groups[2].Value)
				{
					case "*":
						n = Number.Parse(m.Groups[1].Value) * Number.Parse(m.Groups[3].Value);
						if (!(n < 0) && m.Index != 0)
							Expression = Expression.Replace(m.Value, n.ToString());
						else
							Expression = r.Replace(Expression, n.ToString(), 1);
						m = r.Match(Expression);
						break;
					case "/":
						n = Number.Parse(m.Groups[1].Value) / Number.Parse(m.Groups[3].Value);
						if (n < 0 || m.Index != 0)
							Expression = r.Replace(Expression, n.ToString(), 1);
						else
							Expression = r.Replace(Expression, n.ToString(), 1);
						m = r.Match(Expression);
						break;
				}
			}
			Expression = Expression.Replace("+-", "-");
			// A trailing sign with no operand after it gets "0" appended, so the add and subtract
			// pass can still match it.
			r = new Regex(@"([^\/\*\+\-\^]+)([\+\-]+)(?![^\/\*\+\-\^]+)");
			m = r.Match(Expression, 0);
			if (m.Success)
			{
				Expression = Expression.Replace(m.Value, m.Value + "0");
			}
			r = new Regex(@"((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^]))([\+\-]+)((?:[^\/\*\+\-\^]+[eE][\+\-][^\/\*\+\-\^]+)|(?:[^\/\*\+\-\^]))");
			m = r.Match(Expression, 0);
			while (m.Success)
			{
				Number n;
				switch (m.Groups[2].Value)
				{
					case "+":
						n = Number.Parse(m.Groups[1].Value) + Number.Parse(m.Groups[3].Value);
						if (n < 0 || m.Index == 0)
							Expression = r.Replace(Expression, n.ToString(), 1);
						else
							Expression = r.Replace(Expression, n.ToString());
						m = r.Match(Expression);
						break;
					case "-":
						n = Number.Parse(m.Groups[1].Value) - Number.Parse(m.Groups[3].Value);
						if (n < 0 || m.Index != 0)
							Expression = r.Replace(Expression, n.ToString(), 1);
						else
							Expression = r.Replace(Expression, n.ToString(), 1);
						m = r.Match(Expression);
						break;
				}
			}
			if (Expression.StartsWith("--"))
				Expression = Expression.Substring(2);
			return Expression;
		
		}

	}
}
