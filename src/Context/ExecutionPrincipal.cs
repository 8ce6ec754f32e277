using System;
using System.Security.Principal;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// References a collection of roles and the identity of the executor.
	/// </summary>
	public abstract class ExecutionPrincipal : IPrincipal, IDisposable
	{
		/// <summary>
		/// Gets the execution identity, an implementation decision.
		/// </summary>
		/// <value>The execution identity.</value>
		protected abstract ExecutionIdentity ExecutionIdentity
		{
			get;
		}

		/// <summary>
		/// Gets the identity of the current principal.
		/// </summary>
		/// <returns>The <see cref="T:System.Security.Principal.IIdentity"></see> object associated with the current principal.</returns>
		public System.Security.Principal.IIdentity Identity
		{
			get { return ExecutionIdentity; }
		}

		/// <summary>
		/// Determines whether the current principal belongs to the specified role.
		/// This method's result is determined by the execution identity's
		/// authorization check for the given role.
		/// </summary>
		/// <param name="role">The name of the role for which to check membership. Value is an
		/// <see cref="AuthorizationType"/> enum value.</param>
		/// <returns>
		/// true if the current principal is a member of the specified role; otherwise, false.
		/// </returns>
		public virtual bool IsInRole(string role)
		{
			// Only Authorized counts as membership; OkToCreateOverride and Unauthorized both yield
			// false.
			return (ExecutionIdentity.CheckAuthorization(role) == AuthorizationStatus.Authorized);
		}

		/// <summary>
		/// Gets the current principal's authorized status based on the given role, as
		/// reported by the execution identity. See 
		/// <see cref="M:ExecutionIdentity.CheckAuthorization" /> for more details about creating 
		/// an appropriate AuthorizationStatus response.
		/// </summary>
		/// <param name="role">The name of the role for which to check membership. Value is an
		/// <see cref="AuthorizationType"/> enum value.</param>
		/// <returns>Whether or not the current principal is autherized for the
		/// given role.</returns>
		/// <seealso cref="M:ExecutionIdentity.CheckAuthorization"/>
		public AuthorizationStatus GetAuthorizationStatus(string role)
		{
			// Unlike IsInRole, this keeps OkToCreateOverride distinct, so callers can create an
			// override assignment and check again.
			return ExecutionIdentity.CheckAuthorization(role);
		}

		#region IDisposable Members

		/// <summary>
		/// Releases the resources used by the <see cref="ExecutionPrincipal"/>.
		/// </summary>
		public virtual void Dispose()
		{
			// The abstract getter is read twice; an implementation that builds a new identity per
			// read would dispose a different instance than the one checked.
			if (ExecutionIdentity != null)
			{
				ExecutionIdentity.Dispose();
			}
		}

		#endregion
	}
}
