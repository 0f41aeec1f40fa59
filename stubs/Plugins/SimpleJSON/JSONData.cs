// Stand-in for SimpleJSON's JSONData (SimpleJSON plug-in): a string, number, true/false or null value.
using System.IO;

namespace SimpleJSON {
	public class JSONData : JSONNode {
		private string m_Data;
		private bool m_Quoted;   // written back as a JSON string (else as a bare number, true, false or null)

		public JSONData(string aData) { m_Data = aData; m_Quoted = aData != null; }
		internal static JSONData Literal(string text) { var d = new JSONData(text); d.m_Quoted = false; return d; }

		internal bool IsNull { get { return m_Data == null; } }

		public override string Value {
			get { return m_Data ?? ""; }
			set { m_Data = value; m_Quoted = value != null; }
		}
		public override string ToString() { return m_Data == null ? "null" : m_Quoted ? "\"" + Escape(m_Data) + "\"" : m_Data; }
		public override void Serialize(BinaryWriter aWriter) {
			aWriter.Write((byte)JSONBinaryTag.Value);
			aWriter.Write(Value);
		}
	}
}
