using System;
using System.Security.Principal;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// Represents an account based execution identity marker for an instance of
	/// <see cref="T:ExecutionPrincipal"/>.
	/// </summary>
	public abstract class ExecutionIdentity : IIdentity, IDisposable
	{
		/// <summary>
		/// When overridden in a derived class, determines whether the given role
		/// is in the current principal's authorization scope. For the rolemap
		/// of the role, the following return values are possible:
		/// 
		/// <list>
		/// <item><description><see cref="F:AuthorizationStatus.Authorized"/> - if the role was
		/// found to be assigned</description></item>
		/// <item><description><see cref="F:AuthorizationStatus.Unauthorized"/> - if the role
		/// was not assigned, and will never be possible</description></item>
		/// <item><description><see cref="F:AuthorizationStatus.OkToCreateOverride"/> -
		/// if the role was not assigned, but the current principal identity
		/// has the authority to create overriding assignments and do not have an active
		/// assignment override for the given role. In this case, it is OK to update 
		/// authorization claims, and re-verify them.</description></item>
		/// </list>
		/// </summary>
		/// <param name="role">The role of the authorization to check.</param>
		/// <returns><see cref="AuthorizationStatus"/> - Whether the role is authorized, 
		/// can be <see cref="F:AuthorizationStatus.OkToCreateOverride" />, or 
		/// <see cref="F:AuthorizationStatus.Unauthorized" />
		/// </returns>
		public abstract AuthorizationStatus CheckAuthorization(string role);

		#region IIdentity Members

		/// <summary>
		/// When overridden in a derived class, gets the name of the current user.
		/// </summary>
		/// <returns>
		/// The name of the user on whose behalf the code is running.
		/// </returns>
		public abstract string Name
		{
			get;
		}

		/// <summary>
		/// Gets the type of authentication used by this <see cref="ExecutionIdentity"/>.
		/// </summary>
		/// <value>The authentication type name.</value>
		public string AuthenticationType
		{
			// A fixed marker string; every identity derived from this class reports the same
			// authentication type.
			get { return "DomainModel.Core Authentication Type"; }
		}

		/// <summary>
		/// Gets a value indicating whether this instance is always authenticated.
		/// </summary>
		/// <value>
		/// 	<c>true</c>.
		/// </value>
		public bool IsAuthenticated
		{
			// Always true, so the anonymous-or-not decision never comes from this identity; access
			// is decided by CheckAuthorization.
			get { return true; }
		}
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Performs default rituals - not implemented in this base.
		/// </summary>
		public virtual void Dispose()
		{
		}

		#endregion
	}
}
