/*
 * A JSON array node backed by a list, keeping child order for indexing, enumeration, text output
 * and binary serialization. Reads outside the list return a placeholder node linked to this array
 * instead of failing, while writes outside the list append.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace SimpleJSON {
  public class JSONArray : JSONNode, IEnumerable {
    private List<JSONNode> m_List = new List<JSONNode>();
    public override JSONNode this[int aIndex] { 
			get {
				if (aIndex<0 || aIndex >= m_List.Count)
					return new JSONLazyCreator(this);
				return m_List[aIndex]; 
			}
			set {
				if (aIndex<0 || aIndex >= m_List.Count)
					m_List.Add(value);
				else
					m_List[aIndex] = value; 
			}
		}

		/// <summary>
		/// Arrays have no keys: reading by key returns a placeholder, and writing by key or calling
		/// Add with a key appends, ignoring the key.
		/// </summary>
		public override JSONNode this[string aKey] { 
			get{ return new JSONLazyCreator(this);} 
			set{ m_List.Add(value); }
		}

		public override int Count
		{
			get { return m_List.Count; }
		}

		public override void Add(string aKey, JSONNode aItem)
		{
			m_List.Add(aItem);
		}

		/// <summary>
		/// Returns null for an out-of-range index instead of throwing.
		/// </summary>
		public override JSONNode Remove(int aIndex)
		{
			if (aIndex < 0 || aIndex >= m_List.Count)
				return null;
			JSONNode tmp = m_List[aIndex];
			m_List.RemoveAt(aIndex);
			return tmp;
		}

		public override JSONNode Remove(JSONNode aNode)
		{
			m_List.Remove(aNode);
			return aNode;
		}
	
		public override IEnumerable<JSONNode> Childs { get {
			foreach(JSONNode N in m_List)
				yield return N;
		}}


		public IEnumerator GetEnumerator() {
			foreach (JSONNode N in m_List)
				yield return N;
		}
		public override string ToString()
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				// The length test skips the separator before the first item, since the text is
				// still just "[ " at that point.
				if (tmp.Length > 2)
					tmp += ", ";
				tmp += N.ToString();
			}
			tmp += " ]";
			return tmp;
		}
		public override string ToString(string aPrefix)
		{
			string tmp = "[ ";
			foreach (JSONNode N in m_List)
			{
				if (tmp.Length > 3)
					tmp += ", ";
				tmp += "\n" + aPrefix + "   ";
				tmp += N.ToString(aPrefix+"   ");
			}
			tmp += "\n" + aPrefix + "]";
			return tmp;
		}
		/// <summary>
		/// Writes the array tag, then the item count, then each item in order, so a reader knows
		/// how many children follow.
		/// </summary>
		public override void Serialize (System.IO.BinaryWriter aWriter)
		{
			aWriter.Write((byte)JSONBinaryTag.Array);
			aWriter.Write(m_List.Count);
			for(int i = 0; i < m_List.Count; i++)
				m_List[i].Serialize(aWriter);
		}
	}
	// End of JSONArray
}
