/*
 * Turns a list of DTOs into compact JSON, in which each item is written as a plain array of its
 * values rather than as an object with names. For each runtime item type it uses reflection once
 * to build an ordered list of column readers, and keeps them in m_fieldsMap. ToJSON walks the
 * items, ToObjectArray reads each item's columns through that list, and the resulting array of
 * arrays is serialized.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Linq;
using System.IO;
using Newtonsoft.Json;

namespace DomainModel.Core.DTOs
{
	[Serializable()]
	public class SearchResultDTO<Item> : DTOBase where Item : DTOBase
	{
		List<Item> m_items;
		/// <summary>
		/// Maps each runtime item type to its ordered column readers. It is built in the
		/// constructor when useReflection is true, and ToObjectArray fills it for a type it has not
		/// seen yet.
		/// </summary>
		Dictionary<Type, List<DTOFieldValue>> m_fieldsMap;

		public SearchResultDTO()
			: this(new Item[0])
		{
		}

		public SearchResultDTO(Item item)
			: this(new Item[] { item })
		{
		}

		/// <summary>
		/// Reflection defaults to on, so the column map is ready for the initial items.
		/// </summary>
		public SearchResultDTO(IEnumerable<Item> items)
			: this(items, true)
		{
		}

		public SearchResultDTO(IEnumerable<Item> items, bool useReflection)
		{
			m_items = new List<Item>(items);

			if (useReflection)
			{
				m_fieldsMap = InitReflectionData(items);
			}
		}

		public IList<Item> Items
		{
			// A read-only view of the live list, so changes go through Add or AddRange.
			get { return m_items.AsReadOnly(); }
		}

		public void Add(Item item)
		{
			m_items.Add(item);
		}

		public void AddRange(IEnumerable<Item> items)
		{
			m_items.AddRange(items);
		}

		/// <summary>
		/// The output has no property names. For example, an item whose columns are A=1 and B="x"
		/// becomes [1,"x"], so the reader must know the column order.
		/// </summary>
		public override void ToJSON(TextWriter writer)
		{
			List<Object> items = new List<Object>();

			m_items.ForEach(item => items.Add(ToObjectArray(item)));

			JavaScriptConvert.SerializeObject(writer, items.ToArray(), new JsonConverter[0]);
		}

		public virtual Object[] ToObjectArray(Item item)
		{
			// For an unseen type, m_fieldsMap is replaced by a map built from this one item.
			if (!m_fieldsMap.ContainsKey(item.GetType()))
			{
				m_fieldsMap = InitReflectionData(new Item[] { item });
			}

			List<Object> columns = new List<Object>();

			foreach (DTOFieldValue value in m_fieldsMap[item.GetType()])
			{
				object val = value.GetValue(item);

				columns.Add(val);
			}

			return columns.ToArray();
		}

		static Dictionary<Type, List<DTOFieldValue>> InitReflectionData(IEnumerable<Item> items)
		{
			Dictionary<Type, List<DTOFieldValue>> result = new Dictionary<Type, List<DTOFieldValue>>();

			foreach (Item item in items)
			{
				if (!result.ContainsKey(item.GetType()))
				{
					Type type = item.GetType();
					List<DTOFieldValue> fields = new List<DTOFieldValue>();

					// Build a stack of hierarchical types
					Stack<Type> typeStack = new Stack<Type>();
					typeStack.Push(type);

					Type baseType = type.BaseType;

					// The loop body runs at least once, so the immediate base type is pushed even
					// when it is DTOBase itself.
					do
					{
						typeStack.Push(baseType);
						baseType = baseType.BaseType;
					}
					while (baseType != null && baseType != typeof(DTOBase));

					// Types are popped base-first, so base-class fields come before those of
					// derived classes in the column order.
					while (typeStack.Count > 0)
					{
						Type hierarchicalType = typeStack.Pop();

						foreach (FieldInfo field
									in hierarchicalType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
						{
							// A field marked JsonIgnore is read instead through the first public
							// property whose JSONPropertyName equals the field's name. If no such
							// property exists, the field is left out.
							if (field.GetCustomAttributes(typeof(JsonIgnoreAttribute), true).Length > 0)
							{
								foreach (PropertyInfo property
											in hierarchicalType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
								{
									JSONPropertyNameAttribute[] attrs
											= property.GetCustomAttributes(typeof(JSONPropertyNameAttribute), true) as JSONPropertyNameAttribute[];

									if (attrs != null
												&& attrs.Length > 0
												&& attrs[0].PropertyName == field.Name
									   )
									{
										fields.Add(new DTOFieldValue(property.GetGetMethod()));
										break;
									}
								}
							}
							else
							{
								fields.Add(new DTOFieldValue(field));
							}
						}
					}

					result.Add(item.GetType(), fields);
				}
			}

			return result;
		}

		/// <summary>
		/// Reads one column from either a public field or a property getter, whichever constructor
		/// was used.
		/// </summary>
		class DTOFieldValue
		{
			FieldInfo m_field;
			MethodInfo m_propGet;

			public DTOFieldValue(FieldInfo field)
			{
				m_field = field;
			}

			public DTOFieldValue(MethodInfo propGet)
			{
				m_propGet = propGet;
			}

			public object GetValue(Item item)
			{
				if (m_field != null)
				{
					return m_field.GetValue(item);
				}
				else
				{
					return m_propGet.Invoke(item, null);
				}
			}
		}
	}
}
