using System.Collections;
using System.Collections.Generic;

namespace DomainModel.Core.Serialization
{
	/// <summary>
	/// Base class for deserializing domain outer traffic.
	/// </summary>
	public abstract class DeserializationContext
	{
		/// <summary>
		/// Reads the top node and returns a dictionary of its values.
		/// </summary>
		public abstract IDictionary ReadNode();

		/// <summary>
		/// Reads a list of child nodes for the specified property.
		/// </summary>
		/// <param name="propertyName"></param>
		/// <returns>List of items represented by the child node. Each item
		/// is assumed to be its own node here, i.e. the writer writes
		/// WriteStartNode , WriteEndNode for each item.</returns>
		public abstract List<object> ReadNodeList(string propertyName);
	}
}
