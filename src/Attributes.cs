using System;

namespace DomainModel.Core
{
	/// <summary>
	/// Specifies the key in a catalog which corresponds to the attributed item
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public abstract class CatalogKeyAttribute : Attribute
	{
		/// <summary>
		/// The key in the catalog which corresponds to the attributed item
		/// </summary>
		public readonly string CatalogKey;

		/// <summary>
		/// Instantiating a new instance of this attribute specifying the catalog key which corresponds to the attributed item
		/// </summary>
		/// <param name="catalogKey">The key in the catalog which corresponds to the attributed item</param>
		public CatalogKeyAttribute(string catalogKey)
		{
			// The key is stored as given; null or duplicate keys are not rejected here but fail
			// later when added to a catalog dictionary.
			CatalogKey = catalogKey;
		}
	}

	/// <summary>
	/// Provides access to the catalog key attribute within classes inheriting from it
	/// </summary>
	/// <typeparam name="CatalogKeyAttributeT">The type of the inheriting attribute</typeparam>
	public abstract class AttributedCatalogItem<CatalogKeyAttributeT> where CatalogKeyAttributeT : CatalogKeyAttribute
	{
		/// <summary>
		/// Holds the attribute that selected this item, so an item declaring several keys knows
		/// which one it was created for.
		/// </summary>
		private CatalogKeyAttributeT m_Attribute;

		/// <summary>
		/// Instantiates the attributed object with a reference to its catalog key attribute
		/// </summary>
		/// <param name="attribute">The catalog key attribute of this object</param>
		protected AttributedCatalogItem(CatalogKeyAttributeT attribute)
		{
			// Receives the specific attribute matched during catalog lookup, not just the first
			// one on the class.
			m_Attribute = attribute;
		}

		/// <summary>
		/// Gets the item's catalog key attribute
		/// </summary>
		protected CatalogKeyAttributeT Attribute { get { return m_Attribute; } }

		/// <summary>
		/// Gets the item's catalog key
		/// </summary>
		protected string CatalogKey { get { return m_Attribute.CatalogKey; } }
	}
}
