/*
 * Lets BLToolkit map an enum member as nullable: null reads in as the member named Unspecified,
 * matched ignoring case, and that member writes out as null.
 */
using System;
using BLToolkit.Mapping;
using BLToolkit.Reflection;

namespace DomainModel.Core.Common {
	public sealed class DefaultUnspecifiedEnumMemberMapper : MemberMapper {
		public override void SetValue(object o, object value) {
			if (value == null) {
				base.SetValue(o, Enum.Parse(this.MemberAccessor.Type, "Unspecified", true));
			}
			else if (value is string) {
				// Strings are parsed by member name ignoring case; a name not in the enum makes
				// Enum.Parse throw.
				base.SetValue(o, Enum.Parse(this.MemberAccessor.Type, (string)value, true));
			}
			else {
				base.SetValue(o, value);
			}
		}

		public override object GetValue(object o) {
			object rawValue_whenConsideredUnspecified = Enum.Parse(this.MemberAccessor.Type, "Unspecified", true);
			object rawValue = base.GetValue(o);
			if (rawValue.Equals(rawValue_whenConsideredUnspecified)) {
				return null;
			}
			else {
				return rawValue;
			}
		}
	}
}
