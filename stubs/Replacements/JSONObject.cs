// Replacement for the JSONObject library: a JSON tree that parses and prints text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();
    public List<string> keys = new List<string>();
    // A string's unescaped text; a number's own source text.
    public string str;
    public float n;
    public bool b;

    public JSONObject() { }
    public JSONObject(Type t) { type = t; }

    public bool IsArray => type == Type.ARRAY;

    // List items or object fields.
    public int Count => list.Count;

    public static JSONObject Create(string text) => Create(text, -2, false, false);

    // Bad text gives a null-typed object.
    public static JSONObject Create(string text, int maxDepth, bool storeExcessLevels, bool strict)
    {
        var p = new Parser { s = text ?? "" };
        try
        {
            p.Ws();
            var o = p.Value();
            p.Ws();
            if (p.pos != p.s.Length) throw p.Error("trailing text");
            return o;
        }
        catch (FormatException)
        {
            return new JSONObject();
        }
    }

    static JSONObject StringObject(string value) => new JSONObject(Type.STRING) { str = value, n = ParseFloat(value) };

    public JSONObject this[int index] => index >= 0 && index < list.Count ? list[index] : null;

    public JSONObject this[string key]
    {
        get
        {
            if (type != Type.OBJECT) return null;
            int k = keys.IndexOf(key);
            return k < 0 ? null : list[k];
        }
    }

    public bool HasField(string name) => type == Type.OBJECT && keys.Contains(name);

    public void Clear()
    {
        list.Clear();
        keys.Clear();
        str = null;
        n = 0;
        b = false;
        if (type != Type.OBJECT && type != Type.ARRAY) type = Type.NULL;
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: Quote(sb, str ?? ""); break;
            case Type.NUMBER:
                sb.Append(str != null && ParseFloat(str) == n ? str : n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.ARRAY:
            case Type.OBJECT:
                bool obj = type == Type.OBJECT;
                sb.Append(obj ? '{' : '[');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (obj) { Quote(sb, keys[k]); sb.Append(':'); }
                    if (list[k] == null) sb.Append("null");
                    else list[k].Print(sb);
                }
                sb.Append(obj ? '}' : ']');
                break;
            default: sb.Append("null"); break;
        }
    }

    static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    static float ParseFloat(string s) =>
        float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : 0f;

    class Parser
    {
        public string s;
        public int pos;

        public FormatException Error(string what) => new FormatException("JSON: " + what + " at " + pos);

        public void Ws()
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        char Peek() => pos < s.Length ? s[pos] : '\0';

        void Expect(char c)
        {
            if (Peek() != c) throw Error("expected '" + c + "'");
            pos++;
        }

        public JSONObject Value()
        {
            switch (Peek())
            {
                case '{': return Obj();
                case '[': return Arr();
                case '"': return StringObject(Str());
                case 't': Word("true"); return new JSONObject(Type.BOOL) { b = true };
                case 'f': Word("false"); return new JSONObject(Type.BOOL);
                case 'n': Word("null"); return new JSONObject();
                default: return Num();
            }
        }

        JSONObject Obj()
        {
            var o = new JSONObject(Type.OBJECT);
            pos++;
            Ws();
            if (Peek() == '}') { pos++; return o; }
            while (true)
            {
                Ws();
                string key = Str();
                Ws();
                Expect(':');
                Ws();
                o.keys.Add(key);
                o.list.Add(Value());
                Ws();
                if (Peek() == ',') { pos++; continue; }
                Expect('}');
                return o;
            }
        }

        JSONObject Arr()
        {
            var o = new JSONObject(Type.ARRAY);
            pos++;
            Ws();
            if (Peek() == ']') { pos++; return o; }
            while (true)
            {
                Ws();
                o.list.Add(Value());
                Ws();
                if (Peek() == ',') { pos++; continue; }
                Expect(']');
                return o;
            }
        }

        void Word(string w)
        {
            if (string.CompareOrdinal(s, pos, w, 0, w.Length) != 0) throw Error("expected " + w);
            pos += w.Length;
        }

        string Str()
        {
            Expect('"');
            var sb = new StringBuilder();
            while (true)
            {
                if (pos >= s.Length) throw Error("unterminated string");
                char c = s[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) throw Error("bad escape");
                char e = s[pos++];
                switch (e)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u':
                        if (pos + 4 > s.Length || !int.TryParse(s.AsSpan(pos, 4), NumberStyles.HexNumber, null, out int u))
                            throw Error("bad \\u escape");
                        sb.Append((char)u);
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
        }

        JSONObject Num()
        {
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
            string text = s.Substring(start, pos - start);
            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                throw Error("bad value");
            return new JSONObject(Type.NUMBER) { str = text, n = (float)d };
        }
    }
}
