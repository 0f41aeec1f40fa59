// Stand-in for SimpleJSON's parser (SimpleJSON plug-in, behind JSON.Parse / JSONNode.Parse): strict JSON text to nodes.
// Text that is not valid JSON (empty, HTML, cut short) gives null.
using System;
using System.Globalization;
using System.Text;

namespace SimpleJSON {
	internal class JSONParser {
		private readonly string s;
		private int i;

		private JSONParser(string text) { s = text; }

		/// <summary>
		/// SimpleJSON's own parser does not reject such text: it keeps stray unquoted characters as
		/// string values and throws only in cases such as unbalanced quotes or too many closing
		/// brackets.
		/// </summary>
		public static JSONNode Parse(string aJSON) {
			if (aJSON == null) return null;
			var p = new JSONParser(aJSON);
			try {
				JSONNode n = p.ReadValue();
				p.SkipSpace();
				return p.i == p.s.Length ? n : null;
			} catch (FormatException) {
				return null;
			}
		}

		private void SkipSpace() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

		private char Next() {
			SkipSpace();
			if (i >= s.Length) throw new FormatException("unexpected end of JSON");
			return s[i];
		}

		private void Expect(char c) {
			if (Next() != c) throw new FormatException("expected '" + c + "' at " + i);
			i++;
		}

		private JSONNode ReadValue() {
			char c = Next();
			if (c == '{') return ReadObject();
			if (c == '[') return ReadArray();
			if (c == '"') return new JSONData(ReadString());
			if (Word("true")) return JSONData.Literal("true");
			if (Word("false")) return JSONData.Literal("false");
			if (Word("null")) return new JSONData((string)null);
			return ReadNumber();
		}

		private bool Word(string w) {
			if (string.CompareOrdinal(s, i, w, 0, w.Length) != 0) return false;
			i += w.Length;
			return true;
		}

		private JSONNode ReadObject() {
			var obj = new JSONClass();
			Expect('{');
			if (Next() == '}') { i++; return obj; }
			while (true) {
				if (Next() != '"') throw new FormatException("expected a key at " + i);
				string key = ReadString();
				Expect(':');
				obj.Add(key, ReadValue());
				if (Next() == ',') { i++; continue; }
				Expect('}');
				return obj;
			}
		}

		private JSONNode ReadArray() {
			var arr = new JSONArray();
			Expect('[');
			if (Next() == ']') { i++; return arr; }
			while (true) {
				arr.Add(ReadValue());
				if (Next() == ',') { i++; continue; }
				Expect(']');
				return arr;
			}
		}

		private string ReadString() {
			var sb = new StringBuilder();
			i++;   // opening quote
			while (true) {
				if (i >= s.Length) throw new FormatException("unterminated string");
				char c = s[i++];
				if (c == '"') return sb.ToString();
				if (c != '\\') { sb.Append(c); continue; }
				if (i >= s.Length) throw new FormatException("unterminated string");
				char e = s[i++];
				switch (e) {
					case '"': case '\\': case '/': sb.Append(e); break;
					case 'b': sb.Append('\b'); break;
					case 'f': sb.Append('\f'); break;
					case 'n': sb.Append('\n'); break;
					case 'r': sb.Append('\r'); break;
					case 't': sb.Append('\t'); break;
					case 'u':
						int code;
						if (i + 4 > s.Length || !int.TryParse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							throw new FormatException("bad \\u escape at " + i);
						sb.Append((char)code);
						i += 4;
						break;
					default: throw new FormatException("bad escape at " + i);
				}
			}
		}

		private JSONNode ReadNumber() {
			int start = i;
			while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
			string text = s.Substring(start, i - start);
			double d;
			if (text.Length == 0 || !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw new FormatException("unexpected character at " + start);
			return JSONData.Literal(text);
		}
	}
}
