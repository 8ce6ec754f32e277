namespace DomainModel.Core
{
	/// <summary>
	/// A member whose contents (the items of a list, say) DomainEntity validates when it performs deep
	/// validation.
	/// </summary>
	public interface IValidatableContents
	{
		void ValidateContents();
	}
}
