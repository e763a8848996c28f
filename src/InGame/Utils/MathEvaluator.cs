/*
 * Turns an expression string into a double by recursive descent over the text with its spaces
 * removed, sharing one position that each level advances by reference. Evaluate starts at Or, the
 * loosest level, which calls And, then Compare, Sum, Product and Unary in turn. Unary reads
 * numbers, signs, negation and parentheses, and for a parenthesis it returns to Or. Each level
 * loops left to right. Logic and comparison results are 1 or 0, so they can feed arithmetic again.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace InGame.Utils
{
    /// <summary>
    /// Evaluates the numeric expressions that content conditions and automatic power triggers are
    /// written in, once their names have been replaced by numbers: + - * /, the binary $min and
    /// $max, %, comparisons (&lt; &lt;= &gt; &gt;= == != &lt;&gt; and a single =) and ! &amp;&amp; || (or
    /// NOT AND OR) giving 1 or 0, and parentheses. Spaces are ignored; a malformed expression throws
    /// FormatException.
    /// </summary>
    public static class MathEvaluator
    {
        public static double Evaluate(string expression)
        {
            int pos = 0;
            string s = expression.Replace(" ", string.Empty);
            double value = Or(s, ref pos);
            // The whole text must be used up: "1)" parses 1, stops before the ')' and throws here.
            if (pos != s.Length)
                throw new FormatException("Unexpected '" + s.Substring(pos) + "' in " + expression);
            return value;
        }

        static bool Take(string s, ref int pos, string token)
        {
            // Case is ignored, so "or", "And" and "not" work like "OR", "AND" and "NOT"; pos moves
            // only on a match.
            if (string.Compare(s, pos, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;
            pos += token.Length;
            return true;
        }

        static double Bool(bool b) { return b ? 1 : 0; }

        static double Or(string s, ref int pos)
        {
            double v = And(s, ref pos);
            // Any nonzero value counts as true, and both sides are always evaluated: "2||0" gives
            // 1, "0OR0" gives 0.
            while (Take(s, ref pos, "||") || Take(s, ref pos, "OR")) { double r = And(s, ref pos); v = Bool(v != 0 || r != 0); }
            return v;
        }

        static double And(string s, ref int pos)
        {
            double v = Compare(s, ref pos);
            while (Take(s, ref pos, "&&") || Take(s, ref pos, "AND")) { double r = Compare(s, ref pos); v = Bool(v != 0 && r != 0); }
            return v;
        }

        static double Compare(string s, ref int pos)
        {
            double v = Sum(s, ref pos);
            while (true)
            {
                // Two-character operators are tried before ">", "<" and "=", so ">=" is not split.
                // Comparisons chain left to right: "3>2>1" is (3>2)=1, then 1>1, giving 0.
                if (Take(s, ref pos, ">=")) v = Bool(v >= Sum(s, ref pos));
                else if (Take(s, ref pos, "<=")) v = Bool(v <= Sum(s, ref pos));
                else if (Take(s, ref pos, "==")) v = Bool(v == Sum(s, ref pos));
                else if (Take(s, ref pos, "!=") || Take(s, ref pos, "<>")) v = Bool(v != Sum(s, ref pos));
                else if (Take(s, ref pos, ">")) v = Bool(v > Sum(s, ref pos));
                else if (Take(s, ref pos, "<")) v = Bool(v < Sum(s, ref pos));
                else if (Take(s, ref pos, "=")) v = Bool(v == Sum(s, ref pos));
                else return v;
            }
        }

        static double Sum(string s, ref int pos)
        {
            double v = Product(s, ref pos);
            while (true)
            {
                // A sign after an operator is left to Unary, so "2-3" subtracts here while "2*-3"
                // reaches Unary with its sign.
                if (Take(s, ref pos, "+")) v += Product(s, ref pos);
                else if (Take(s, ref pos, "-")) v -= Product(s, ref pos);
                else return v;
            }
        }

        static double Product(string s, ref int pos)
        {
            double v = Unary(s, ref pos);
            while (true)
            {
                // Division by zero follows double rules, so "5/0" gives infinity rather than an
                // exception.
                if (Take(s, ref pos, "*")) v *= Unary(s, ref pos);
                else if (Take(s, ref pos, "/")) v /= Unary(s, ref pos);
                else if (Take(s, ref pos, "%")) v %= Unary(s, ref pos);
                else if (Take(s, ref pos, "$min")) v = Math.Min(v, Unary(s, ref pos));
                else if (Take(s, ref pos, "$max")) v = Math.Max(v, Unary(s, ref pos));
                else return v;
            }
        }

        static double Unary(string s, ref int pos)
        {
            // Signs and negation recurse, so "--2" is 2 and "!!5" is 1; a sign binds tighter than
            // *, so "-2*3" is -6.
            if (Take(s, ref pos, "-")) return -Unary(s, ref pos);
            if (Take(s, ref pos, "+")) return Unary(s, ref pos);
            if (Take(s, ref pos, "!") || Take(s, ref pos, "NOT")) return Bool(Unary(s, ref pos) == 0);
            if (Take(s, ref pos, "("))
            {
                double v = Or(s, ref pos);
                if (!Take(s, ref pos, ")"))
                    throw new FormatException("Missing ')' in " + s);
                return v;
            }
            // A number may carry an exponent, as a float's text does when it is tiny ("5.2928925E-05").
            Match number = Regex.Match(s.Substring(pos), @"^[\d.]+(E[-+]?\d+)?", RegexOptions.IgnoreCase);
            if (!number.Success)
                throw new FormatException("Number expected at '" + s.Substring(pos) + "' in " + s);
            pos += number.Length;
            // Invariant culture keeps '.' as the decimal point whatever the device locale.
            return double.Parse(number.Value, CultureInfo.InvariantCulture);
        }
    }
}
