// Part of the System.Management stand-in: reads WQL text and object paths ("Class.Key='v'") token by token.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class WqlParser
    {
        private const char Word = 'w', Number = 'n', Text = 's', Symbol = 'y';

        private readonly List<KeyValuePair<char, string>> tokens = new List<KeyValuePair<char, string>>();
        private int pos;

        // Property names the WHERE clause reads, for the caller to check against the class.
        internal readonly List<string> Names = new List<string>();

        internal WqlParser(string text)
        {
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_')) i++;
                    tokens.Add(new KeyValuePair<char, string>(Word, text.Substring(start, i - start)));
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    i++;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.')) i++;
                    tokens.Add(new KeyValuePair<char, string>(Number, text.Substring(start, i - start)));
                }
                else if (c == '\'' || c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    for (i++; i < text.Length && text[i] != c; i++)
                    {
                        if (text[i] == '\\' && i + 1 < text.Length) i++;
                        sb.Append(text[i]);
                    }
                    if (i >= text.Length) throw new ManagementException("Invalid query");
                    i++;
                    tokens.Add(new KeyValuePair<char, string>(Text, sb.ToString()));
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    string op = two == "<>" || two == "!=" || two == "<=" || two == ">=" ? two : c.ToString();
                    i += op.Length;
                    tokens.Add(new KeyValuePair<char, string>(Symbol, op));
                }
            }
        }

        internal bool AtEnd
        {
            get { return pos >= tokens.Count; }
        }

        internal bool AcceptWord(string word)
        {
            if (!AtEnd && tokens[pos].Key == Word && string.Equals(tokens[pos].Value, word, StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                return true;
            }
            return false;
        }

        internal bool Accept(string symbol)
        {
            if (!AtEnd && tokens[pos].Key == Symbol && tokens[pos].Value == symbol)
            {
                pos++;
                return true;
            }
            return false;
        }

        internal void ExpectWord(string word)
        {
            if (!AcceptWord(word)) throw new ManagementException("Invalid query");
        }

        internal void Expect(string symbol)
        {
            if (!Accept(symbol)) throw new ManagementException("Invalid query");
        }

        internal string Name()
        {
            if (AtEnd || tokens[pos].Key != Word) throw new ManagementException("Invalid query");
            return tokens[pos++].Value;
        }

        // A constant: string, number (double), TRUE/FALSE (bool) or NULL.
        internal object Literal()
        {
            if (AtEnd) throw new ManagementException("Invalid query");
            KeyValuePair<char, string> t = tokens[pos++];
            if (t.Key == Text) return t.Value;
            if (t.Key == Number) return double.Parse(t.Value, CultureInfo.InvariantCulture);
            if (t.Key == Word && string.Equals(t.Value, "TRUE", StringComparison.OrdinalIgnoreCase)) return true;
            if (t.Key == Word && string.Equals(t.Value, "FALSE", StringComparison.OrdinalIgnoreCase)) return false;
            if (t.Key == Word && string.Equals(t.Value, "NULL", StringComparison.OrdinalIgnoreCase)) return null;
            throw new ManagementException("Invalid query");
        }

        // Object path "Class.Key=value[,Key=value]" or "Class=@": the class name and its key values as text.
        internal string Path(List<KeyValuePair<string, string>> keys)
        {
            string className = Name();
            if (Accept("="))
            {
                Expect("@");
                return className;
            }
            Expect(".");
            do
            {
                string key = Name();
                Expect("=");
                object value = Literal();
                keys.Add(new KeyValuePair<string, string>(key, Convert.ToString(value, CultureInfo.InvariantCulture)));
            }
            while (Accept(","));
            return className;
        }

        // condition := and (OR and)*
        internal Func<ManagementBaseObject, bool> Condition()
        {
            Func<ManagementBaseObject, bool> left = Conjunction();
            while (AcceptWord("OR"))
            {
                Func<ManagementBaseObject, bool> a = left, b = Conjunction();
                left = o => a(o) || b(o);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> Conjunction()
        {
            Func<ManagementBaseObject, bool> left = Negation();
            while (AcceptWord("AND"))
            {
                Func<ManagementBaseObject, bool> a = left, b = Negation();
                left = o => a(o) && b(o);
            }
            return left;
        }

        private Func<ManagementBaseObject, bool> Negation()
        {
            if (AcceptWord("NOT"))
            {
                Func<ManagementBaseObject, bool> inner = Negation();
                return o => !inner(o);
            }
            if (Accept("("))
            {
                Func<ManagementBaseObject, bool> inner = Condition();
                Expect(")");
                return inner;
            }
            return Comparison();
        }

        private Func<ManagementBaseObject, bool> Comparison()
        {
            string name = Name();
            Names.Add(name);
            if (AcceptWord("IS"))
            {
                bool not = AcceptWord("NOT");
                ExpectWord("NULL");
                return o => (Value(o, name) == null) != not;
            }
            if (AcceptWord("LIKE"))
            {
                Regex pattern = Like(Convert.ToString(Literal(), CultureInfo.InvariantCulture));
                return o => Value(o, name) != null && pattern.IsMatch(Convert.ToString(Value(o, name), CultureInfo.InvariantCulture));
            }
            if (AtEnd || tokens[pos].Key != Symbol) throw new ManagementException("Invalid query");
            string op = tokens[pos++].Value;
            object constant = Literal();
            if (op != "=" && op != "<>" && op != "!=" && op != "<" && op != ">" && op != "<=" && op != ">=") throw new ManagementException("Invalid query");
            return o =>
            {
                object value = Value(o, name);
                if (value == null || constant == null) return false;
                int c = Compare(value, constant);
                return op == "=" ? c == 0 : op == "<" ? c < 0 : op == ">" ? c > 0 : op == "<=" ? c <= 0 : op == ">=" ? c >= 0 : c != 0;
            };
        }

        private static object Value(ManagementBaseObject o, string name)
        {
            foreach (PropertyData p in o.Properties.Items)
            {
                if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p.Value;
            }
            return null;
        }

        // Booleans as booleans, numbers numerically when the constant is a number, else text without case.
        private static int Compare(object value, object constant)
        {
            double number;
            if (constant is bool)
            {
                return Convert.ToBoolean(value, CultureInfo.InvariantCulture).CompareTo((bool)constant);
            }
            if (constant is double && double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number.CompareTo((double)constant);
            }
            return string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), Convert.ToString(constant, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
        }

        // WQL LIKE: % any run, _ one character, [set] one of a set.
        private static Regex Like(string pattern)
        {
            StringBuilder sb = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int close = c == '[' ? pattern.IndexOf(']', i + 1) : -1;
                if (c == '%') sb.Append(".*");
                else if (c == '_') sb.Append('.');
                else if (close > i)
                {
                    sb.Append(pattern.Substring(i, close - i + 1));
                    i = close;
                }
                else sb.Append(Regex.Escape(c.ToString()));
            }
            return new Regex(sb.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
