using System;
using System.Collections;
using System.Globalization;

namespace MASPware
{
    /// <summary>
    /// Computes a registration code from a name and a postfix (RPN) template. The template is
    /// evaluated once per character of the name: "c" is the character's code, "i" its zero-based
    /// position and "key" the value computed for the previous character (0 before the first).
    /// The code is the value left for the last character, in decimal.
    /// </summary>
    public class RPNCodeEvaluator
    {
        /// <summary>
        /// Throws on an empty name, an unknown token or a stack that does not end with exactly one
        /// value. Arithmetic is 64-bit and wraps on overflow.
        /// </summary>
        public static string CalculateCode(string name, string rpn)
        {
            if (name == null || name.Length == 0)
                throw new ArgumentException("name");

            string[] tokens = rpn.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            long key = 0;
            for (int i = 0; i < name.Length; i++)
                key = Evaluate(tokens, name[i], i, key);

            return key.ToString(CultureInfo.InvariantCulture);
        }

        private static long Evaluate(string[] tokens, long c, long i, long key)
        {
            Stack stack = new Stack();
            foreach (string token in tokens)
            {
                long number;
                switch (token)
                {
                    case "c":
                        stack.Push(c);
                        break;
                    case "i":
                        stack.Push(i);
                        break;
                    case "key":
                        stack.Push(key);
                        break;
                    case "+":
                    case "-":
                    case "*":
                        if (stack.Count < 2)
                            throw new FormatException("Stack underflow at '" + token + "'");
                        long b = (long)stack.Pop();
                        long a = (long)stack.Pop();
                        unchecked
                        {
                            if (token == "+") stack.Push(a + b);
                            else if (token == "-") stack.Push(a - b);
                            else stack.Push(a * b);
                        }
                        break;
                    default:
                        if (!long.TryParse(token, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out number))
                            throw new FormatException("Unknown token '" + token + "'");
                        stack.Push(number);
                        break;
                }
            }
            if (stack.Count != 1)
                throw new FormatException("The template leaves " + stack.Count + " values");
            return (long)stack.Pop();
        }
    }
}
