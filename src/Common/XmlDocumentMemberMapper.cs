using System;
using System.Data;
using System.Xml;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace DomainModel.Core.Common
{
	/// <summary>
	/// Maps an XmlDocument member to and from its xml text
	/// </summary>
	public sealed class XmlDocumentMemberMapper : MemberMapper
	{
		public override void SetValue(object o, object value)
		{
			//known (current) candidates - XmlDocument
			//setting a new value, determine if the data is an XmlDocument, String, or something else...
			if (value == null)
			{
				base.SetValue(o, value);
			}
			else if (value is string)
			{
				XmlDocument result = new XmlDocument();
				result.XmlResolver = null;
				// Loading the string throws XmlException on malformed text, and nothing is stored
				// in that case. Non-string values are stored as given.
				result.LoadXml((string)value);
				base.SetValue(o, result);
			}
			else
			{
				base.SetValue(o, value);
			}
		}

		public override object GetValue(object o)
		{
			object result = base.GetValue(o);

			if (result != null && result is XmlDocument)
			{
				return ((XmlDocument)result).OuterXml;
			}

			// Anything stored that is not an XmlDocument reads back as null.
			return null;
		}
	}
}
