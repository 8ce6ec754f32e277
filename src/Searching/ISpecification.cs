namespace DomainModel.Core.Searching
{
	/// <summary>
	/// A rule that a candidate either satisfies or not.
	/// </summary>
	public interface ISpecification<T>
	{
		bool IsSatisfiedBy(T candidate);
	}
}
