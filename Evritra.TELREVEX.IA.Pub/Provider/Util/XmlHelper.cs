using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Provider.Util
{
	/// <summary>
	/// 采集器的快照写入器: GATHERED_DATA / SECTION ID / TABLE ID COLS / ROW ID / STR|ASC|DEC ID,
	/// 每个 TABLE 和 SECTION 以 CHK (内容的 MD5) 结束, 供 XMLCompare 比较
	/// </summary>
	public class XmlHelper
	{
		private XmlTextWriter writer;
		private StringBuilder sectionData;
		private StringBuilder tableData;

		public void CreateXml(string path)
		{
			writer = new XmlTextWriter(path, Encoding.UTF8);
			writer.WriteStartDocument();
			writer.WriteStartElement("GATHERED_DATA");
		}

		public void CloseXml()
		{
			if (writer == null)
				return;
			writer.WriteEndDocument();
			writer.Close();
			writer = null;
		}

		public void CreateSection(string id)
		{
			writer.WriteStartElement("SECTION");
			writer.WriteAttributeString("ID", id);
			sectionData = new StringBuilder();
		}

		public void CloseSection()
		{
			WriteCHK(sectionData);
			writer.WriteEndElement();
		}

		public void CreateTable(string id)
		{
			writer.WriteStartElement("TABLE");
			writer.WriteAttributeString("ID", id);
			tableData = new StringBuilder(id);
		}

		public void InsertCols(int count)
		{
			writer.WriteAttributeString("COLS", XmlConvert.ToString(count));
		}

		public void CloseTable()
		{
			sectionData.Append(WriteCHK(tableData));
			writer.WriteEndElement();
		}

		public void CreateRow()
		{
			CreateRow("");
		}

		public void CreateRow(string id)
		{
			writer.WriteStartElement("ROW");
			writer.WriteAttributeString("ID", id);
			tableData.Append('\n');
		}

		public void CloseRow()
		{
			writer.WriteFullEndElement();
		}

		public void InsertSTR(string id, string value)
		{
			InsertItem("STR", id, value);
		}

		public void InsertASC(string id, string value)
		{
			InsertItem("ASC", id, value);
		}

		public void InsertDEC(string id, int value)
		{
			InsertItem("DEC", id, XmlConvert.ToString(value));
		}

		private void InsertItem(string type, string id, string value)
		{
			writer.WriteStartElement(type);
			writer.WriteAttributeString("ID", id);
			writer.WriteString(value);
			writer.WriteFullEndElement();
			tableData.Append(id).Append('=').Append(value).Append('\t');
		}

		private string WriteCHK(StringBuilder data)
		{
			byte[] hash;
			using (MD5 md5 = MD5.Create())
			{
				hash = md5.ComputeHash(Encoding.UTF8.GetBytes(data.ToString()));
			}
			string chk = BitConverter.ToString(hash).Replace("-", "");
			writer.WriteElementString("CHK", chk);
			return chk;
		}
	}
}
