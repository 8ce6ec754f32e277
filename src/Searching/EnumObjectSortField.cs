/*
 * Base for calculated sort fields that order a column through a SQL CASE expression. The
 * expression maps each stored value of the column to a sort string, and the subclass supplies the
 * value set through AllValues.
 */
using System.Collections.Generic;
using System.Text;

namespace DomainModel.Core.Searching
{
    /// <summary>
    /// Summary description for EnumObjectSortField.
    /// </summary>
    public abstract class EnumObjectSortField<T> : SortField
        where T : ISortAliasProvider
    {
        private DBField m_field;
        private string m_sortField;

        protected abstract IEnumerable<T> AllValues
        {
            get;
        }

        /// <summary>
        /// The base gets a null table and an empty field name because FieldName is overridden. With
        /// an alias, the sort clause uses the alias; otherwise it uses the CASE text.
        /// </summary>
        public EnumObjectSortField(DBField field, string sortAlias)
            : base(null, string.Empty, sortAlias, true, true, false)
        {
            m_field = field;
        }

        /// <summary>
        /// Name of all field to sort on.
        /// </summary>
        public override string FieldName
        {
            get
            {
                // The CASE text is built on first read and cached, so AllValues is enumerated once
                // per instance.
                if (m_sortField == null)
                {
                    m_sortField = CreateSortFieldText();
                }

                return m_sortField;
            }
        }

        private string CreateSortFieldText()
        {
            StringBuilder sb = new StringBuilder("CASE ");
            sb.Append(m_field.ToString());

            foreach (T val in AllValues)
            {
                // Example: Orders.Status with values 1→'A' and 2→'B' gives CASE Orders.Status WHEN
                // 1 THEN 'A' WHEN 2 THEN 'B' END.
                sb.AppendFormat(" WHEN {0} THEN '{1}'", val.UnderlyingValue, val.SortValue);
            }

            sb.Append(" END");

            return sb.ToString();
        }
    }
}
