using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Utils
{
    /// <summary>
    /// Formula engine of the report checks. A condition is an Excel formula in R1C1 form, for
    /// example "RC&lt;&gt;RC[1]+RC[2]" or "R[-1]C&gt;RC*2": Separate splits it into tokens,
    /// ConvertToPostfixNotation orders them in reverse Polish notation, the callers put the values
    /// of the referenced cells in place of the references, and Result evaluates the tokens.
    /// </summary>
    public static class PostfixNotationExpression
    {
        /// <summary>
        /// Brackets and operators. Every other token is an operand: a number, a "text" in quotes,
        /// a cell value or a cell reference.
        /// </summary>
        public static readonly string[] standart_operators = { "(", ")", "+", "-", "*", "/", "^", "&", "=", "<>", "<", ">", "<=", ">=" };

        // Marks a unary minus on the operator stack; it leaves the stack as "0 x -".
        private const string Negation = "neg";

        private static readonly Regex Reference = new Regex(@"^R(\[[@-]?\d+\]|\d+)?C(\[[@-]?\d+\]|\d+)?$", RegexOptions.Compiled);

        /// <summary>
        /// Splits a formula into operands and operators, in their written order. A leading "=" is
        /// dropped, spaces separate nothing, and a bracketed offset stays in its reference, so
        /// "R[-1]C-RC" gives "R[-1]C", "-", "RC".
        /// </summary>
        public static List<string> Separate(string expression)
        {
            var result = new List<string>();
            string s = (expression ?? "").Trim();
            if (s.StartsWith("=")) s = s.Substring(1);
            int pos = 0;
            while (pos < s.Length)
            {
                char c = s[pos];
                if (char.IsWhiteSpace(c))
                {
                    pos++;
                    continue;
                }
                if (c == '"')
                {
                    // A text in quotes, where "" stands for one quote.
                    int end = pos + 1;
                    while (end < s.Length && (s[end] != '"' || (end + 1 < s.Length && s[end + 1] == '"')))
                        end += s[end] == '"' ? 2 : 1;
                    end = Math.Min(end + 1, s.Length);
                    result.Add(s.Substring(pos, end - pos));
                    pos = end;
                    continue;
                }
                if (pos + 1 < s.Length && standart_operators.Contains(s.Substring(pos, 2)))
                {
                    result.Add(s.Substring(pos, 2));
                    pos += 2;
                    continue;
                }
                if (standart_operators.Contains(c.ToString()))
                {
                    result.Add(c.ToString());
                    pos++;
                    continue;
                }
                int start = pos;
                while (pos < s.Length && !char.IsWhiteSpace(s[pos]) && s[pos] != '"' && !standart_operators.Contains(s[pos].ToString()))
                {
                    if (s[pos] == '[')
                    {
                        int close = s.IndexOf(']', pos);
                        pos = close < 0 ? s.Length : close + 1;
                    }
                    else pos++;
                }
                result.Add(s.Substring(start, pos - start));
            }
            return result;
        }

        /// <summary>
        /// The formula in postfix notation: "RC&gt;R[-1]C+1" gives "RC", "R[-1]C", "1", "+", "&gt;".
        /// Precedence follows Excel: negation, "^", "*" and "/", "+" and "-", "&amp;", then the
        /// comparisons; operators of one level are taken from left to right. A unary minus comes
        /// out as "0", operand, "-".
        /// </summary>
        public static string[] ConvertToPostfixNotation(string expression)
        {
            var output = new List<string>();
            var stack = new Stack<string>();
            string previous = null;
            foreach (string token in Separate(expression))
            {
                bool isOperator = standart_operators.Contains(token);
                bool afterOperand = previous != null && (previous == ")" || !standart_operators.Contains(previous));
                if (!isOperator)
                    output.Add(token);
                else if (token == "(")
                    stack.Push(token);
                else if (token == ")")
                {
                    while (stack.Count > 0 && stack.Peek() != "(")
                        output.Add(Pop(stack));
                    if (stack.Count > 0) stack.Pop();
                }
                else if ((token == "-" || token == "+") && !afterOperand)
                {
                    // A sign before an operand: "+" changes nothing, "-" subtracts from zero.
                    if (token == "-")
                    {
                        output.Add("0");
                        stack.Push(Negation);
                    }
                }
                else
                {
                    while (stack.Count > 0 && stack.Peek() != "(" && GetPriority(stack.Peek()) >= GetPriority(token))
                        output.Add(Pop(stack));
                    stack.Push(token);
                }
                previous = token;
            }
            while (stack.Count > 0)
            {
                string top = Pop(stack);
                if (top != "(") output.Add(top);
            }
            return output.ToArray();
        }

        /// <summary>
        /// Evaluates a formula in postfix notation whose cell references have been replaced by the
        /// cells' values. Gives a bool for a comparison and a decimal for arithmetic. Numbers may
        /// be written with "." or "," and with spaces; an empty value and a reference left in
        /// place (no such cell) count as 0 in arithmetic and as "" beside a text. As in Excel, a
        /// formula that cannot be evaluated (division by zero, a text in arithmetic, a broken
        /// formula) does not hold: the result is then false.
        /// </summary>
        public static object Result(string[] postfix)
        {
            try
            {
                var stack = new Stack<object>();
                foreach (string token in postfix)
                {
                    if (!standart_operators.Contains(token))
                    {
                        stack.Push(token);
                        continue;
                    }
                    object b = stack.Pop(), a = stack.Pop();
                    switch (token)
                    {
                        case "+": stack.Push(ToNumber(a) + ToNumber(b)); break;
                        case "-": stack.Push(ToNumber(a) - ToNumber(b)); break;
                        case "*": stack.Push(ToNumber(a) * ToNumber(b)); break;
                        case "/": stack.Push(ToNumber(a) / ToNumber(b)); break;
                        case "^": stack.Push((decimal)Math.Pow((double)ToNumber(a), (double)ToNumber(b))); break;
                        case "&": stack.Push("\"" + (ToText(a) + ToText(b)).Replace("\"", "\"\"") + "\""); break;
                        default: stack.Push(Compare(token, a, b)); break;
                    }
                }
                object result = stack.Single();
                return result is bool ? result : (object)ToNumber(result);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static string Pop(Stack<string> stack)
        {
            string token = stack.Pop();
            return token == Negation ? "-" : token;
        }

        private static int GetPriority(string op)
        {
            switch (op)
            {
                case Negation: return 5;
                case "^": return 4;
                case "*":
                case "/": return 3;
                case "+":
                case "-": return 2;
                case "&": return 1;
                default: return 0;
            }
        }

        private static bool Compare(string op, object a, object b)
        {
            decimal x, y;
            int order;
            if (TryNumber(a, ToText(b), out x) && TryNumber(b, ToText(a), out y))
                order = x.CompareTo(y);
            else
                order = string.Compare(ToText(a), ToText(b), StringComparison.OrdinalIgnoreCase);
            switch (op)
            {
                case "=": return order == 0;
                case "<>": return order != 0;
                case "<": return order < 0;
                case ">": return order > 0;
                case "<=": return order <= 0;
                default: return order >= 0;
            }
        }

        /// <summary>
        /// The number an operand stands for. An empty operand is 0 unless it is compared with a
        /// text (other): empty equals both 0 and "".
        /// </summary>
        private static bool TryNumber(object value, string other, out decimal number)
        {
            number = 0;
            if (value is decimal)
            {
                number = (decimal)value;
                return true;
            }
            if (value is bool)
            {
                number = (bool)value ? 1 : 0;
                return true;
            }
            string s = value as string;
            if (s.StartsWith("\"")) return false;
            if (ToText(value).Length == 0)
                return other.Length == 0 || TryNumber(other, "0", out _);
            s = new string(s.Where(ch => !char.IsWhiteSpace(ch)).ToArray()).Replace(',', '.');
            return decimal.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private static decimal ToNumber(object value)
        {
            decimal number;
            if (!TryNumber(value, "", out number))
                throw new FormatException(string.Format("Not a number: {0}", value));
            return number;
        }

        private static string ToText(object value)
        {
            string s = value as string;
            if (s == null) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (s.Length >= 2 && s.StartsWith("\"") && s.EndsWith("\""))
                return s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
            return Reference.IsMatch(s) ? "" : s.Trim();
        }
    }
}
