/*
 * Sort field that orders an enum column by member name, using a CASE expression built once in the
 * constructor that maps each numeric value of T to its name.
 */
using System;
using System.Text;

namespace DomainModel.Core.Searching
{
    /// <summary>
    /// Summary description for EnumSortField.
    /// </summary>
    public sealed class EnumSortField<T> : SortField
        where T : struct
    {
        private DBField m_enumDBField;

        public EnumSortField(DBField field, string sortAlias)
            : base(null, CreateSortFieldText(field), sortAlias, true, true, false)
        {
            m_enumDBField = field;
        }

        private static string CreateSortFieldText(DBField field)
        {
            StringBuilder sb = new StringBuilder("CASE ");
            sb.Append(field.ToString());

            foreach (T val in Enum.GetValues(typeof(T)))
            {
                // Example: Open = 1 and Closed = 2 give WHEN 1 THEN 'Open' WHEN 2 THEN 'Closed',
                // so rows sort alphabetically by name.
                sb.AppendFormat(" WHEN {0:D} THEN '{1}'", Convert.ToInt32(val), val.ToString());
            }

            sb.Append(" END");

            return sb.ToString();
        }
    }
}
