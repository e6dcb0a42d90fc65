// Stand-in for the ExpressionEvaluator library (no registry here serves it): CompiledExpression, which evaluates a
// C#-like expression over objects registered under names, handing on to CodingSeb.ExpressionEvaluator.
// Text literals are written in single quotes ('a\'b'), as the callers write them.
using System.Collections.Generic;
using System.Text;

namespace ExpressionEvaluator
{
    public class CompiledExpression
    {
        private readonly CodingSeb.ExpressionEvaluator.ExpressionEvaluator evaluator = new CodingSeb.ExpressionEvaluator.ExpressionEvaluator();
        private readonly List<string> defaultNamespaces;

        public CompiledExpression()
        {
            // Until RegisterDefaultTypes, only the registered objects can be reached.
            defaultNamespaces = new List<string>(evaluator.Namespaces);
            evaluator.Namespaces.Clear();
        }

        public string StringToParse { get; set; }

        /// <summary>Makes <paramref name="value"/> reachable in the expression as <paramref name="key"/>.</summary>
        public void RegisterType(string key, object value)
        {
            evaluator.Variables[key] = value;
        }

        /// <summary>Makes the framework's common types (DateTime, Math, Convert, String, ...) reachable.</summary>
        public void RegisterDefaultTypes()
        {
            foreach (string name in defaultNamespaces)
                if (!evaluator.Namespaces.Contains(name))
                    evaluator.Namespaces.Add(name);
        }

        public object Eval()
        {
            return evaluator.Evaluate(DoubleQuoted(StringToParse));
        }

        /// <summary>Rewrites each 'text' literal as "text", so that the evaluator reads it as a string.</summary>
        private static string DoubleQuoted(string expression)
        {
            var result = new StringBuilder();
            for (int i = 0; i < expression.Length; i++)
            {
                char c = expression[i];
                if (c == '"')
                {
                    int end = i + 1;
                    while (end < expression.Length && expression[end] != '"')
                        end += expression[end] == '\\' ? 2 : 1;
                    result.Append(expression, i, System.Math.Min(end + 1, expression.Length) - i);
                    i = end;
                }
                else if (c == '\'')
                {
                    result.Append('"');
                    for (i++; i < expression.Length && expression[i] != '\''; i++)
                    {
                        if (expression[i] == '\\' && i + 1 < expression.Length)
                        {
                            char next = expression[++i];
                            result.Append(next == '\'' ? "'" : next == '"' ? "\\\"" : "\\" + next);
                        }
                        else
                            result.Append(expression[i] == '"' ? "\\\"" : expression[i].ToString());
                    }
                    result.Append('"');
                }
                else
                    result.Append(c);
            }
            return result.ToString();
        }
    }
}
