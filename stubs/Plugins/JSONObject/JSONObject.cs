// Stand-in for the JSONObject library (global-namespace JSON model): null, bool, number, string, array and object values, parsing and printing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// A JSON value keeps its kind in type and its contents in str, n, b or list, where for an object
/// list runs parallel to keys so that keys[k] names list[k]. The string constructor parses by
/// recursive descent over one shared position, then copies the top value's fields into itself;
/// empty text, a format or index error, or text left over after the value leaves it NULL. Add and
/// AddField turn a NULL value into an array or object on first use; AddField appends even when the
/// key is already there, and GetField returns the first match. == holds for the same instance or
/// for two NULL values, so a failed parse equals nullJO. Whole numbers below 1e15 print without a
/// decimal point, so 3.0 prints as 3.
/// </summary>
public class JSONObject
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public Type type = Type.NULL;
    public List<JSONObject> list = new List<JSONObject>();     // array elements, or object values
    public List<string> keys = new List<string>();             // object keys, matching list
    public string str;
    public double n;
    public bool b;

    // A value that did not parse, or JSON null, is equal to this.
    public static readonly JSONObject nullJO = new JSONObject(Type.NULL);

    public JSONObject(Type t) { type = t; }

    // Parses JSON text; text that is not JSON gives a NULL value.
    public JSONObject(string json)
    {
        if (json == null) return;
        int pos = 0;
        JSONObject parsed;
        try
        {
            parsed = Parse(json, ref pos);
            SkipSpace(json, ref pos);
            if (pos != json.Length) return;
        }
        catch (FormatException) { return; }
        catch (ArgumentOutOfRangeException) { return; }
        catch (IndexOutOfRangeException) { return; }
        type = parsed.type; list = parsed.list; keys = parsed.keys; str = parsed.str; n = parsed.n; b = parsed.b;
    }

    JSONObject(string s, bool isString) { type = Type.STRING; str = s; }
    JSONObject(double d) { type = Type.NUMBER; n = d; }
    JSONObject(bool v, int unused) { type = Type.BOOL; b = v; }

    public bool IsString { get { return type == Type.STRING; } }
    public int Count { get { return list.Count; } }

    public JSONObject this[int index] { get { return index >= 0 && index < list.Count ? list[index] : null; } }
    public JSONObject this[string name] { get { return GetField(name); } }

    public void Add(JSONObject value)
    {
        if (type == Type.NULL) type = Type.ARRAY;
        list.Add(value);
    }

    public void AddField(string name, JSONObject value)
    {
        if (type == Type.NULL) type = Type.OBJECT;
        keys.Add(name);
        list.Add(value ?? new JSONObject(Type.NULL));
    }

    public void AddField(string name, string value) { AddField(name, value == null ? new JSONObject(Type.NULL) : new JSONObject(value, true)); }
    public void AddField(string name, int value) { AddField(name, new JSONObject((double)value)); }
    public void AddField(string name, long value) { AddField(name, new JSONObject((double)value)); }
    public void AddField(string name, float value) { AddField(name, new JSONObject((double)value)); }

    public bool HasField(string name) { return type == Type.OBJECT && keys.Contains(name); }

    // The field's value, or null when there is none.
    public JSONObject GetField(string name)
    {
        int at = type == Type.OBJECT ? keys.IndexOf(name) : -1;
        return at < 0 ? null : list[at];
    }

    // Sets field to the named string value and answers true; else sets it to fallback and answers false.
    public bool GetField(ref string field, string name, string fallback)
    {
        JSONObject v = GetField(name);
        bool ok = v != null && v.type == Type.STRING;
        field = ok ? v.str : fallback;
        return ok;
    }

    public bool GetField(ref int field, string name, int fallback)
    {
        JSONObject v = GetField(name);
        bool ok = v != null && v.type == Type.NUMBER;
        field = ok ? (int)v.n : fallback;
        return ok;
    }

    public static bool operator ==(JSONObject a, JSONObject b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.type == Type.NULL && b.type == Type.NULL;
    }

    public static bool operator !=(JSONObject a, JSONObject b) { return !(a == b); }
    public override bool Equals(object o) { return this == o as JSONObject; }
    public override int GetHashCode() { return base.GetHashCode(); }

    // JSON text; numbers print as plain digits when whole (1, not 1.0).
    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING: Quote(sb, str); break;
            case Type.NUMBER:
                sb.Append(n == Math.Floor(n) && Math.Abs(n) < 1e15 ? ((long)n).ToString(CultureInfo.InvariantCulture) : n.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL: sb.Append(b ? "true" : "false"); break;
            case Type.ARRAY:
            case Type.OBJECT:
                sb.Append(type == Type.ARRAY ? '[' : '{');
                for (int k = 0; k < list.Count; k++)
                {
                    if (k > 0) sb.Append(',');
                    if (type == Type.OBJECT) { Quote(sb, keys[k]); sb.Append(':'); }
                    list[k].Print(sb);
                }
                sb.Append(type == Type.ARRAY ? ']' : '}');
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
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
    }

    static JSONObject Parse(string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        char c = s[pos];
        if (c == '{' || c == '[')
        {
            JSONObject o = new JSONObject(c == '{' ? Type.OBJECT : Type.ARRAY);
            char close = c == '{' ? '}' : ']';
            pos++;
            SkipSpace(s, ref pos);
            if (s[pos] == close) { pos++; return o; }
            while (true)
            {
                if (o.type == Type.OBJECT)
                {
                    SkipSpace(s, ref pos);
                    if (s[pos] != '"') throw new FormatException();
                    o.keys.Add(ParseString(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (s[pos++] != ':') throw new FormatException();
                }
                o.list.Add(Parse(s, ref pos));
                SkipSpace(s, ref pos);
                char sep = s[pos++];
                if (sep == close) return o;
                if (sep != ',') throw new FormatException();
            }
        }
        if (c == '"') return new JSONObject(ParseString(s, ref pos), true);
        if (Word(s, ref pos, "true")) return new JSONObject(true, 0);
        if (Word(s, ref pos, "false")) return new JSONObject(false, 0);
        if (Word(s, ref pos, "null")) return new JSONObject(Type.NULL);
        int start = pos;
        while (pos < s.Length && "+-.eE0123456789".IndexOf(s[pos]) >= 0) pos++;
        return new JSONObject(double.Parse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture));
    }

    static bool Word(string s, ref int pos, string word)
    {
        if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
        pos += word.Length;
        return true;
    }

    static string ParseString(string s, ref int pos)
    {
        StringBuilder sb = new StringBuilder();
        pos++;
        while (s[pos] != '"')
        {
            char c = s[pos++];
            if (c != '\\') { sb.Append(c); continue; }
            c = s[pos++];
            switch (c)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u': sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber)); pos += 4; break;
                default: sb.Append(c); break;
            }
        }
        pos++;
        return sb.ToString();
    }
}
