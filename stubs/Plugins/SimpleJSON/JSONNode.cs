// Stand-in for SimpleJSON's JSONNode (SimpleJSON plug-in): the base of every node, value readers, conversions, null tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SimpleJSON {
	public enum JSONBinaryTag { Array = 1, Class = 2, Value = 3 }

	public abstract class JSONNode {
		public virtual JSONNode this[int aIndex] { get { return new JSONLazyCreator(this); } set { } }
		public virtual JSONNode this[string aKey] { get { return new JSONLazyCreator(this, aKey); } set { } }
		public virtual string Value { get { return ""; } set { } }
		public virtual int Count { get { return 0; } }

		public virtual void Add(string aKey, JSONNode aItem) { }
		public virtual void Add(JSONNode aItem) { Add(null, aItem); }
		public virtual JSONNode Remove(int aIndex) { return null; }
		public virtual JSONNode Remove(JSONNode aNode) { return aNode; }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }

		public virtual string ToString(string aPrefix) { return ToString(); }
		public virtual void Serialize(BinaryWriter aWriter) { }

		// Number text, quoted or not, reads as a number; anything else reads as 0.
		public virtual double AsDouble {
			get {
				double v;
				return double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0;
			}
		}
		public virtual float AsFloat { get { return (float)AsDouble; } }
		public virtual int AsInt {
			get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (int)AsDouble; }
		}
		public virtual long AsLong {
			get { long v; return long.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : (long)AsDouble; }
		}
		// "true"/"false" in any case, a number (non-zero is true); other non-empty text is true.
		public virtual bool AsBool {
			get {
				bool b;
				double d;
				if (bool.TryParse(Value, out b)) return b;
				// Number text is judged by zero here, so "0" reads as false, whereas SimpleJSON's
				// AsBool, after "true"/"false", takes any non-empty text as true.
				if (double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
				return !string.IsNullOrEmpty(Value);
			}
		}
		public virtual JSONArray AsArray { get { return this as JSONArray; } }

		public static implicit operator JSONNode(string s) { return new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		// A missing key (JSONLazyCreator) and a JSON null compare equal to null.
		public static bool operator ==(JSONNode a, object b) {
			// Two different missing-key nodes compare equal here; in SimpleJSON a JSONLazyCreator
			// equals null but otherwise only itself.
			if (ReferenceEquals(a, b)) return true;
			bool aNull = IsNullLike(a), bNull = b == null || IsNullLike(b as JSONNode);
			return aNull && bNull;
		}
		public static bool operator !=(JSONNode a, object b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj; }
		public override int GetHashCode() { return base.GetHashCode(); }

		static bool IsNullLike(JSONNode n) {
			return ReferenceEquals(n, null) || n is JSONLazyCreator || (n is JSONData && ((JSONData)n).IsNull);
		}

		public static JSONNode Parse(string aJSON) { return JSONParser.Parse(aJSON); }

		internal static string Escape(string s) {
			var sb = new System.Text.StringBuilder();
			foreach (char c in s) {
				switch (c) {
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
			return sb.ToString();
		}
	}

	public static class JSON {
		public static JSONNode Parse(string aJSON) { return JSONNode.Parse(aJSON); }
	}
}
