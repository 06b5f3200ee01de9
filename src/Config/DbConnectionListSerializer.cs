using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace DralaLin.Data.Config
{
	/// <summary>
	/// Contains methods to read and write the config file.
	/// </summary>
	public class DbConnectionListSerializer
	{
		private XmlSerializer s = null;
		private Type type = null;
		/// <summary>
		/// Default constructor for the DbConnectionListSerializer.
		/// </summary>
		public DbConnectionListSerializer()
		{
			type = typeof(DbConnectionList);
			s = new XmlSerializer(type);
		}

    /// <summary>
    /// Read the XML string and convert it to an instance of DbConnectionList.
    /// </summary>
		/// <param name="xml">String which contains the XML information.</param>
		/// <returns>DbConnectionList object.</returns>
		public DbConnectionList Deserialize(string xml)
		{
			TextReader reader = new StringReader(xml);
			return Deserialize(reader);
		}

		/// <summary>
		/// Read the XmlDocument and convert it to an instance of DbConnectionList.
		/// </summary>
		/// <param name="doc">XmlDocument which contains the XML information.</param>
		/// <returns>DbConnectionList object.</returns>
		public DbConnectionList Deserialize(XmlDocument doc)
		{
			TextReader reader = new StringReader(doc.OuterXml);
			return Deserialize(reader);
		}

		/// <summary>
		/// Read the TextReader stream and convert it to an instance of DbConnectionList.
		/// </summary>
		/// <param name="reader">TextReader which contains the XML information.</param>
		/// <returns>DbConnectionList object.</returns>
		public DbConnectionList Deserialize(TextReader reader)
		{
			// The reader is closed afterwards, so a TextReader passed in cannot be reused by the
			// caller.
			DbConnectionList config = (DbConnectionList)s.Deserialize(reader);

			reader.Close();
			return config;
		}

		/// <summary>
		/// Converts the DbConnectionList into an XmlDocument.
		/// </summary>
		/// <param name="config">DbConnectionList.</param>
		/// <returns>XmlDocument representation.</returns>
		public XmlDocument Serialize(DbConnectionList config)
		{
			return Load(BasicSerializer(config));
		}

    private string BasicSerializer(DbConnectionList config)
    {
      TextWriter writer = TextSerializer(config);
      string str = writer.ToString();
      writer.Close();
      return str;
    }

    private TextWriter TextSerializer(DbConnectionList config)
		{
			TextWriter writer = new StringWriter();
			// A fresh serializer is created for every write.
			s = new XmlSerializer(type);
			s.Serialize(writer,config);
			writer.Flush();
			return writer;
		}

    private XmlDocument Load(string str)
    {
      XmlDocument doc = new XmlDocument();
      // Whitespace is kept here so the trimmed reload in Clean sees the text as written.
      doc.PreserveWhitespace = true;
      doc.LoadXml(str);
      return Clean(doc);
    }

    /// <summary>
		/// Converts from standard form to a form pleasing to lazy access.
		/// </summary>
		/// <param name="doc">XmlDocument which has the DbConnectionList XML information.</param>
		/// <returns>Simplified form of the XmlDocument.</returns>
		private XmlDocument Clean(XmlDocument doc)
		{
			// Drops the first node, which is the XML declaration XmlSerializer writes; this
			// assumes the declaration is present.
			doc.RemoveChild(doc.FirstChild);

			XmlNode root = doc.FirstChild;
			foreach(XmlNode node in doc.ChildNodes)
			{
				if (node.NodeType == XmlNodeType.Element)
				{
					root = node;
					break;
				}
			}
			// Removes the xsd and xsi namespace declarations that XmlSerializer adds to the root.
			if (root.Attributes != null)
			{
				XmlAttribute attr = null;
				attr = root.Attributes["xmlns:xsd"];
				if (attr != null)
				{
					root.Attributes.Remove(attr);
				}
				attr = root.Attributes["xmlns:xsi"];
				if (attr != null)
				{
					root.Attributes.Remove(attr);
				}
			}
			// Reloads from the trimmed text so that whitespace left at the edges after the
			// removals goes away.
			doc.LoadXml(doc.OuterXml.Trim());
			return doc;
		}

    public static DbConnectionList ReadFile(string file)
    {
      DbConnectionListSerializer ds = new DbConnectionListSerializer();
      string xml = string.Empty;
      using (StreamReader reader = new StreamReader(file))
      {
        xml = reader.ReadToEnd();
        reader.Close();
      }
      return ds.Deserialize(xml);
    }

    /// <summary>
    /// Overwrites the file. Any failure is swallowed and reported only as false.
    /// </summary>
    public static bool WriteFile(string file, DbConnectionList config)
    {
      bool success = false;
      DbConnectionListSerializer ds = new DbConnectionListSerializer();
      try
      {
        string xml = ds.Serialize(config).OuterXml;
        using (StreamWriter writer = new StreamWriter(file, false))
        {
          writer.Write(xml);
          writer.Flush();
          writer.Close();
        }
        success = true;
      }
      catch { }
      return success;
    }
	}
}
