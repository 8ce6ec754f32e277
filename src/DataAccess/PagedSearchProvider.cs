namespace DomainModel.Core.DataAccess
{
	/// <summary>
	/// Abstract search provider, for easily creating paginated search providers.
	/// </summary>
	public abstract class PagedSearchProvider : SearchProvider
	{
		/// <summary>
		/// Creates a search provider that is aware of its caller.
		/// </summary>
		/// <param name="model">Domain model parent.</param>
		protected PagedSearchProvider(DomainModel model) : base(model) { }
	}
}
