/*
 * Pairs an enum value with display text, by default taken from EnumDisplayTextAttribute, which
 * ToString returns.
 */
using System;

namespace DomainModel.Core.Common {
	public class EnumWrapper<T> {
		private string m_displayValue = string.Empty;
		private object m_enumValue;
		public EnumWrapper(string displayValue, T enumValue) { m_displayValue = displayValue; m_enumValue = enumValue; }
		public EnumWrapper(T enumValue) {
			m_enumValue = enumValue;
			// If T is not an enum type, the cast to Enum throws InvalidCastException.
			m_displayValue = EnumDisplayTextAttribute.GetEnumDisplayText((Enum)m_enumValue);
		}
		public string DisplayValue { get { return m_displayValue; } }
		public T Value { get { return (T)m_enumValue; } }

		/// <summary>
		/// Tries the member name or number first, case-sensitively; on failure it compares each
		/// member's display text exactly, and returns default(T) when nothing matches.
		/// </summary>
		public static T ParseIncludingDisplay(string value) {
			object enumValue = null;
			try { enumValue = Enum.Parse(typeof(T), value); }
			catch { }
			if (enumValue != null)
				return (T)enumValue;
			else {
					// match display value too
					foreach (T option in Enum.GetValues(typeof(T))) {
						if (value == EnumDisplayTextAttribute.GetEnumDisplayText(option)) {
							return option;
						}
					}
			}
			return default(T);
		}


		public override string ToString() {
			return DisplayValue;
		}
	}
}
