using System;
using DomainModel.Core.Common;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// Execution context using disposable scope semantics to lock the 
	/// current date time, allowing one to test with a known current state.
	/// </summary>
	public sealed class CurrentDateTimeLock : IDisposable
	{
		private DateTime m_currentDateTime;
		private bool m_isLocking;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CurrentDateTimeLock"/> class, using the 
		/// current date/time specified by the currently active <see cref="T:DomainModelExecutionContext"/>.
		/// </summary>
		public CurrentDateTimeLock()
			: this(DomainModelExecutionContext.Current.CurrentTimeZone)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CurrentDateTimeLock"/> class.
		/// </summary>
		/// <param name="tz">The time zone of current day to use for locking.</param>
		public CurrentDateTimeLock(TimeZoneInformation tz)
			: this(tz.CurrentDateTime)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:CurrentDateTimeLock"/> class.
		/// </summary>
		/// <param name="dateTime">The date time to use for locking.</param>
		public CurrentDateTimeLock(DateTime dateTime)
		{
			m_currentDateTime = dateTime;
			m_isLocking = false;

			// With no context, or a lock already in place, this instance registers nothing and its
			// Dispose leaves the existing lock untouched; this lets locks nest with the outermost
			// one in force.
			if (DomainModelExecutionContext.Current != null &&
				!DomainModelExecutionContext.Current.IsCurrentDateTimeLocked)
			{
				DomainModelExecutionContext.Current.RegisterCurrentDateTimeOverride(GetCurrentDateTime);

				m_isLocking = true;
			}
		}

		private DateTime GetCurrentDateTime(DateTime current)
		{
			return m_currentDateTime;
		}

		#region IDisposable Members

		/// <summary>
		/// Releases resources and unlocks the current date time.
		/// </summary>
		public void Dispose()
		{
			// Only the instance that registered the override removes it, so an inner lock cannot
			// unlock an outer one.
			if (m_isLocking &&
				DomainModelExecutionContext.Current != null)
			{
				DomainModelExecutionContext.Current.RemoveCurrentDateTimeOverride();
			}
		}

		#endregion
	}
}
