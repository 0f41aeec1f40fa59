// Stand-in for SimpleJSON's JSONClass (SimpleJSON plug-in): a JSON object, keys kept in insertion order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SimpleJSON {
	public class JSONClass : JSONNode {
		private readonly List<KeyValuePair<string, JSONNode>> m_Items = new List<KeyValuePair<string, JSONNode>>();

		int IndexOf(string aKey) { return m_Items.FindIndex(p => p.Key == aKey); }

		public override JSONNode this[string aKey] {
			get { int i = IndexOf(aKey); return i < 0 ? new JSONLazyCreator(this, aKey) : m_Items[i].Value; }
			set { Add(aKey, value); }
		}
		/// <summary>
		/// A missing index reads as a JSONLazyCreator here, where SimpleJSON gives null; an index
		/// assignment falls to JSONNode's empty setter and is ignored.
		/// </summary>
		public override JSONNode this[int aIndex] {
			get { return aIndex < 0 || aIndex >= m_Items.Count ? new JSONLazyCreator(this) : m_Items[aIndex].Value; }
		}
		public override int Count { get { return m_Items.Count; } }

		// Setting an existing key replaces its value in place; a null key gets a fresh unique one.
		public override void Add(string aKey, JSONNode aItem) {
			if (aKey == null) aKey = Guid.NewGuid().ToString();
			int i = IndexOf(aKey);
			var pair = new KeyValuePair<string, JSONNode>(aKey, aItem);
			if (i < 0) m_Items.Add(pair); else m_Items[i] = pair;
		}
		public override IEnumerable<JSONNode> Childs { get { return m_Items.Select(p => p.Value).ToList(); } }

		public override string ToString() {
			return "{" + string.Join(",", m_Items.Select(p => "\"" + Escape(p.Key) + "\":" + p.Value.ToString())) + "}";
		}
		public override string ToString(string aPrefix) {
			if (m_Items.Count == 0) return "{}";
			string inner = aPrefix + "   ";
			return "{\n" + string.Join(",\n", m_Items.Select(p => inner + "\"" + Escape(p.Key) + "\" : " + p.Value.ToString(inner)))
				+ "\n" + aPrefix + "}";
		}
		public override void Serialize(BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Class);
			aWriter.Write(m_Items.Count);
			foreach (var p in m_Items) {
				aWriter.Write(p.Key);
				p.Value.Serialize(aWriter);
			}
		}
	}
}
