/*
 * Attaches display text to enum members and reads it back, falling back to the member's name when
 * no text is attached.
 */
using System;
using System.Reflection;

namespace DomainModel.Core.Common {
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public sealed class EnumDisplayTextAttribute : Attribute {
		public readonly string DisplayText;
		public EnumDisplayTextAttribute(string displayText) { this.DisplayText = displayText; }
		public static string GetEnumDisplayText(object enumValue) {
			string displayText;
			System.Type enumType = enumValue.GetType();
			if (!enumType.IsEnum) {
				// Any value that is not an enum throws ArgumentException here; the format call has
				// no arguments, so the message is passed through unchanged.
				throw new System.ArgumentException(string.Format("Object is not an enumeration", new object[] { }));
			}
			else {
				// A value with no named member, such as combined flags, has no field and is shown
				// as the enum writes it.
				displayText = Enum.GetName(enumType, enumValue) ?? enumValue.ToString();
				FieldInfo fieldInfo = enumType.GetField(displayText);
				if (fieldInfo != null) {
					// AllowMultiple is false, so at most one attribute is found, and its text
					// replaces the member name.
					EnumDisplayTextAttribute[] displayTextAttributes = (EnumDisplayTextAttribute[])fieldInfo.GetCustomAttributes(typeof(EnumDisplayTextAttribute), false);
					if (displayTextAttributes.Length > 0) {
						displayText = displayTextAttributes[0].DisplayText;
					}
				}
			}
			return displayText;
		}
	}
}
