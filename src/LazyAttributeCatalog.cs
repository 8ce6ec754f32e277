using System;
using System.Collections.Generic;
using System.Reflection;
using DomainModel.Core.Exceptions;

namespace DomainModel.Core
{
	/// <summary>
	/// Creates a flyweight string-keyed catalog from a set of classes with a common attribute.
	/// </summary>
	/// <typeparam name="CatalogT">The actual type of the catalog object returned by the singleton</typeparam>
	/// <typeparam name="CatalogKeyAttributeT">The attribute type defining the catalog key</typeparam>
	/// <typeparam name="CatalogItemT">The base or interface type which is to be the value of each dictionary entry</typeparam>
	/// <example>
	/// To define a catalog:
	/// <code>
	/// public interface IPostalAddressDictionaryItem {
	/// }
	/// 
	/// [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	/// public class PostalAddressDictionaryKeyAttribute : CatalogKeyAttribute {
	///		public PostalAddressDictionaryKeyAttribute(string catalogKey) : base(catalogKey) { }
	/// }
	/// 
	/// public class PostalAddressDictionary : LazyAttributeCatalog&lt;PostalAddressDictionary, PostalAddressDictionaryKeyAttribute, IPostalAddressDictionaryItem&gt; {
	///		private PostalAddressDictionary() { }
	///		public static PostalAddressDictionary Instance { get { return LazySingleton&lt;PostalAddressDictionary&gt;.Instance; } }
	/// }
	/// </code>
	/// </example>
	public abstract class LazyAttributeCatalog<CatalogT, CatalogKeyAttributeT, CatalogItemT> : 
		FlyweightCatalog<CatalogT, string, CatalogItemT>
		where CatalogT : LazyAttributeCatalog<CatalogT, CatalogKeyAttributeT, CatalogItemT>
		where CatalogKeyAttributeT : CatalogKeyAttribute
		where CatalogItemT : class
	{
		// Dictionary of available types in the domain. This will be built the first time a new object is looked up.
		private Dictionary<string, Type> m_AvailableTypes;

		/// <summary>
		/// Initialize the catalog
		/// </summary>
		protected LazyAttributeCatalog()
		{
			// The type map is built lazily on first miss, since scanning assemblies is costly.
			m_AvailableTypes = null;
		}

		/// <summary>
		/// Parameter types for constructor that takes this attribute
		/// </summary>
		private static Type[] s_AttributeConstructorParameters = new Type[] { typeof(CatalogKeyAttributeT) };
		/// <summary>
		/// Parameter types for empty constructor
		/// </summary>
		private static Type[] s_EmptyConstructorParameters = new Type[0];
		/// <summary>
		/// Binding flags for any constructor
		/// </summary>
		private static BindingFlags s_ConstructorBindingFlags =
			BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy | BindingFlags.Instance;

		/// <summary>
		/// Builds a dictionary of the available types deriving from the abstract parent schema element
		/// which are appropriately tagged with the <code>CatalogKeyAttributeT</code> attribute.
		/// </summary>
		private void BuildAvailableTypes()
		{
			// Checked again under the lock so concurrent first misses scan the assemblies only
			// once.
			lock (this)
			{
				// Don't bother if this has been done before
				if (m_AvailableTypes != null)
					return;

				// Filled first and assigned only when complete, so no thread sees a partly built
				// map, and a failed scan leaves it null to be built again.
				Dictionary<string, Type> availableTypes = new Dictionary<string, Type>();

				// Find all types in the domain
				foreach (System.Reflection.Assembly assem in System.AppDomain.CurrentDomain.GetAssemblies())
					if (assem.GetName().Name == "RENBEBEX.DomainModel" || assem.FullName.StartsWith("RENBEBEX.ZenleZa.Presentation"))
						foreach (Type type in assem.GetTypes())
							// Ignore abstract types and types which do not derive from the base class or implement the interface
							if (!type.IsAbstract && (type.IsSubclassOf(typeof(CatalogItemT)) || typeof(CatalogItemT).IsInterface && typeof(CatalogItemT).IsAssignableFrom(type)))
							{
								// If the type is an appropriately typed schema element, add it to the dictionary
								object[] attributes = type.GetCustomAttributes(typeof(CatalogKeyAttributeT), false);
								// A type qualifies only if it has a constructor taking the
								// attribute type or taking no arguments, public or not.
								if (attributes.Length > 0 && (
									type.GetConstructor(s_ConstructorBindingFlags, null,
										LazyAttributeCatalog<CatalogT, CatalogKeyAttributeT, CatalogItemT>.s_AttributeConstructorParameters, null) != null ||
									type.GetConstructor(s_ConstructorBindingFlags, null,
										LazyAttributeCatalog<CatalogT, CatalogKeyAttributeT, CatalogItemT>.s_EmptyConstructorParameters, null) != null))
									foreach (CatalogKeyAttributeT attribute in attributes)
									{
										string key = attribute.CatalogKey;
										// Add throws on a duplicate key, so two classes declaring
										// the same key make the whole scan fail.
										availableTypes.Add(key, type);
									}
							}
				m_AvailableTypes = availableTypes;
			}
		}

		/// <summary>
		/// Create a catalog item from its code
		/// </summary>
		/// <param name="catalogCode">The catalog code string</param>
		/// <returns>A new CatalogItemT object</returns>
		protected override CatalogItemT CreateCatalogItem(string catalogCode)
		{
			// Build the list of eligible event types, if that hasn't already been performed..
			if (m_AvailableTypes == null)
				BuildAvailableTypes();

			// Locate the requested type
			Type type;
			// An unknown key throws the same exception as the base catalog.
			if (!m_AvailableTypes.TryGetValue(catalogCode, out type) || type == null)
				throw new InvalidDataException("catalogCode", catalogCode);

			// Iterate the type's associated attributes to look for the catalog key matching the requested code
			object[] attributes = type.GetCustomAttributes(typeof(CatalogKeyAttributeT), false);
			// Stays null if no constructor is found, and the indexer then caches that null.
			CatalogItemT returnValue = default(CatalogItemT);
			// The attribute matching the code is passed in, so a class with keys "A" and "B"
			// learns which key it was created for.
			foreach (CatalogKeyAttributeT attribute in attributes)
				if (catalogCode == attribute.CatalogKey)
				{
					// Construct an instance either with or without the catalog key attribute as a parameter
					ConstructorInfo ci = type.GetConstructor(
						s_ConstructorBindingFlags, null, s_AttributeConstructorParameters, null);
					// The attribute-taking constructor is preferred over the empty one.
					if (ci != null)
					{
						returnValue = (CatalogItemT)ci.Invoke(new object[] { attribute });
					}
					else
					{
						ci = type.GetConstructor(
							s_ConstructorBindingFlags, null, s_EmptyConstructorParameters, null);
						if (ci != null)
							returnValue = (CatalogItemT)ci.Invoke(new object[] { });
					}

					// Keys are unique per type here, so the first match is the only one.
					break;
				}

			return returnValue;
		}
	}
}
