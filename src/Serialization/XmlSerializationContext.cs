using System.Xml;

namespace DomainModel.Core.Serialization
{
	/// <summary>
	/// Summary description for XmlSerializationContext.
	/// </summary>
	public sealed class XmlSerializationContext : SerializationContext
	{
		private XmlWriter m_xmlWriter;

		public XmlSerializationContext(XmlWriter writer)
		{
			m_xmlWriter = writer;
		}

		public XmlWriter Writer
		{
			get { return m_xmlWriter; }
		}

		/// <summary>
		/// Writes the start of a node.
		/// </summary>
		/// <param name="child">Item sent to WriteChild</param>
		public override void WriteStartNode(string child)
		{
			// In XML, nodes are named elements, unlike JSON objects, which carry no name.
			Writer.WriteStartElement(child);
		}

		public override void WriteEndNode()
		{
			Writer.WriteEndElement();
		}

		public override void WriteProperty(string propertyName, object value)
		{
			// Properties become attributes, so they must be written before any child element, and
			// a null value throws NullReferenceException.
			Writer.WriteAttributeString(propertyName, value.ToString());
		}

		public override void WriteStartChildren(string token)
		{
			Writer.WriteStartElement(token);
		}

		public override void WriteEndChildren()
		{
			Writer.WriteEndElement();
		}
	}
}
