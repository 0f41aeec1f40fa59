// Stand-in for SimpleJSON's JSONLazyCreator (SimpleJSON plug-in): what a missing key or index reads as.
// It compares equal to null and reads as "" / 0 / false; assigning into it creates the key in its owner.
namespace SimpleJSON {
	public class JSONLazyCreator : JSONNode {
		private JSONNode m_Node;
		private readonly string m_Key;   // null: append to the owner (array slot)

		public JSONLazyCreator(JSONNode aNode) { m_Node = aNode; }
		public JSONLazyCreator(JSONNode aNode, string aKey) { m_Node = aNode; m_Key = aKey; }

		private void Set(JSONNode aVal) {
			if (m_Node == null) return;
			if (m_Key == null) m_Node.Add(aVal); else m_Node.Add(m_Key, aVal);
			m_Node = null;
		}

		public override JSONNode this[int aIndex] {
			get { return new JSONLazyCreator(this); }
			set { var a = new JSONArray(); a.Add(value); Set(a); }
		}
		public override JSONNode this[string aKey] {
			get { return new JSONLazyCreator(this, aKey); }
			set { Add(aKey, value); }
		}
		public override void Add(string aKey, JSONNode aItem) { var c = new JSONClass(); c.Add(aKey, aItem); Set(c); }
		public override void Add(JSONNode aItem) { var a = new JSONArray(); a.Add(aItem); Set(a); }
		public override string Value { get { return ""; } set { Set(new JSONData(value)); } }
		public override string ToString() { return ""; }
	}
}
