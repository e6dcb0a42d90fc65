// Stand-in for the ExpressionEvaluator library, which no package registry here serves: CompiledExpression
// evaluates a C#-like expression over the objects registered by name (workflow conditions and actions):
// literals ('text' or "text", numbers, true, false, null), members, method calls, indexers, ! - * / % + -
// < > <= >= == != && || ?: and assignment to a member ("poz.Stav = 'o'").
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace ExpressionEvaluator
{
    public class CompiledExpression
    {
        private readonly Dictionary<string, object> _types = new Dictionary<string, object>();
        private List<string> _tokens;
        private int _pos;

        public string StringToParse { get; set; }

        public void RegisterType(string name, object value)
        {
            _types[name] = value;
        }

        /// <summary>
        /// Registers the static types an expression may name: Math, Convert, DateTime, String, string.
        /// </summary>
        public void RegisterDefaultTypes()
        {
            foreach (Type t in new[] { typeof(Math), typeof(Convert), typeof(DateTime), typeof(string), typeof(decimal), typeof(int) })
                if (!_types.ContainsKey(t.Name)) _types[t.Name] = t;
            if (!_types.ContainsKey("string")) _types["string"] = typeof(string);
        }

        public object Eval()
        {
            _tokens = Tokenize(StringToParse ?? "");
            _pos = 0;
            Node node = ParseAssign();
            if (_pos < _tokens.Count) throw new FormatException("Unexpected '" + _tokens[_pos] + "' in expression: " + StringToParse);
            return node.Get();
        }

        #region tokens
        private static List<string> Tokenize(string s)
        {
            var list = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '\'' || c == '"')
                {
                    var sb = new StringBuilder("\"");
                    i++;
                    while (i < s.Length && s[i] != c)
                    {
                        if (s[i] == '\\' && i + 1 < s.Length) i++;
                        sb.Append(s[i++]);
                    }
                    if (i >= s.Length) throw new FormatException("Unterminated string in expression: " + s);
                    i++;
                    list.Add(sb.ToString());
                    continue;
                }
                if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && "mMdDfFlL".IndexOf(s[i]) >= 0) i++;
                    list.Add(s.Substring(start, i - start));
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    list.Add(s.Substring(start, i - start));
                    continue;
                }
                string two = i + 1 < s.Length ? s.Substring(i, 2) : null;
                if (two == "==" || two == "!=" || two == "<=" || two == ">=" || two == "&&" || two == "||")
                {
                    list.Add(two);
                    i += 2;
                    continue;
                }
                if ("+-*/%<>!=()[].,?:".IndexOf(c) < 0) throw new FormatException("Unexpected '" + c + "' in expression: " + s);
                list.Add(c.ToString());
                i++;
            }
            return list;
        }

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

        private bool Accept(string token)
        {
            if (Peek != token) return false;
            _pos++;
            return true;
        }

        private void Expect(string token)
        {
            if (!Accept(token)) throw new FormatException("'" + token + "' expected in expression: " + StringToParse);
        }
        #endregion

        #region parser
        private Node ParseAssign()
        {
            Node left = ParseTernary();
            if (Accept("="))
            {
                Node right = ParseAssign();
                if (!(left is MemberNode member)) throw new FormatException("Only a member can be assigned in expression: " + StringToParse);
                return new Node(() => member.Set(right.Get()));
            }
            return left;
        }

        private Node ParseTernary()
        {
            Node cond = ParseBinary(0);
            if (!Accept("?")) return cond;
            Node yes = ParseAssign();
            Expect(":");
            Node no = ParseAssign();
            return new Node(() => Convert.ToBoolean(cond.Get()) ? yes.Get() : no.Get());
        }

        private static readonly string[][] Levels =
        {
            new[] { "||" }, new[] { "&&" }, new[] { "==", "!=" }, new[] { "<", ">", "<=", ">=" }, new[] { "+", "-" }, new[] { "*", "/", "%" }
        };

        private Node ParseBinary(int level)
        {
            if (level == Levels.Length) return ParseUnary();
            Node left = ParseBinary(level + 1);
            while (Peek != null && Levels[level].Contains(Peek))
            {
                string op = _tokens[_pos++];
                Node l = left, r = ParseBinary(level + 1);
                if (op == "&&") left = new Node(() => Convert.ToBoolean(l.Get()) && Convert.ToBoolean(r.Get()));
                else if (op == "||") left = new Node(() => Convert.ToBoolean(l.Get()) || Convert.ToBoolean(r.Get()));
                else left = new Node(() => Binary(op, l.Get(), r.Get()));
            }
            return left;
        }

        private Node ParseUnary()
        {
            if (Accept("!")) { Node n = ParseUnary(); return new Node(() => !Convert.ToBoolean(n.Get())); }
            if (Accept("-")) { Node n = ParseUnary(); return new Node(() => -Convert.ToDecimal(n.Get(), CultureInfo.InvariantCulture)); }
            return ParsePostfix(ParsePrimary());
        }

        private Node ParsePrimary()
        {
            string t = Peek ?? throw new FormatException("Unexpected end of expression: " + StringToParse);
            _pos++;
            if (t == "(") { Node n = ParseAssign(); Expect(")"); return n; }
            if (t[0] == '"') { string s = t.Substring(1); return new Node(() => s); }
            if (char.IsDigit(t[0])) { object v = Number(t); return new Node(() => v); }
            if (t == "true" || t == "false") { bool b = t == "true"; return new Node(() => b); }
            if (t == "null") return new Node(() => null);
            if (char.IsLetter(t[0]) || t[0] == '_')
            {
                if (!_types.TryGetValue(t, out object value)) throw new FormatException("Unknown name '" + t + "' in expression: " + StringToParse);
                return new Node(() => value);
            }
            throw new FormatException("Unexpected '" + t + "' in expression: " + StringToParse);
        }

        private Node ParsePostfix(Node target)
        {
            while (true)
            {
                if (Accept("."))
                {
                    string name = Peek;
                    _pos++;
                    Node owner = target;
                    if (Accept("("))
                    {
                        List<Node> args = Arguments(")");
                        target = new Node(() => Call(owner.Get(), name, args.Select(a => a.Get()).ToArray()));
                    }
                    else target = new MemberNode(owner, name);
                }
                else if (Accept("["))
                {
                    Node owner = target;
                    List<Node> args = Arguments("]");
                    target = new Node(() => Call(owner.Get(), "get_Item", args.Select(a => a.Get()).ToArray()));
                }
                else return target;
            }
        }

        private List<Node> Arguments(string close)
        {
            var args = new List<Node>();
            if (Accept(close)) return args;
            do args.Add(ParseAssign()); while (Accept(","));
            Expect(close);
            return args;
        }

        private static object Number(string t)
        {
            char suffix = char.ToLowerInvariant(t[t.Length - 1]);
            if (char.IsLetter(suffix)) t = t.Substring(0, t.Length - 1);
            if (suffix == 'm' || suffix == 'd' || suffix == 'f' || t.Contains(".")) return decimal.Parse(t, CultureInfo.InvariantCulture);
            return suffix == 'l' ? (object)long.Parse(t, CultureInfo.InvariantCulture) : int.Parse(t, CultureInfo.InvariantCulture);
        }
        #endregion

        #region evaluation
        private class Node
        {
            private readonly Func<object> _get;
            public Node(Func<object> get) { _get = get; }
            public virtual object Get() => _get();
        }

        private class MemberNode : Node
        {
            private readonly Node _owner;
            private readonly string _name;

            public MemberNode(Node owner, string name) : base(null) { _owner = owner; _name = name; }

            public override object Get()
            {
                object owner = _owner.Get();
                Type type = owner as Type ?? owner?.GetType() ?? throw new NullReferenceException("'" + _name + "' read on null");
                object instance = owner is Type ? null : owner;
                PropertyInfo p = type.GetProperty(_name);
                if (p != null) return p.GetValue(instance, null);
                FieldInfo f = type.GetField(_name) ?? throw new MissingMemberException(type.Name, _name);
                return f.GetValue(instance);
            }

            public object Set(object value)
            {
                object owner = _owner.Get() ?? throw new NullReferenceException("'" + _name + "' set on null");
                PropertyInfo p = owner.GetType().GetProperty(_name);
                if (p != null) { p.SetValue(owner, To(value, p.PropertyType), null); return value; }
                FieldInfo f = owner.GetType().GetField(_name) ?? throw new MissingMemberException(owner.GetType().Name, _name);
                f.SetValue(owner, To(value, f.FieldType));
                return value;
            }
        }

        private static object Call(object owner, string name, object[] args)
        {
            Type type = owner as Type ?? owner?.GetType() ?? throw new NullReferenceException("'" + name + "' called on null");
            object instance = owner is Type ? null : owner;
            foreach (MethodInfo m in type.GetMethods().Where(m => m.Name == name && m.GetParameters().Length == args.Length && m.IsStatic == (instance == null)))
            {
                ParameterInfo[] pars = m.GetParameters();
                if (!pars.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i]) || args[i] is IConvertible).All(ok => ok))
                    continue;
                return m.Invoke(instance, pars.Select((p, i) => To(args[i], p.ParameterType)).ToArray());
            }
            throw new MissingMethodException(type.Name, name);
        }

        private static object To(object value, Type type)
        {
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || target.IsInstanceOfType(value)) return value;
            if (target.IsEnum) return value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value);
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        private static bool IsNumber(object v) => v is int || v is long || v is short || v is byte || v is decimal || v is double || v is float || v is uint || v is ulong || v is ushort || v is sbyte;

        private static object Binary(string op, object l, object r)
        {
            if (IsNumber(l) && IsNumber(r) || (op != "==" && op != "!=" && op != "+" && (IsNumber(l) || IsNumber(r)) && l != null && r != null))
            {
                decimal a = Convert.ToDecimal(l, CultureInfo.InvariantCulture), b = Convert.ToDecimal(r, CultureInfo.InvariantCulture);
                switch (op)
                {
                    case "+": return a + b;
                    case "-": return a - b;
                    case "*": return a * b;
                    case "/": return a / b;
                    case "%": return a % b;
                    case "<": return a < b;
                    case ">": return a > b;
                    case "<=": return a <= b;
                    case ">=": return a >= b;
                    case "==": return a == b;
                    case "!=": return a != b;
                }
            }
            if (l is Enum || r is Enum)
            {
                if (l is Enum && r != null && !(r is Enum)) r = To(r, l.GetType());
                else if (r is Enum && l != null && !(l is Enum)) l = To(l, r.GetType());
            }
            switch (op)
            {
                case "==": return Equals(l, r);
                case "!=": return !Equals(l, r);
                case "+": return string.Concat(l, r);
            }
            if (l is IComparable c && r != null)
            {
                int cmp = c.CompareTo(To(r, l.GetType()));
                switch (op)
                {
                    case "<": return cmp < 0;
                    case ">": return cmp > 0;
                    case "<=": return cmp <= 0;
                    case ">=": return cmp >= 0;
                }
            }
            throw new InvalidOperationException("Operator " + op + " cannot be applied to " + (l?.GetType().Name ?? "null") + " and " + (r?.GetType().Name ?? "null"));
        }
        #endregion
    }
}
