/*
 * Records, on an enum, a lookup name, singular and plural friendly names and a list of excluded
 * fields, and marks single enum members as excluded. GetLookupEquivalent falls back to the enum's
 * own name when LookupName is unset, and GetLookupExclude reports whether a member's field carries
 * LookupExcludeAttribute.
 */
using System;

namespace DomainModel.Core.Common {
	[AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
	public sealed class LookupTableEquivalentAttribute : Attribute {
		private string m_lookupName;
		private string[] m_intentionallyExcluded;
		private string m_friendlyName;
		private string m_pluralFriendlyName;
		
		/// <summary>
		/// Excluded fields start null; they can only be set through the
		/// IntentionallyExcludedFieldList named argument.
		/// </summary>
		public LookupTableEquivalentAttribute(string lookupName, string friendlyName, string pluralFriendlyName) { m_lookupName = lookupName; m_friendlyName = friendlyName; m_pluralFriendlyName = pluralFriendlyName; }
		public LookupTableEquivalentAttribute(string lookupName, string friendlyName) : this(lookupName, friendlyName, null) { }
		public LookupTableEquivalentAttribute(string lookupName) : this(lookupName, null, null) { }
		public LookupTableEquivalentAttribute() : this(null, null, null) { }
		public string LookupName { get { return this.m_lookupName; } set { this.m_lookupName = value; } }
		public string[] IntentionallyExcludedFields { get { return this.m_intentionallyExcluded; } }
		public string IntentionallyExcludedFieldList { 
			get { 
				if (m_intentionallyExcluded != null) { 
					// Joins the array back with commas, so it round-trips what was set.
					return string.Join(",", m_intentionallyExcluded); 
				} else { 
					return null; 
				} 
			} 
			// Null or empty clears the array; otherwise it splits on commas without trimming, so
			// "A, B" yields "A" and " B".
			set { 
				if (value == null || value == "") { 
					m_intentionallyExcluded = null; 
				} else { 
					m_intentionallyExcluded = value.Split(','); 
				} 
			} 
		}
		/// <summary>
		///   Officer-readable name for a type.
		/// </summary>
		/// <remarks>
		///   e.g., "Case Closure Record".
		/// </remarks>
		public string FriendlyName { get { return this.m_friendlyName; } set { this.m_friendlyName = value; } }
		/// <summary>
		///   Officer-readable plural form of the name for this type.
		/// </summary>
		/// <remarks>
		///   e.g., "Case Closure Records".
		/// </remarks>
		public string FriendlyNamePluralForm { get { if (m_pluralFriendlyName != null) { return (m_pluralFriendlyName); } else if (m_friendlyName != null) { return (m_friendlyName + "s"); } else { return (null); } } set { this.m_pluralFriendlyName = value; } }
		
		public static string GetLookupEquivalent(Type enumType) {
			if (!enumType.IsEnum) {
				// Non-enum types return null rather than throwing, unlike GetEnumDisplayText.
				return null;
			}
				LookupTableEquivalentAttribute[] lookupTableEquivalents = (LookupTableEquivalentAttribute[])enumType.GetCustomAttributes(typeof(LookupTableEquivalentAttribute), false);
				if (lookupTableEquivalents.Length > 0) {
					// An attribute with no LookupName, e.g. a bare [LookupTableEquivalent] on enum
					// Status, resolves to "Status"; an enum without the attribute yields null.
					return lookupTableEquivalents[0].LookupName == null ? enumType.Name : lookupTableEquivalents[0].LookupName;
				} else {
					return null;
				}
		}
	}
	/// <summary>
	/// Although this attribute may be placed on an enum, GetLookupExclude reads it only from the
	/// member's field.
	/// </summary>
	[AttributeUsage(AttributeTargets.Enum | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class LookupExcludeAttribute : Attribute {
		public LookupExcludeAttribute() { }
		public static bool GetLookupExclude(object enumValue) {
			System.Type enumType = enumValue.GetType();
			if (!enumType.IsEnum) {
				// Non-enum values report false; a null value throws at GetType.
				return false;
			}
			// An unnamed value, such as combined flags, has no field and is not excluded.
			string displayText = Enum.GetName(enumType, enumValue) ?? enumValue.ToString();
			System.Reflection.FieldInfo fieldInfo = enumType.GetField(displayText);
			if (fieldInfo != null) {
				LookupExcludeAttribute[] lookupExclude = (LookupExcludeAttribute[])fieldInfo.GetCustomAttributes(typeof(LookupExcludeAttribute), false);
				return lookupExclude.Length > 0;
			} else {
				return false;
			}
		}
	}
}
