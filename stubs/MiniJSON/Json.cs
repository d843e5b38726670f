// Replacement for MiniJSON (outside code, not served): does the real work.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
    // JSON text <-> Dictionary<string, object>, List<object>, long, double, bool, string, null.
    public static class Json
    {
        private const int MaxDepth = 512;

        // Returns null for null or invalid JSON.
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            Parser parser = new Parser(json);
            object value;
            // Any syntax error, or any text after the value, makes the whole result null here.
            // MiniJSON instead stops after the first value and ignores the rest of the text.
            return parser.TryParseDocument(out value) ? value : null;
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            WriteValue(builder, obj, 0);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value, int depth)
        {
            // Past 512 levels this stub throws. MiniJSON has no depth check and recurses until the
            // stack runs out on cyclic data.
            if (depth > MaxDepth)
            {
                throw new InvalidOperationException("Json.Serialize: nesting too deep (cyclic data?).");
            }
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string text)
            {
                WriteString(builder, text);
            }
            else if (value is bool flag)
            {
                builder.Append(flag ? "true" : "false");
            }
            else if (value is IDictionary dictionary)
            {
                WriteObject(builder, dictionary, depth);
            }
            else if (value is IList list)
            {
                WriteArray(builder, list, depth);
            }
            else if (value is char character)
            {
                WriteString(builder, character.ToString());
            }
            else if (value is float single)
            {
                WriteFloatingPoint(builder, single, single.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double number)
            {
                WriteFloatingPoint(builder, number, number.ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is decimal money)
            {
                // MiniJSON turns a decimal into a double before writing it, so it can lose digits.
                // Here the decimal's own invariant text is written with all its digits.
                builder.Append(money.ToString(CultureInfo.InvariantCulture));
            }
            else if (value is sbyte || value is byte || value is short || value is ushort
                || value is int || value is uint || value is long || value is ulong)
            {
                builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else
            {
                // Enums and any other object: their ToString() as a JSON string.
                WriteString(builder, value.ToString());
            }
        }

        /// <summary>
        /// MiniJSON writes NaN and the infinities as their ToString text, which a JSON reader
        /// rejects. This stub writes null instead, so such a value reads back as null.
        /// </summary>
        private static void WriteFloatingPoint(StringBuilder builder, double value, string text)
        {
            // JSON has no NaN or Infinity.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                builder.Append("null");
            }
            else
            {
                builder.Append(text);
            }
        }

        private static void WriteObject(StringBuilder builder, IDictionary dictionary, int depth)
        {
            builder.Append('{');
            bool first = true;
            foreach (DictionaryEntry entry in dictionary)
            {
                if (!first)
                {
                    builder.Append(',');
                }
                first = false;
                WriteString(builder, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                builder.Append(':');
                WriteValue(builder, entry.Value, depth + 1);
            }
            builder.Append('}');
        }

        private static void WriteArray(StringBuilder builder, IList list, int depth)
        {
            builder.Append('[');
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                WriteValue(builder, list[i], depth + 1);
            }
            builder.Append(']');
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            builder.Append('"');
        }

        // Strict RFC 8259 reader; every Try method leaves failure to the caller.
        private sealed class Parser
        {
            private readonly string text;
            private int pos;

            public Parser(string text)
            {
                this.text = text;
                // A leading byte order mark is skipped.
                pos = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0;
            }

            public bool TryParseDocument(out object value)
            {
                SkipWhitespace();
                if (!TryParseValue(0, out value))
                {
                    return false;
                }
                SkipWhitespace();
                return pos == text.Length;
            }

            /// <summary>
            /// Only the four JSON whitespace characters are skipped. MiniJSON's reader skips any
            /// character that char.IsWhiteSpace accepts, such as a no-break space.
            /// </summary>
            private void SkipWhitespace()
            {
                while (pos < text.Length)
                {
                    char c = text[pos];
                    if (c != ' ' && c != '\t' && c != '\n' && c != '\r')
                    {
                        return;
                    }
                    pos++;
                }
            }

            private bool TryParseValue(int depth, out object value)
            {
                value = null;
                if (pos >= text.Length)
                {
                    return false;
                }
                char c = text[pos];
                switch (c)
                {
                    case '{':
                        return TryParseObject(depth + 1, out value);
                    case '[':
                        return TryParseArray(depth + 1, out value);
                    case '"':
                        string s;
                        bool ok = TryParseString(out s);
                        value = s;
                        return ok;
                    case 't':
                        value = true;
                        return TryParseLiteral("true");
                    case 'f':
                        value = false;
                        return TryParseLiteral("false");
                    case 'n':
                        return TryParseLiteral("null");
                    default:
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return TryParseNumber(out value);
                        }
                        return false;
                }
            }

            private bool TryParseLiteral(string literal)
            {
                if (pos + literal.Length > text.Length
                    || string.CompareOrdinal(text, pos, literal, 0, literal.Length) != 0)
                {
                    return false;
                }
                pos += literal.Length;
                return true;
            }

            private bool TryParseObject(int depth, out object value)
            {
                value = null;
                if (depth > MaxDepth)
                {
                    return false;
                }
                pos++; // '{'
                Dictionary<string, object> result = new Dictionary<string, object>();
                SkipWhitespace();
                if (pos < text.Length && text[pos] == '}')
                {
                    pos++;
                    value = result;
                    return true;
                }
                while (true)
                {
                    SkipWhitespace();
                    string key;
                    if (pos >= text.Length || text[pos] != '"' || !TryParseString(out key))
                    {
                        return false;
                    }
                    SkipWhitespace();
                    if (pos >= text.Length || text[pos] != ':')
                    {
                        return false;
                    }
                    pos++;
                    SkipWhitespace();
                    object item;
                    if (!TryParseValue(depth, out item))
                    {
                        return false;
                    }
                    result[key] = item; // a repeated key keeps its last value
                    SkipWhitespace();
                    if (pos >= text.Length)
                    {
                        return false;
                    }
                    char c = text[pos++];
                    if (c == '}')
                    {
                        value = result;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseArray(int depth, out object value)
            {
                value = null;
                if (depth > MaxDepth)
                {
                    return false;
                }
                pos++; // '['
                List<object> result = new List<object>();
                SkipWhitespace();
                if (pos < text.Length && text[pos] == ']')
                {
                    pos++;
                    value = result;
                    return true;
                }
                while (true)
                {
                    SkipWhitespace();
                    object item;
                    if (!TryParseValue(depth, out item))
                    {
                        return false;
                    }
                    result.Add(item);
                    SkipWhitespace();
                    if (pos >= text.Length)
                    {
                        return false;
                    }
                    char c = text[pos++];
                    if (c == ']')
                    {
                        value = result;
                        return true;
                    }
                    if (c != ',')
                    {
                        return false;
                    }
                }
            }

            private bool TryParseString(out string value)
            {
                value = null;
                pos++; // opening quote
                StringBuilder builder = new StringBuilder();
                while (pos < text.Length)
                {
                    char c = text[pos++];
                    if (c == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }
                    // MiniJSON copies such characters into the string instead of failing.
                    if (c < ' ')
                    {
                        return false; // raw control characters are not allowed
                    }
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }
                    if (pos >= text.Length)
                    {
                        return false;
                    }
                    char escape = text[pos++];
                    switch (escape)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            builder.Append(escape);
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (pos + 4 > text.Length
                                || !int.TryParse(text.AsSpan(pos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                return false;
                            }
                            builder.Append((char)code);
                            pos += 4;
                            break;
                        default:
                            return false;
                    }
                }
                return false; // unterminated
            }

            private bool TryParseNumber(out object value)
            {
                value = null;
                int start = pos;
                bool integer = true;
                if (text[pos] == '-')
                {
                    pos++;
                }
                if (pos < text.Length && text[pos] == '0')
                {
                    pos++;
                }
                else if (SkipDigits() == 0)
                {
                    return false;
                }
                if (pos < text.Length && text[pos] == '.')
                {
                    pos++;
                    integer = false;
                    if (SkipDigits() == 0)
                    {
                        return false;
                    }
                }
                if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
                {
                    pos++;
                    integer = false;
                    if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
                    {
                        pos++;
                    }
                    if (SkipDigits() == 0)
                    {
                        return false;
                    }
                }
                ReadOnlySpan<char> number = text.AsSpan(start, pos - start);
                long whole;
                // An integer too big for a long, or one written with an exponent such as 1e3,
                // becomes a double here. MiniJSON decides by the decimal point alone and gives a
                // long 0 for both.
                if (integer && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                {
                    value = whole;
                    return true;
                }
                // Fractions, exponents and integers too big for a long.
                value = double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
                return true;
            }

            private int SkipDigits()
            {
                int start = pos;
                while (pos < text.Length && text[pos] >= '0' && text[pos] <= '9')
                {
                    pos++;
                }
                return pos - start;
            }
        }
    }
}
