/*
 * Builds the WHERE condition for a 0/1 flag column from an optional boolean value.
 */
namespace DomainModel.Core.Searching
{
	using System;
	using System.Text;

    using global::DomainModel.Core;

    /// <summary>
    /// Search parameter for searching on an entity's IsActive flag.
    /// </summary>
	public sealed class IsActiveSearchParameter : ScalarSearchParameter<bool>
	{
        public IsActiveSearchParameter(string name, string friendlyName, DBField field, bool? initialValue)
            : base(name, Operator.In, friendlyName, field, initialValue)
        {
        }
        public IsActiveSearchParameter(string name, string friendlyName, DBField field)
            : this(name, friendlyName, field, default(bool?))
        {
        }
        public IsActiveSearchParameter(string name, DBField field)
            : this(name, null, field)
        {
        }

        protected override String CreateWhereClause(String format, String value)
        {
            StringBuilder wh = new StringBuilder();
            // With no value, the clause "(F in (0, 1)) " accepts both states, so the parameter
            // still produces a condition. With a value, true maps to 1 and false to 0.
            if (!this.HasValue)
                wh.AppendFormat("({0} in (0, 1)) ", DBFieldName);
            else
                wh.AppendFormat("({0} = {1}) ", DBFieldName, Value ? 1 : 0);
            return wh.ToString();
        }
	}
}
