using System;

namespace DomainModel.Core.Common
{
	/// <summary>
	/// Represents a US state.
	/// </summary>
	[System.Serializable]
	public class USState : ICloneable
	{
		private static readonly USState m_UnspecifiedState = new USState("", "");

		private readonly string m_stateName;
		private readonly string m_postalCode;

		/// <summary>
		/// Initialize the <see cref="USState"/> Instance.
		/// </summary>
		/// <param name="stateName">Name of the state.</param>
		/// <param name="postalCode">The postal code.</param>
		public USState(string stateName, string postalCode)
		{
			m_stateName = stateName;
			m_postalCode = postalCode;
		}

		/// <summary>
		/// Gets the postal code (read-only).
		/// </summary>
		/// <value>The postal code.</value>
		public string PostalCode
		{
			get { return m_postalCode; }
		}

		/// <summary>
		/// Gets the name of the state (read-only).
		/// </summary>
		/// <value>Name of state.</value>
		public string StateName
		{
			get { return m_stateName; }
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			// Exact type match means a subclass instance never equals a base instance, and it
			// ensures the cast below never yields null.
			if (GetType() != obj.GetType())
			{
				return false;
			}
			USState param = obj as USState;
			return param.PostalCode == m_postalCode && param.StateName == m_stateName;
		}

		public override int GetHashCode()
		{
			// Hashing only the postal code stays consistent with Equals, because states that
			// compare equal always share a postal code.
			return m_postalCode.GetHashCode();
		}

		/// <summary>
		/// Returns the Postal Code
		/// </summary>
		public override string ToString()
		{
			return m_postalCode;
		}

		#region ICloneable Members

		public virtual object Clone()
		{
			// Uses the value-comparing == operator, so any instance with an empty name and code
			// clones to the shared placeholder rather than to a copy.
			if (this == UnspecifiedState) return m_UnspecifiedState;
			return new USState(m_stateName, m_postalCode);
		}

		#endregion

		/// <summary>
		/// Gets an instance of a US State by the <see cref="USState.PostalCode"/>
		/// </summary>
		/// <param name="postalCode"> The postal code of the state to create an instance of. </param>
		/// <returns> An instance of <see cref="USState"/> or <see cref="USState.UnspecifiedState"/> if the <paramref name="postalCode"/> is null. </returns>
		public static USState FromPostalCode(string postalCode)
		{
			return FromPostalCode(postalCode, /* throwError = */ true);
		}
		
		public static USState FromPostalCode(string postalCode, bool throwError)
		{
			// Null, empty and whitespace-only input all map to the placeholder instead of reaching
			// the lookup.
			if (postalCode == null || postalCode.Trim() == String.Empty)
			{
				return USState.UnspecifiedState;
			}
			string stateName = USStates.GetStateName(postalCode, throwError);
			// A null name is either rejected or mapped to the placeholder, depending on
			// throwError.
			if (stateName == null)
			{
				if (throwError)
				{
					throw new ArgumentOutOfRangeException(String.Format("Invalid State: {0}", postalCode));
				}
				else
				{
					return USState.UnspecifiedState;
				}
			}

			// The caller's code is kept as given, not trimmed.
			return new USState(stateName, postalCode);
		}

		/// <summary>
		/// Gets an instance of a US State by the <see cref="USState.StateName"/>
		/// </summary>
		/// <param name="stateName"> The name of the state to create an instance of. </param>
		/// <returns> An instance of <see cref="USState"/> or <see cref="UnspecifiedState"/> if the <paramref name="stateName"/> is null. </returns>
		public static USState FromStateName(string stateName)
		{
			if (stateName == null || stateName.Trim() == String.Empty)
			{
				return USState.UnspecifiedState;
			}
			string postalCode = USStates.GetPostalCode(stateName);
			if (postalCode == null)
			{
				throw new ArgumentOutOfRangeException(String.Format("Invalid Postal Code: {0}", stateName));
			}
			return new USState(stateName, postalCode);
		}

		public static USState UnspecifiedState
		{
			get { return m_UnspecifiedState; }
		}

		public static bool operator ==(USState state1, USState state2)
		{
			// If both are null, or both are same instance, return true.
			if (Object.ReferenceEquals(state1, state2))
			{
				return true;
			}
			// The casts to object keep these null checks from calling this operator again.
			if ((object) state1 == null || (object) state2 == null)
			{
				return false;
			}
			return state1.Equals(state2);
		}

		public static bool operator !=(USState state1, USState state2)
		{
			return !(state1 == state2);
		}
	}
}
