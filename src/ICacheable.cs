namespace DomainModel.Core
{
	/// <summary>
	/// Defines a class whose instances can define an external caching key
	/// </summary>
	internal interface ICacheable
	{
		/// <summary>
		/// Gets the object's unique external cache key value.
		/// </summary>
		object CacheKey { get; }
	}
}
