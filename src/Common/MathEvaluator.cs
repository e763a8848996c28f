using System;
using System.Data;
using System.Globalization;

namespace InGame.Utils
{
    /// <summary>
    /// Evaluates the content's trigger and condition expressions with the framework's expression
    /// engine (DataTable.Compute): numbers, + - * / %, comparisons (= &lt;&gt; &lt; &gt; &lt;= &gt;=), AND, OR,
    /// NOT and parentheses. A true comparison reads as 1, a false one as 0.
    /// </summary>
    public static class MathEvaluator
    {
        private static readonly DataTable table = new DataTable();

        public static double Evaluate(string expression)
        {
            object value;
            lock (table)
            {
                value = table.Compute(expression, null);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            return value == null || value is DBNull ? 0 : Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
