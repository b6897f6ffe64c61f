// Stand-in of the Spine runtimes (Spine21 ... Spine42): the runtime's small JSON reader.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

#if SPINE21
namespace Spine21
#elif SPINE30
namespace Spine30
#elif SPINE34
namespace Spine34
#elif SPINE35
namespace Spine35
#elif SPINE36
namespace Spine36
#elif SPINE37
namespace Spine37
#elif SPINE38
namespace Spine
#elif SPINE40
namespace Spine40
#elif SPINE41
namespace Spine41
#elif SPINE42
namespace Spine42
#endif
{
    /// <summary>Reads JSON into Dictionary&lt;string, object&gt;, List&lt;object&gt;, double, string, bool or null.</summary>
    public static class Json
    {
        public static object Deserialize(TextReader text)
        {
            var reader = new JsonText(text.ReadToEnd());
            var value = reader.ReadValue();
            reader.SkipSpace();
            if (!reader.AtEnd) throw reader.Error("unexpected text after the value");
            return value;
        }
    }

    sealed class JsonText
    {
        readonly string s;
        int pos;

        public JsonText(string text) { s = text ?? ""; }

        public bool AtEnd => pos >= s.Length;

        public Exception Error(string what) => new FormatException("Invalid JSON at " + pos + ": " + what);

        public void SkipSpace()
        {
            while (pos < s.Length)
            {
                char c = s[pos];
                if (char.IsWhiteSpace(c) || c == '\uFEFF') pos++;
                else if (c == '/' && pos + 1 < s.Length && s[pos + 1] == '/')
                    while (pos < s.Length && s[pos] != '\n') pos++;
                else if (c == '/' && pos + 1 < s.Length && s[pos + 1] == '*')
                {
                    int end = s.IndexOf("*/", pos + 2, StringComparison.Ordinal);
                    pos = end < 0 ? s.Length : end + 2;
                }
                else break;
            }
        }

        public object ReadValue()
        {
            SkipSpace();
            if (AtEnd) throw Error("value expected");
            char c = s[pos];
            switch (c)
            {
                case '{': return ReadObject();
                case '[': return ReadArray();
                case '"': return ReadString();
            }
            if (c == '-' || c == '+' || c == '.' || char.IsDigit(c)) return ReadNumber();
            if (Word("true")) return true;
            if (Word("false")) return false;
            if (Word("null")) return null;
            throw Error("unexpected character '" + c + "'");
        }

        bool Word(string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
            pos += word.Length;
            return true;
        }

        Dictionary<string, object> ReadObject()
        {
            var map = new Dictionary<string, object>();
            pos++;
            SkipSpace();
            if (!AtEnd && s[pos] == '}') { pos++; return map; }
            while (true)
            {
                SkipSpace();
                if (AtEnd || s[pos] != '"') throw Error("name expected");
                string name = ReadString();
                SkipSpace();
                if (AtEnd || s[pos] != ':') throw Error("':' expected");
                pos++;
                map[name] = ReadValue();
                SkipSpace();
                if (AtEnd) throw Error("'}' expected");
                if (s[pos] == ',') { pos++; continue; }
                if (s[pos] == '}') { pos++; return map; }
                throw Error("',' or '}' expected");
            }
        }

        List<object> ReadArray()
        {
            var list = new List<object>();
            pos++;
            SkipSpace();
            if (!AtEnd && s[pos] == ']') { pos++; return list; }
            while (true)
            {
                list.Add(ReadValue());
                SkipSpace();
                if (AtEnd) throw Error("']' expected");
                if (s[pos] == ',') { pos++; continue; }
                if (s[pos] == ']') { pos++; return list; }
                throw Error("',' or ']' expected");
            }
        }

        string ReadString()
        {
            var sb = new StringBuilder();
            pos++;
            while (true)
            {
                if (AtEnd) throw Error("unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (AtEnd) throw Error("unterminated string");
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 't': sb.Append('\t'); break;
                    case 'r': sb.Append('\r'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > s.Length) throw Error("bad \\u escape");
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }

        double ReadNumber()
        {
            int start = pos;
            while (pos < s.Length && "+-.eE0123456789".IndexOf(s[pos]) >= 0) pos++;
            if (!double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                throw Error("bad number");
            return d;
        }
    }
}
