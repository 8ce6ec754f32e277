/*
 * Contract for objects that expose a single read-only description string.
 */
namespace DomainModel.Core
{
	public interface IDescriptionSource
	{
		string Description { get; }
	}
}
