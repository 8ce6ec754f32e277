using System;
using System.Security.Principal;
using System.Threading;
using DomainModel.Core.Common;

using BLToolkit.Data;
using BLToolkit.EditableObjects;
using System.Security;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// Represents an execution context for DomainModel entities.
	/// </summary>
	[Serializable]
	public abstract class DomainModelExecutionContext : ISupportsID, IDisposable
	{
		/// <summary>
		/// The execution context guid key.
		/// </summary>
		private const string CONTEXT_KEY = "__DOMAINMODELEXECCONTEXT__";

		/// <summary>
		/// Execution context ID
		/// </summary>
		private Guid m_id;

		/// <summary>
		/// A principal to compare to when checking user access on objects.
		/// </summary>
		private ExecutionPrincipal m_principal;

		/// <summary>
		/// Holds the current time zone.
		/// </summary>
		private TimeZoneInformation m_timeZone;

		/// <summary>
		/// Overridable current date time override delegate.
		/// </summary>
		private CurrentDateTimeHandler m_handler;

		/// <summary>
		/// Gets the current database primary key identifier.
		/// </summary>
		/// <value>The current database primary key identifier.</value>
		public abstract Key UserID { get; }

		/// <summary>
		/// Gets the current client device.
		/// </summary>
		/// <value>The current client device.</value>
		public abstract ClientDevice ClientDevice { get; }

		/// <summary>
		/// Gets the current account identifier.
		/// </summary>
		/// <value>The current account identifier.</value>
		public abstract Key AccountID { get; }

		/// <summary>
		/// Gets the current facility identifier.
		/// </summary>
		/// <value>The current facility identifier, or null for 
		/// account-wide access.</value>
		public abstract Key FacilityID { get; }

		/// <summary>
		/// Gets the DataAccess manager layer.
		/// </summary>
		/// <param name="type">The <see cref="ConnectionType"/> to request.</param>
		/// <returns>The correct <see cref="DbManager"/> instance to use.</returns>
		public abstract DbManager GetDbManager(ConnectionType type);

		/// <summary>
		/// Disposes the DataAccess manager layer.
		/// </summary>
		/// <param name="type">The <see cref="ConnectionType"/> to request.</param>
		public abstract void DisposeDbManager(ConnectionType type);

		/// <summary>
		/// Gets the targeted database based on the connection type.
		/// </summary>
		/// <param name="type">The <see cref="ConnectionType"/> to request.</param>
		/// <returns>The targeted database to use.</returns>
		public abstract Database GetTargetDatabase(ConnectionType type);

		/// <summary>
		/// Gets the time zone, implementation specific.
		/// </summary>
		/// <returns>The time zone (with date and timestamps) of the given 
		/// user, facility or account.</returns>
		protected abstract TimeZoneInformation GetTimeZone();

		/// <summary>
		/// Initializes a new instance of the DomainModelContext, generating a new context identifier.
		/// <see cref="T:DomainModelExecutionContext"/> class.
		/// </summary>
		protected DomainModelExecutionContext()
		{
			// The identifier is fixed for the lifetime of the instance and backs the ID property.
			m_id = Guid.NewGuid();
			// Constructing any subclass makes it the current context at once, replacing any
			// earlier one in the same call context without disposing it. This runs before the
			// subclass constructor body, so Current can be observed before the subclass has
			// finished initialising.
			Current = this;
			m_principal = null;
			m_handler = null;
		}

		/// <summary>
		/// Gets the current time zone.
		/// </summary>
		/// <value>The current time zone.</value>
		public TimeZoneInformation CurrentTimeZone
		{
			get
			{
				// The time zone is resolved once per context and cached; later changes to user,
				// facility or account do not refresh it.
				if (m_timeZone == null)
				{
					m_timeZone = GetTimeZone();
				}

				return m_timeZone;
			}
		}

		/// <summary>
		/// Gets the current date and time.
		/// </summary>
		/// <value>The current date and time.</value>
		public virtual DateTime CurrentDateTime
		{
			get
			{
				if (m_handler != null)
				{
					// When a lock is registered the handler receives the real time-zone time and
					// decides what to return; CurrentDateTimeLock ignores it and returns its fixed
					// value.
					return m_handler(CurrentTimeZone.CurrentDateTime);
				}

				return CurrentTimeZone.CurrentDateTime;
			}
		}

		/// <summary>
		/// Gets a value indicating whether current date time has been locked.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if current date time has been locked; otherwise, <c>false</c>.
		/// </value>
		public bool IsCurrentDateTimeLocked
		{
			get { return m_handler != null; }
		}

		/// <summary>
		/// Gets the current date (with time zero-ed out).
		/// </summary>
		/// <value>The current date.</value>
		public DateTime CurrentDate
		{
			get
			{
				DateTime now = CurrentDateTime;

				// Drops the time part but keeps the date in the context's time zone, e.g. 2:30 on
				// the 5th gives midnight on the 5th.
				return new DateTime(now.Year, now.Month, now.Day);
			}
		}

		/// <summary>
		/// Gets the current system date and time (UTC). This uses the 
		/// system timers to retrieve the current time, and is sometimes
		/// less accurate than <see cref="M:DomainModelExecutionContext.CurrentDateTime" />.
		/// </summary>
		/// <value>The current date and time.</value>
		public DateTime SystemDateTime
		{
			get { return DateTime.UtcNow; }
		}

		/// <summary>
		/// Gets the execution principal, the identity for this context.
		/// </summary>
		/// <value>The execution principal.</value>
		public ExecutionPrincipal ExecutionPrincipal
		{
			get { return m_principal; }
			protected set
			{
				// Also becomes the thread principal, so role checks through
				// Thread.CurrentPrincipal go to this principal's IsInRole.
				m_principal = value;

				// Set current principal
				Thread.CurrentPrincipal = m_principal;
			}
		}

		/// <summary>
		/// Gets an application setting at this tier.
		/// </summary>
		/// <param name="setting">The setting.</param>
		/// <returns>The value of the application setting.</returns>
		public virtual string GetAppSetting(AppSettingType setting)
		{
			return null;
		}

		/// <summary>
		/// Gets an application setting at this tier.
		/// </summary>
		/// <param name="setting">The setting.</param>
		/// <param name="defaultValue">Value to return if
		/// the given setting value is null or empty.</param>
		/// <returns>The value of the application setting.</returns>
		public virtual string GetAppSetting(AppSettingType setting, string defaultValue)
		{
			string value = GetAppSetting(setting);
			return string.IsNullOrEmpty(value) ? defaultValue : value;
		}

		#region ISupportsID Members

		/// <summary>
		/// Returns a unique identifier for this executing context, generated
		/// when the context is created.
		/// </summary>
		/// <value>A unique identifier for the current instance of context.</value>
		public Guid ID
		{
			get { return m_id; }
		}

		#endregion

		/// <summary>
		/// Registers the date time override handler. This allows modification of the value of the 
		/// <see cref="M:DomainModelExecutionContext.CurrentDateTime" /> property. All requests will be routed to this
		/// handler. If this method is to be called again, the 
		/// <see cref="M:DomainModelExecutionContext.RemoveCurrentDateTimeOverride" /> must be called prior.
		/// Only used by tests.
		/// </summary>
		/// <param name="handler">The event handler.</param>
		internal protected void RegisterCurrentDateTimeOverride(CurrentDateTimeHandler handler)
		{
			// The first registered override wins; a second registration while locked is silently
			// ignored rather than nesting or replacing.
			if (!IsCurrentDateTimeLocked)
			{
				m_handler = handler;
			}
		}

		/// <summary>
		/// Removes the date time override handler. This allows the value of the <see cref="M:DomainModelExecutionContext.CurrentDateTime" />
		/// property to be generated again, based off of time zones. Only used by tests.
		/// </summary>
		internal protected void RemoveCurrentDateTimeOverride()
		{
			m_handler = null;
		}

		/// <summary>
		/// Gets the current execution context.
		/// </summary>
		/// <value>The current.</value>
		public static DomainModelExecutionContext Current
		{
			// Returns null when no context has been created for this call, or after Dispose.
			get { return DomainModelCallContext.Current.GetData(CONTEXT_KEY) as DomainModelExecutionContext; }
			protected set { DomainModelCallContext.Current.SetData(CONTEXT_KEY, value); }
		}

		#region IDisposable implementation

		/// <summary>
		/// Disposes the current context, resetting the current security context to the
		/// anonymous one.
		/// </summary>
		public virtual void Dispose()
		{
			m_handler = null;

			// The principal is disposed here, so a principal must not be shared between contexts.
			if (m_principal != null)
			{
				m_principal.Dispose();
			}

			m_principal = null;

			// Leaves the thread with an anonymous Windows principal instead of the disposed one,
			// so later role checks fail rather than touching disposed state.
			Thread.CurrentPrincipal = new System.Security.Principal.WindowsPrincipal(
				System.Security.Principal.WindowsIdentity.GetAnonymous());

			// Clearing Current happens last so the earlier steps still run while this context is
			// the current one; a context that is not the current one leaves Current alone.
			if (Current == this)
				Current = null;
		}

		#endregion
	}
}
