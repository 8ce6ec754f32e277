using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace DomainModel.Core.DTOs
{
	/// <summary>
	/// A data transfer object: plain data that writes itself as JSON.
	/// </summary>
	[Serializable()]
	public abstract class DTOBase
	{
		public virtual void ToJSON(TextWriter writer)
		{
			JsonSerializer.CreateDefault().Serialize(writer, this);
		}
	}

	/// <summary>
	/// A list of data transfer objects.
	/// </summary>
	[Serializable()]
	public class DTOList<T> : List<T> where T : DTOBase
	{
	}

	/// <summary>
	/// Names the field (one marked JsonIgnore) whose value this property gives in its place.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class JSONPropertyNameAttribute : Attribute
	{
		public readonly string PropertyName;

		public JSONPropertyNameAttribute(string propertyName)
		{
			PropertyName = propertyName;
		}
	}
}
