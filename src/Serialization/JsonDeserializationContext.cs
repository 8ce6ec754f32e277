using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DomainModel.Core.Serialization
{
	public sealed class JsonDeserializationContext : DeserializationContext
	{
		private IDictionary m_values;

		public JsonDeserializationContext(string json)
		{
			// The cast requires the JSON root to be an object, and an array or scalar root throws
			// InvalidCastException.
			m_values = (JavaScriptObject)JavaScriptConvert.DeserializeObject(json);
		}

		/// <summary>
		/// Reads the top node and returns a dictionary of its values.
		/// </summary>
		public override IDictionary ReadNode()
		{
			return m_values;
		}

		/// <summary>
		/// Reads a list of child nodes for the specified property.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns>List of items represented by the child node. Each item
		/// is assumed to be its own node here, i.e. the writer writes
		/// WriteStartNode , WriteEndNode for each item.</returns>
		public override List<object> ReadNodeList(string propertyName)
		{
			// This returns null when the property is missing, and throws InvalidCastException if
			// the stored value is not a List<object>.
			return (List<object>)m_values[propertyName];
		}
	}
}
