/*
 * Exercises three rule helpers. LogicParser evaluates comparison rules joined by '++' and '||'
 * with brackets, and also intersects or unites named lists. MathExpression computes arithmetic
 * text. Number holds a numeric value across integer, floating and decimal representations. The
 * facts share no state; one fact switches the thread culture and restores it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mivenor.Common;
using Mivenor.Rules;
using Xunit;

namespace Mivenor.Common.Tests
{
    public class RulesTests
    {
        [Fact]
        public void LogicParserEvaluatesFlatAndBracketedRules()
        {
            // '++' acts as and and '||' as or, with spaces around the operator allowed.
            Assert.True(LogicParser.Evaluate("1<2 ++ 3<4"));
            Assert.False(LogicParser.Evaluate("1<2++3>4"));
            Assert.True(LogicParser.Evaluate("(1<2)"));
            Assert.True(LogicParser.Evaluate("(1<2)||(3>4)"));
            Assert.False(LogicParser.Evaluate("(1<2)++(3>4)"));
            // The bracketed part is true, so the unquoted x==y term does not decide the result.
            Assert.True(LogicParser.Evaluate("((1<2)++(2>=2))||x==y"));
            Assert.True(LogicParser.Evaluate("5>3++15>3"));
            // Expected false. Read left to right, ((true and false) or true or true) and false
            // gives false, whereas and-before-or precedence would give true.
            Assert.False(LogicParser.Evaluate("1<2++3>4||1<2||1<2++3>4"));
            // Text that is not a rule evaluates to false instead of throwing.
            Assert.False(LogicParser.Evaluate("not a rule"));
        }

        [Fact]
        public void LogicParserCombinesNamedListsWithBrackets()
        {
            // Operands name keys in the table: '++' intersects their lists and '||' unites them in
            // first-seen order, so a||b gives 1, 2, 3, 4.
            var table = new Hashtable { { "a", new ArrayList { 1, 2, 3 } }, { "b", new ArrayList { 2, 3, 4 } }, { "c", new ArrayList { 9 } } };
            Assert.Equal(new object[] { 2, 3 }, LogicParser.Evaluate("a++b", table).ToArray());
            Assert.Equal(new object[] { 1, 2, 3, 4 }, LogicParser.Evaluate("a||b", table).ToArray());
            // Read left to right, ((a∩b)∪a∪a)∩b gives {2, 3}, matching the expected result.
            Assert.Equal(new object[] { 2, 3 }, LogicParser.Evaluate("a++b||a||a++b", table).ToArray());
            Assert.Equal(new object[] { 2, 3, 9 }, LogicParser.Evaluate("(a++b)||c", table).ToArray());

            Guid g1 = Guid.NewGuid(), g2 = Guid.NewGuid(), g3 = Guid.NewGuid();
            // The generic overload takes typed lists and returns items of the same type, compared
            // here in order.
            var lists = new Dictionary<string, List<Guid>> { { "a", new List<Guid> { g1, g2 } }, { "b", new List<Guid> { g2, g3 } }, { "c", new List<Guid> { g3 } } };
            Assert.Equal(new[] { g2 }, LogicParser.Evaluate("a++b", lists));
            Assert.Equal(new[] { g1, g2, g3 }, LogicParser.Evaluate("a||b", lists));
            Assert.Equal(new[] { g2 }, LogicParser.Evaluate("a++b||a||a++b", lists));
            Assert.Equal(new[] { g2, g3 }, LogicParser.Evaluate("(a++b)||c", lists));
            // Brackets are evaluated first: a||b gives g1, g2, g3, and c++ that leaves g3.
            Assert.Equal(new[] { g3 }, LogicParser.Evaluate("c++(a||b)", lists));
        }

        [Fact]
        public void LogicParserListsTheConditions()
        {
            // GetConditions splits on '&&' as well as '||', returning the comparison texts in
            // order.
            Assert.Equal(new[] { "a==1", "b<2", "c!=d" }, LogicParser.GetConditions("a==1&&b<2||c!=d"));
        }

        [Fact]
        public async Task MathExpressionEvaluatesBracketsPowersAndScientificNotation()
        {
            Assert.Equal(14, (int) MathExpression.Evaluate("2*(3+4)"));
            // 1+2^(1+3) is 1+16 = 17, so ^ is a power and the bracket is evaluated before it.
            Assert.Equal(17, (int) MathExpression.Evaluate("1+2^(1+3)"));
            Assert.Equal(2.4, (double) MathExpression.Evaluate("(10-4)/2.5"), 6);
            Assert.Equal(300, (double) MathExpression.Evaluate("1.5e2*2"), 6);
            // A minus at the start or directly after an operator or bracket is a sign, not a
            // subtraction.
            Assert.Equal(-6, (int) MathExpression.Evaluate("-2*3"));
            Assert.Equal(-6, (int) MathExpression.Evaluate("2*-3"));
            Assert.Equal(-3, (int) MathExpression.Evaluate("6/(-2)"));
            Assert.Equal(7, (int) MathExpression.Evaluate("5-(-2)"));
            // These three run on worker threads and must finish within five seconds. If any
            // evaluation hangs, WhenAny returns the delay task instead and the Same check fails.
            var runs = Task.WhenAll(new[] { "1-(-2)+3-(-4)", "2**3", "1++2" }.Select(e => Task.Run(() => MathExpression.Evaluate(e))));
            Assert.Same(runs, await Task.WhenAny(runs, Task.Delay(5000)));
            // 1-(-2)+3-(-4) = 10, while the malformed '2**3' and '1++2' are expected to give 0
            // rather than throw.
            Assert.Equal(new[] { 10, 0, 0 }, (await runs).Select(n => (int) n));
            Assert.True(MathExpression.IsNumeric("-1.5e3"));
            Assert.False(MathExpression.IsNumeric("12abc"));
        }

        [Fact]
        public void NumberDoesArithmeticConversionsParsingAndFormatting()
        {
            // Number accepts implicit conversions from the int, double and decimal values used
            // here and gives explicit casts back out.
            Number seven = 7, two = 2;
            Assert.Equal(9, (int) (seven + two));
            Assert.Equal(5L, (long) (seven - two));
            Assert.Equal(14, (int) (seven * two));
            // 7/2 gives 3, because two integer values divide as integers.
            Assert.Equal(3, (int) (seven / two));
            Assert.Equal(3.5, (double) (Number.Parse("7.5") - Number.Parse("4")), 6);
            Assert.Equal("2.25", Number.Parse("2.25").ToString());
            // '12' is expected to parse as short, and '100000' still reads back exactly as a
            // decimal.
            Assert.Equal(typeof(short), Number.Parse("12").ActiveType);
            Assert.Equal(100000m, (decimal) Number.Parse("100000"));
            Assert.True(Number.Parse("0.5").IsDecimal);
            // 0.00005*2 is expected to read back as exactly 0.0001m, so the double input's
            // rounding does not show.
            Assert.Equal(0.0001m, (decimal) ((Number) 0.00005 * 2));
            Assert.Equal(short.MinValue, (short) (Number) (int) short.MinValue);
            // Casting to a narrower type throws InvalidCastException when the value is out of
            // range: -40000 for short, -1e10 for int. short.MinValue itself fits.
            Assert.Throws<InvalidCastException>(() => (short) (Number) (-40000));
            Assert.Throws<InvalidCastException>(() => (int) (Number) (-1e10));
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the comma is the decimal separator, yet 2.5*2 must still give 5, so
            // Number's conversions must not depend on the current culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try { Assert.Equal(5, (int) ((Number) 2.5 * 2)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }

        [Fact]
        public void NumberComparisonAgreesWithTheOperatorsAndSortsAscending()
        {
            // CompareTo, the operators and Equals must agree across representations; for example,
            // an int 5 equals a double 5.0.
            Number five = 5, two = 2;
            Assert.True(five.CompareTo(two) > 0);
            Assert.True(two.CompareTo(five) < 0);
            Assert.True(five > two && two < five && five >= two && two <= five && five >= (Number) 5);
            Assert.False(five < two || two > five);
            Assert.True(five.Equals((Number) 5.0));
            // HashSet lookups also need matching hash codes: a short 5 must be found by a double
            // 5.0, and a float 0.1 by a decimal 0.1m.
            Assert.Contains((Number) 5.0, new HashSet<Number> { (short) 5 });
            Assert.Contains((Number) 0.1m, new HashSet<Number> { 0.1f });
            // 40000 does not fit in a short, so the two parsed values may differ in type and must
            // still compare by value.
            Assert.True((Number) 7.5 > (Number) 7 && Number.Parse("40000") > Number.Parse("7"));

            // Mixed int and double items are sorted ascending by value through CompareTo.
            var list = new List<Number> { 3, 2.5, 2 };
            list.Sort();
            Assert.Equal(new[] { 2, 2.5, 3 }, list.Select(n => (double) n));
        }
    }
}
