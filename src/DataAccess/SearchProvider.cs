using System.Collections.Generic;
using BLToolkit.Reflection;

namespace DomainModel.Core.DataAccess
{
	/// <summary>
	/// Abstract search provider, for easily creating new search providers.
	/// </summary>
	public abstract class SearchProvider : BLToolkit.DataAccess.DataAccessBase
	{
		/// <summary>
		/// Reference to the <see cref="DomainModel"/>.
		/// </summary>
		private DomainModel m_model;

		/// <summary>
		/// Where clause provider collection.
		/// </summary>
		private List<IWherePredicateProvider> m_whereProviders;

		/// <summary>
		/// Creates a search provider that is aware of its caller.
		/// </summary>
		/// <param name="model">Domain model parent.</param>
		protected SearchProvider(DomainModel model)
		{
			m_model = model;
			m_whereProviders = new List<IWherePredicateProvider>();
		}

		/// <summary>
		/// Gets the domain model associated with this context.
		/// </summary>
		/// <value>The domain model parent.</value>
		protected DomainModel ParentDomainModel
		{
			get { return m_model; }
		}

		/// <summary>
		/// Creates the init context.
		/// </summary>
		/// <returns>The new init context</returns>
		protected InitContext CreateInitContext()
		{
			// The init context is built from the parent model passed at construction, not from any
			// current context.
			return DomainModel.CreateInitContext(this.ParentDomainModel);
		}

		/// <summary>
		/// Registers the specified where predicate provider.
		/// </summary>
		/// <param name="provider">The provider to register.</param>
		protected void RegisterWherePredicateProvider(IWherePredicateProvider provider)
		{
			// Providers are kept in registration order; duplicates and null are not rejected.
			m_whereProviders.Add(provider);
		}

		/// <summary>
		/// Gets the collection of registered where predicate providers.
		/// </summary>
		/// <value>The where predicate providers.</value>
		protected IList<IWherePredicateProvider> WherePredicateProviders
		{
			get
			{
				// Returns a read-only view of the live list, so later registrations show up in it
				// but callers cannot add through it.
				return m_whereProviders.AsReadOnly();
			}
		}
	}
}
