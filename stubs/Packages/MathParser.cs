// Stand-in for the Mathos.Parser package: evaluates an arithmetic expression such as "2*12+3" by handing it
// to System.Data's expression evaluator.
using System;
using System.Data;
using System.Globalization;

namespace Mathos.Parser
{
    public class MathParser
    {
        public double Parse(string expression)
        {
            using (var table = new DataTable())
                return Convert.ToDouble(table.Compute(expression, null), CultureInfo.InvariantCulture);
        }
    }
}
