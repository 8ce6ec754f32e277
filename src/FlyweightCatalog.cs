using System.Collections.Generic;
using System.Collections.ObjectModel;
using DomainModel.Core.Exceptions;

namespace DomainModel.Core
{
	/// <summary>
	/// Provides a flyweight dictionary mapping catalog codes to instances of the corresponding catalog items
	/// </summary>
	/// <typeparam name="CatalogT">The actual type of the catalog object returned by the singleton</typeparam>
	/// <typeparam name="CatalogKeyT">The type of the catalog key</typeparam>
	/// <typeparam name="CatalogItemT">The type of item either preloaded into the catalog or created from the catalog key on demand</typeparam>
	public abstract class FlyweightCatalog<CatalogT, CatalogKeyT, CatalogItemT>
		where CatalogT : FlyweightCatalog<CatalogT, CatalogKeyT, CatalogItemT>
	{
		private Dictionary<CatalogKeyT, CatalogItemT> m_Catalog;
		private ReadOnlyDictionary<CatalogKeyT, CatalogItemT> m_ReadOnlyCatalog;

		/// <summary>
		/// Instantiates the base catalog
		/// </summary>
		protected FlyweightCatalog()
		{
			// Preloading runs from the base constructor, before any derived constructor body, so
			// overrides must not depend on derived fields being set.
			m_Catalog = new Dictionary<CatalogKeyT, CatalogItemT>();
			m_ReadOnlyCatalog = null;
			PreloadCatalog(m_Catalog);
		}

		/// <summary>
		/// Indexer mapping the catalog code to the relevant item
		/// </summary>
		/// <param name="catalogCode">Catalog key</param>
		/// <returns>Catalog item</returns>
		public CatalogItemT this[CatalogKeyT catalogCode]
		{
			get
			{
				// Look up under the lock, so a read never overlaps a write made in another thread
				CatalogItemT returnValue;
				lock (m_Catalog)
				if (!m_Catalog.TryGetValue(catalogCode, out returnValue))
				{
					// Acquire exclusive access
					lock (m_Catalog)
					{
						// Check for this value having been set before acquiring the lock
						if (!m_Catalog.TryGetValue(catalogCode, out returnValue))
						{
							// Creation happens inside the lock, so a slow or throwing factory
							// blocks other misses; on throw nothing is stored and the next lookup
							// retries.
							returnValue = CreateCatalogItem(catalogCode);
							// Items are created at most once per key through this indexer, so
							// every caller after that gets the same instance.
							m_Catalog[catalogCode] = returnValue;
						}
					}
				}

				// May be null when the factory returns null; that null is cached like any other
				// item.
				return returnValue;
			}
		}

		/// <summary>
		/// Provides a read-only dictionary of this catalog
		/// </summary>
		public ReadOnlyDictionary<CatalogKeyT, CatalogItemT> Items
		{
			get
			{
				// The wrapper is built once over the live dictionary, so later on-demand entries
				// still show through it.
				if (m_ReadOnlyCatalog != null)
					return m_ReadOnlyCatalog;
				// This locks the catalog object itself, a different lock from the one guarding
				// item creation.
				lock (this)
					if (m_ReadOnlyCatalog == null)
						m_ReadOnlyCatalog = new ReadOnlyDictionary<CatalogKeyT, CatalogItemT>(m_Catalog);
				return m_ReadOnlyCatalog;
			}
		}

		/// <summary>
		/// Used at initialization-time to set up the catalog pre-load (if any)
		/// </summary>
		/// <param name="catalog">The catalog dictionary to be pre-loaded</param>
		protected virtual void PreloadCatalog(Dictionary<CatalogKeyT, CatalogItemT> catalog)
		{
		}

		/// <summary>
		/// Called to automatically create a catalog item given its catalog code, if it has not been pre-loaded
		/// </summary>
		/// <param name="catalogCode">The key in the catalog</param>
		/// <returns>A new item constructed from the key</returns>
		protected virtual CatalogItemT CreateCatalogItem(CatalogKeyT catalogCode)
		{
			// With no override, every key that was not preloaded throws.
			throw new Exceptions.InvalidDataException("catalogCode", catalogCode);
		}
	}
}
