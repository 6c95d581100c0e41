// Replacement for the third-party JSONObject asset, written from the game's calls; not the asset's code.
// A small JSON tree: parse text with Create(string), read it through the indexers and the value fields,
// build it with Create()/AddField/list.Add and write it back as compact JSON with ToString().
// String contents are kept exactly as written between the quotes (escape sequences are not decoded).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    // Nesting deeper than this is treated as invalid text (guards the recursive parser).
    private const int MaxParseDepth = 1000;

    private Type type = Type.NULL;
    public List<JSONObject> list;
    public List<string> keys;
    public string str;
    public bool b;

    private double n;

    public float f => type == Type.NUMBER ? (float)n : 0f;

    public int AsInt => type == Type.NUMBER && !double.IsNaN(n) ? (int)Math.Clamp(n, int.MinValue, int.MaxValue) : 0;

    public int Count => list == null ? 0 : list.Count;

    // null when out of range.
    public JSONObject this[int index] => index >= 0 && index < Count ? list[index] : null;

    // null when the key is missing or this is not an object.
    public JSONObject this[string key]
    {
        get
        {
            int i = IndexOfKey(key);
            return i >= 0 && i < Count ? list[i] : null;
        }
    }

    // A NULL-typed node with empty list/keys: it becomes an OBJECT on its first AddField.
    public static JSONObject Create()
    {
        return new JSONObject { list = new List<JSONObject>(), keys = new List<string>() };
    }

    public static JSONObject Create(Type t)
    {
        return new JSONObject
        {
            type = t,
            list = t == Type.ARRAY || t == Type.OBJECT ? new List<JSONObject>() : null,
            keys = t == Type.OBJECT ? new List<string>() : null,
            str = t == Type.STRING ? "" : null,
        };
    }

    // Parses JSON text. Invalid or empty text gives a NULL-typed node; this never throws.
    // maxDepth and storeExcessLevels are accepted for the callers' sake; nesting is not cut off.
    // strict rejects trailing commas and raw control characters inside strings.
    public static JSONObject Create(string val, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        if (string.IsNullOrEmpty(val))
        {
            return Create(Type.NULL);
        }
        Parser parser = new Parser(val, strict);
        parser.SkipWhitespace();
        JSONObject result = parser.ParseValue(0);
        parser.SkipWhitespace();
        if (result == null || !parser.AtEnd)
        {
            return Create(Type.NULL);
        }
        return result;
    }

    public void AddField(string name, JSONObject obj)
    {
        if (type == Type.ARRAY)
        {
            list.Add(obj ?? Create(Type.NULL));
            return;
        }
        if (type != Type.OBJECT)
        {
            Reset(Type.OBJECT); // a NULL node (or any leaf) becomes an empty object first
        }
        keys.Add(name);
        list.Add(obj ?? Create(Type.NULL));
    }

    public void AddField(string name, bool val)
    {
        AddField(name, new JSONObject { type = Type.BOOL, b = val });
    }

    public void AddField(string name, float val)
    {
        AddField(name, new JSONObject { type = Type.NUMBER, n = val });
    }

    public void AddField(string name, string val)
    {
        AddField(name, val == null ? Create(Type.NULL) : new JSONObject { type = Type.STRING, str = val });
    }

    private void Reset(Type t)
    {
        JSONObject empty = Create(t);
        type = t;
        list = empty.list;
        keys = empty.keys;
        str = null;
        b = false;
        n = 0;
    }

    public bool HasField(string name)
    {
        return IndexOfKey(name) >= 0;
    }

    private int IndexOfKey(string key)
    {
        return type == Type.OBJECT && keys != null && key != null ? keys.IndexOf(key) : -1;
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Write(sb);
        return sb.ToString();
    }

    private void Write(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                WriteString(sb, str);
                break;
            case Type.NUMBER:
                WriteNumber(sb, n);
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.ARRAY:
            case Type.OBJECT:
                bool isObject = type == Type.OBJECT;
                int count = isObject ? Math.Min(keys == null ? 0 : keys.Count, Count) : Count;
                sb.Append(isObject ? '{' : '[');
                for (int i = 0; i < count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    if (isObject)
                    {
                        WriteString(sb, keys[i]);
                        sb.Append(':');
                    }
                    (list[i] ?? Create(Type.NULL)).Write(sb);
                }
                sb.Append(isObject ? '}' : ']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void WriteNumber(StringBuilder sb, double value)
    {
        if (double.IsNaN(value) || double.IsInfinity(value))
        {
            sb.Append("null");
        }
        else if (Math.Floor(value) == value && Math.Abs(value) < 1e15)
        {
            sb.Append(((long)value).ToString(CultureInfo.InvariantCulture));
        }
        else
        {
            // Values are read back as float, so the shortest round-trippable float text is enough.
            sb.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
        }
    }

    // The content is already JSON-escaped text; only what would make the output invalid is escaped here:
    // raw control characters, unescaped quotes and a backslash that starts no valid escape sequence.
    private static void WriteString(StringBuilder sb, string s)
    {
        sb.Append('"');
        s = s ?? "";
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '\\')
            {
                int len = EscapeLength(s, i);
                sb.Append(len > 0 ? s.Substring(i, len) : "\\\\");
                i += Math.Max(len - 1, 0);
            }
            else if (c == '"')
            {
                sb.Append("\\\"");
            }
            else if (c < ' ')
            {
                int k = "\n\r\t\b\f".IndexOf(c);
                sb.Append(k >= 0 ? "\\" + "nrtbf"[k] : "\\u" + ((int)c).ToString("x4", CultureInfo.InvariantCulture));
            }
            else
            {
                sb.Append(c);
            }
        }
        sb.Append('"');
    }

    // Length of the valid JSON escape sequence starting at s[i] (a backslash), or 0 if there is none.
    private static int EscapeLength(string s, int i)
    {
        if (i + 1 < s.Length && "\"\\/bfnrt".IndexOf(s[i + 1]) >= 0)
        {
            return 2;
        }
        bool unicode = i + 5 < s.Length && s[i + 1] == 'u';
        for (int k = i + 2; unicode && k < i + 6; k++)
        {
            unicode = char.IsAsciiHexDigit(s[k]);
        }
        return unicode ? 6 : 0;
    }

    // Recursive-descent parser; the Parse methods return null on invalid text.
    private sealed class Parser
    {
        private readonly string s;
        private readonly bool strict;
        private int pos;

        public Parser(string text, bool strictMode)
        {
            s = text;
            strict = strictMode;
        }

        public bool AtEnd => pos >= s.Length;

        private char Peek => pos < s.Length ? s[pos] : '\0';

        public void SkipWhitespace()
        {
            while (pos < s.Length && (char.IsWhiteSpace(s[pos]) || s[pos] == '\uFEFF'))
            {
                pos++;
            }
        }

        public JSONObject ParseValue(int depth)
        {
            char c = Peek;
            if (depth > MaxParseDepth)
            {
                return null;
            }
            if (c == '{' || c == '[')
            {
                return ParseContainer(depth, c == '{');
            }
            if (c == '"')
            {
                string text = ParseString();
                return text == null ? null : new JSONObject { type = Type.STRING, str = text };
            }
            if (c == '-' || (c >= '0' && c <= '9'))
            {
                return ParseNumber();
            }
            if (Literal("true") || Literal("false"))
            {
                return new JSONObject { type = Type.BOOL, b = c == 't' };
            }
            return Literal("null") ? new JSONObject { type = Type.NULL } : null;
        }

        private JSONObject ParseContainer(int depth, bool isObject)
        {
            JSONObject result = Create(isObject ? Type.OBJECT : Type.ARRAY);
            char close = isObject ? '}' : ']';
            pos++;
            SkipWhitespace();
            while (Peek != close || (result.Count > 0 && strict))
            {
                string key = null;
                if (isObject)
                {
                    key = Peek == '"' ? ParseString() : null;
                    SkipWhitespace();
                    if (key == null || Peek != ':')
                    {
                        return null;
                    }
                    pos++;
                    SkipWhitespace();
                }
                JSONObject value = ParseValue(depth + 1);
                SkipWhitespace();
                if (value == null || (Peek != ',' && Peek != close))
                {
                    return null;
                }
                result.list.Add(value);
                if (isObject)
                {
                    result.keys.Add(key);
                }
                if (Peek == close)
                {
                    break;
                }
                pos++; // the comma; a trailing one before the close is accepted when not strict
                SkipWhitespace();
            }
            pos++;
            return result;
        }

        // Returns the raw content between the quotes (escapes left as written), or null if unterminated.
        private string ParseString()
        {
            int start = ++pos;
            while (pos < s.Length && s[pos] != '"')
            {
                if (strict && s[pos] < ' ')
                {
                    return null;
                }
                pos += s[pos] == '\\' ? 2 : 1;
            }
            return pos < s.Length ? s.Substring(start, pos++ - start) : null;
        }

        // JSON number grammar: -?digits(.digits)?([eE][+-]?digits)?
        private JSONObject ParseNumber()
        {
            int start = pos;
            bool ok = true;
            if (Peek == '-')
            {
                pos++;
            }
            ok &= SkipDigits();
            if (Peek == '.')
            {
                pos++;
                ok &= SkipDigits();
            }
            if (Peek == 'e' || Peek == 'E')
            {
                pos++;
                if (Peek == '+' || Peek == '-')
                {
                    pos++;
                }
                ok &= SkipDigits();
            }
            double value = 0;
            ok = ok && double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            return ok ? new JSONObject { type = Type.NUMBER, n = value } : null;
        }

        private bool SkipDigits()
        {
            int start = pos;
            while (Peek >= '0' && Peek <= '9')
            {
                pos++;
            }
            return pos > start;
        }

        private bool Literal(string word)
        {
            bool match = string.CompareOrdinal(s, pos, word, 0, word.Length) == 0;
            pos += match ? word.Length : 0;
            return match;
        }
    }
}
