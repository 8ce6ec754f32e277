using BLToolkit.EditableObjects;
namespace DomainModel.Core
{
	/// <summary>
	/// Defines an activateable entity
	/// </summary>
	public interface IActivatable
	{
		/// <summary>Gets a value indicating whether the current instance is active.</summary>
		bool IsActive { get; }

		/// <summary>
		/// The argument is the target state, not a toggle: true activates and false deactivates.
		/// </summary>
		void Activate( bool isActive );
	}

	/// <summary>
	/// Defines an object that contains many activateable objects
	/// </summary>
	public interface IActivatableManager
	{
		/// <summary>
		/// Sets the new activation state for an object
		/// </summary>
		/// <param name="id">Object key</param>
		/// <param name="isActive">New activation state: true is active</param>
		void ToggleActivation(Key id, bool isActive);
	}
}
