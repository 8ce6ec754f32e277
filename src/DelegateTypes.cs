using System;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Transactions;

using BLToolkit.EditableObjects;
using BLToolkit.DataAccess;

namespace DomainModel.Core
{
	/// <summary>
	/// Represents the method that will handle the <see cref="DomainEntity.EntityWarning"/> event.
	/// </summary>
	/// <param name="source">The source of the event.</param>
	/// <param name="args">The <see cref="EntityWarningEventArgs"/>instance containing the event data.</param>
	/// <remarks>
	/// An <b>Entity Warning</b> occurs when the entity's state is checked through a mechanism such
	/// as the <see cref="DomainEntity.IsValid()"/> or some other explicit method call, rather than through
	/// the typical editable object validation or error conditions.
	/// </remarks>
	[Serializable]
	public delegate void EntityWarningHandler(DomainEntity source, EntityWarningEventArgs args);
}
