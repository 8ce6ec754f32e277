using System;
using BLToolkit.EditableObjects;
using BLToolkit.Mapping;

namespace DomainModel.Core
{
	/// <summary>
	/// Maps a key column to a <see cref="Key"/> member and back: NULL is a null key, and a key is
	/// written as its value.
	/// </summary>
	public sealed class KeyValueMemberMapper : MemberMapper
	{
		public override void SetValue(object o, object value)
		{
			base.SetValue(o, value == null || value is DBNull ? null : new Key(value));
		}

		public override object GetValue(object o)
		{
			Key key = base.GetValue(o) as Key;
			return Key.IsInvalidOrNull(key) ? null : key.Value;
		}
	}
}
