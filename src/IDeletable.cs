/*
 * Contract for objects that can be deleted and report whether they are.
 */
namespace DomainModel.Core
{
	public interface IDeletable
	{
		bool IsDeleted { get; }
		void Delete();
	}
}
