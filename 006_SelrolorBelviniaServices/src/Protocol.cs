using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Selrolor.Belvinia
{
    public enum TextProtocols
    {
        JSON,
    }

    //
    // Turns entities (dictionaries of field name to value) into text and back.
    //
    public interface ITextProtocolSerializer
    {
        TextProtocols ProtocolType { get; }
        string ContentType { get; }

        string SerializeSingle(IDictionary<string, object> entity);

        // throws ProtocolBrokenException when the text is not a single entity
        IDictionary<string, object> DeserializeSingle(string text);

        // throws ProtocolBrokenException when the text is not a list
        IList<object> DeserializeMany(string text);
    }
}

namespace Selrolor.Belvinia.Protocol
{
    public class JSONProtocolSerializer : ITextProtocolSerializer
    {
        public TextProtocols ProtocolType { get { return TextProtocols.JSON; } }
        public string ContentType { get { return "application/json"; } }

        public string SerializeSingle(IDictionary<string, object> entity)
        {
            return JSON.Serialize(entity);
        }

        public IDictionary<string, object> DeserializeSingle(string text)
        {
            var result = Parse(text) as Dictionary<string, object>;
            if (result == null) throw new ProtocolBrokenException("JSON object was expected");
            return result;
        }

        public IList<object> DeserializeMany(string text)
        {
            var result = Parse(text) as List<object>;
            if (result == null) throw new ProtocolBrokenException("JSON array was expected");
            return result;
        }

        private static object Parse(string text)
        {
            try
            {
                return JSON.Parse(text);
            }
            catch (FormatException e)
            {
                throw new ProtocolBrokenException("Malformed JSON", e);
            }
        }
    }

    //
    // JSON text <-> objects: objects become Dictionary<string, object>, arrays List<object>,
    // whole numbers int (long when larger), other numbers double.
    //
    public static class JSON
    {
        public static object Parse(string text)
        {
            if (text == null) throw new FormatException("No JSON text");
            int position = 0;
            object value = ParseValue(text, ref position);
            SkipWhitespace(text, ref position);
            if (position != text.Length) throw new FormatException("Unexpected text after JSON value at " + position);
            return value;
        }

        public static string Serialize(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        private static object ParseValue(string text, ref int position)
        {
            SkipWhitespace(text, ref position);
            if (position >= text.Length) throw new FormatException("Unexpected end of JSON");

            char c = text[position];
            switch (c)
            {
                case '{':
                    return ParseObject(text, ref position);
                case '[':
                    return ParseArray(text, ref position);
                case '"':
                    return ParseString(text, ref position);
                case 't':
                    return ParseLiteral(text, ref position, "true", true);
                case 'f':
                    return ParseLiteral(text, ref position, "false", false);
                case 'n':
                    return ParseLiteral(text, ref position, "null", null);
                default:
                    return ParseNumber(text, ref position);
            }
        }

        private static Dictionary<string, object> ParseObject(string text, ref int position)
        {
            var result = new Dictionary<string, object>();
            position++;
            SkipWhitespace(text, ref position);
            if (position < text.Length && text[position] == '}')
            {
                position++;
                return result;
            }
            while (true)
            {
                SkipWhitespace(text, ref position);
                if (position >= text.Length || text[position] != '"') throw new FormatException("Object key expected at " + position);
                string key = ParseString(text, ref position);
                SkipWhitespace(text, ref position);
                Expect(text, ref position, ':');
                result[key] = ParseValue(text, ref position);
                SkipWhitespace(text, ref position);
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, '}');
                return result;
            }
        }

        private static List<object> ParseArray(string text, ref int position)
        {
            var result = new List<object>();
            position++;
            SkipWhitespace(text, ref position);
            if (position < text.Length && text[position] == ']')
            {
                position++;
                return result;
            }
            while (true)
            {
                result.Add(ParseValue(text, ref position));
                SkipWhitespace(text, ref position);
                if (position < text.Length && text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, ']');
                return result;
            }
        }

        private static string ParseString(string text, ref int position)
        {
            var builder = new StringBuilder();
            position++;
            while (position < text.Length)
            {
                char c = text[position++];
                if (c == '"') return builder.ToString();
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                if (position >= text.Length) break;
                char escaped = text[position++];
                switch (escaped)
                {
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'u':
                        if (position + 4 > text.Length) throw new FormatException("Bad unicode escape");
                        builder.Append((char)int.Parse(text.Substring(position, 4), NumberStyles.HexNumber));
                        position += 4;
                        break;
                    default: builder.Append(escaped); break;
                }
            }
            throw new FormatException("Unterminated string");
        }

        private static object ParseNumber(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0) position++;
            string number = text.Substring(start, position - start);
            if (number.Length == 0) throw new FormatException("Unexpected character at " + start);

            long whole;
            if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
            {
                if (whole >= int.MinValue && whole <= int.MaxValue) return (int)whole;
                return whole;
            }
            return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static object ParseLiteral(string text, ref int position, string literal, object value)
        {
            if (string.CompareOrdinal(text, position, literal, 0, literal.Length) != 0) throw new FormatException("Unexpected literal at " + position);
            position += literal.Length;
            return value;
        }

        private static void Expect(string text, ref int position, char expected)
        {
            if (position >= text.Length || text[position] != expected) throw new FormatException("'" + expected + "' expected at " + position);
            position++;
        }

        private static void SkipWhitespace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position])) position++;
        }

        private static void Write(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char || value is Enum)
            {
                WriteString(builder, value.ToString());
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is DateTime)
            {
                WriteString(builder, Utils.Utils.ToISODateTimeFormat((DateTime)value));
            }
            else if (value is IDictionary)
            {
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    Write(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IEnumerable)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    Write(builder, item);
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else
            {
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            foreach (char c in text)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    default:
                        if (c < ' ') builder.AppendFormat("\\u{0:x4}", (int)c);
                        else builder.Append(c);
                        break;
                }
            }
            builder.Append('"');
        }
    }
}
