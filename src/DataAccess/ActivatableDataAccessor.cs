/*
 * Lets an accessor switch an entity between active and inactive states through a stored procedure
 * whose name comes from GetSpName with the action "ToggleActivation".
 */
using BLToolkit.DataAccess;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using DomainModel.Core.Context;
using DomainModel.Core.DataAccess;

namespace DomainModel.Core.DataAccess
{
    public abstract class ActivatableDataAccessor<T, A> : DataAccessorBase<T, A>
            where T : DomainEntity
            where A : DataAccessor<T, A>
    {
        protected ActivatableDataAccessor(InitContext ctx)
            : base(ctx)
        {
        }

        /// <summary>
        /// Toggles the given item to either an Active or Inactive state.
        /// </summary>
        protected internal virtual void ToggleActivation(Key id, bool isActive)
        {
            // Passes the current user ID, the key and the flag in that order, and reads no result
            // from the command.
            DataAccessContext.Current.SetSpCommand(this.GetSpName("ToggleActivation"), DomainModelExecutionContext.Current.UserID, id, isActive).ExecuteNonQuery();
        }
    }
}
