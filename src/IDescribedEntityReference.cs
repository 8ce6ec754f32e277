using BLToolkit.Reflection;
using BLToolkit.EditableObjects;

namespace DomainModel.Core
{
	/// <summary>
	/// Contract for an entity reference with a display description
	/// </summary>
	/// <typeparam name="D" >Domain class to reference</typeparam>
	public interface IDescribedEntityReference<D> : BLToolkit.EditableObjects.ISupportsKey, IEntityReference<D> where D : DomainEntity
	{
		/// <summary>Gets the displayable summary to show for the current instance and/or the referenced entity.</summary>
		string Description { get; }
	}
}
