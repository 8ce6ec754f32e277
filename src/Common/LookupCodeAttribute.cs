using System;
using System.Reflection;

namespace DomainModel.Core.Common
{
    /// <summary>
    /// An Enum can use the <c>LookupCode</c> attribute to indicate what corresponds to the code stored in the
    /// database for this data element.  Useful for values that are stored using single letters and codes, but
    /// expand to more meaningful names in the application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class LookupCodeAttribute : Attribute
    {
        string m_code;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupCodeAttribute"/> class.
        /// </summary>
        /// <param name="code">The code used in the database for this value.</param>
        public LookupCodeAttribute(string code)
	    {
		    this.m_code = code;
	    }

        /// <summary>
        /// The code of this Enum that corresponds to the database column used by the ValueControl.
        /// </summary>
        public string Code
	    {
		    get { return m_code; }
		    set { m_code = value; }
	    }

        /// <summary>
        /// Gets the lookup code for the specified Enum value.
        /// </summary>
        /// <param name="enumValue">The Enum value.</param>
        /// <returns>The lookup code for the specified Enum value</returns>
        public static string GetLookupCode(object enumValue)
        {
            //Return the code attribute that corresponds to the selected enum value.
            Type t = enumValue.GetType();
            // Non-enum input yields null rather than a code, so callers must handle a null result.
            if (!t.IsEnum) { return null; }
            string enumName = Enum.GetName(t, enumValue);
            // Enum.GetName returns null for a value with no named member (for example a combined
            // flags value), so such values skip the attribute lookup and fall back to the number.
            FieldInfo fieldInfo = enumName == null ? null : t.GetField(enumName);
            if (fieldInfo != null)
            {
                // Only the first attribute is read; AllowMultiple = false means a field carries at
                // most one.
                LookupCodeAttribute[] a = (LookupCodeAttribute[])fieldInfo.GetCustomAttributes(typeof(LookupCodeAttribute), false);
                if (a.Length > 0)
                {
                    return a[0].Code;
                }
            }

            //If not found, just return the value
            return System.Convert.ToInt32(enumValue).ToString();
        }

        /// <summary>
        /// Gets the enum value that corresponds to the given lookup code.
        /// </summary>
        /// <typeparam name="T">The type of enum to search.</typeparam>
        /// <param name="lookupCode">The lookup code.</param>
        /// <returns>The enum value associated with this lookup code.</returns>
        public static T GetEnumValueFromCode<T>(string lookupCode)
        {
            // A null code is treated as empty, so it can only match a member whose code is the
            // empty string.
            if (lookupCode == null) { lookupCode = string.Empty; }
            //Return the enum value that corresponds to the *code*
            //inside the different possible fields in the database.
            Type t = typeof(T);
            if (!t.IsEnum)
            {
                throw new ArgumentOutOfRangeException("Type must be an Enum");
            }
            foreach (T enumValue in Enum.GetValues(t))
            {
                string enumName = Enum.GetName(t, enumValue);
                FieldInfo fieldInfo = t.GetField(enumName);
                if (fieldInfo != null)
                {
                    LookupCodeAttribute[] a = (LookupCodeAttribute[])fieldInfo.GetCustomAttributes(typeof(LookupCodeAttribute), false);
                    if (a.Length > 0)
                    {
                        // Matching ignores case, so a stored "a" and "A" resolve to the same
                        // member; if two members share a code, the first in Enum.GetValues order
                        // wins.
                        if (String.Compare(a[0].Code, lookupCode, true) == 0) { return enumValue; }
                    }
                    else
                    {
                        // Members without a code match on their name, not their number, so the
                        // numeric string GetLookupCode returns for them does not round-trip here.
                        if (String.Compare(enumValue.ToString(), lookupCode, true) == 0) { return enumValue; }
                    }
                }
            }
            // An unmatched code throws instead of returning a default, so callers reading database
            // values must expect this exception.
            throw new ArgumentOutOfRangeException(string.Format("Lookup Code: {0} not found", lookupCode));
        }
    }
}
