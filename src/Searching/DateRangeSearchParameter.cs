/*
 * Builds a SQL WHERE fragment that limits one column by an optional start date and an optional end
 * date. The bounds are nullable values whose setters drop the time of day. The constructor also
 * keeps the starting values as defaults, which Reset restores, while Clear empties both bounds.
 * ToString, and through it the owning parameter set, calls CreateWhereClause. That method writes
 * one parenthesized comparison per set bound, joins them with AND, and then appends anything a
 * subclass returns from CreateAdditionalWhereClauseCriteria.
 */
namespace DomainModel.Core.Searching
{
	using System;
	using System.Globalization;
	using System.Text;

    using global::DomainModel.Core;
    using global::DomainModel.Core.Context;

    /// <summary>
    /// Search parameter for a date range.
    /// </summary>
	public class DateRangeSearchParameter : SearchParameterBase
	{
		/// <summary>
		/// Values that Reset restores; they are fixed at construction and never change afterwards.
		/// </summary>
		private DateTime? m_defaultFromDate;
		private DateTime? m_defaultToDate;

		private DateTime? m_fromDate;
		private DateTime? m_toDate;
        /// <summary>
        /// When true, each bound also matches rows whose column is NULL, so a row with no date is
        /// not excluded by the range.
        /// </summary>
        private bool m_includeNullDates;

        private bool m_isFromDateInclusive;
        private bool m_isToDateInclusive;

        /// <summary>
        /// True compares the column directly. False first passes the column through
        /// dbo.ufn_GMTToLocal with the current time zone code and then through dbo.ufn_GetDay.
        /// </summary>
        private bool m_isDateOnly;

		/// <summary>
		/// Defaults go straight into the current bounds without passing through the setters, so a
		/// default with a time part keeps it until Reset runs the setters. The generated SQL prints
		/// only the date part either way.
		/// </summary>
		public DateRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, DateTime? defaultToDate, bool includeNullDates, bool isDateOnly)
			: base(name, Operator.In, field)
		{
			m_defaultFromDate = m_fromDate = defaultFromDate;
			m_defaultToDate = m_toDate = defaultToDate;
            m_includeNullDates = includeNullDates;
            // Both bounds start inclusive, which makes the generated comparisons >= and <=.
            m_isFromDateInclusive = m_isToDateInclusive = true;
            m_isDateOnly = isDateOnly;
		}
        /// <summary>
        /// The shorter overloads fill in includeNullDates = true and isDateOnly = false unless
        /// those are given, and a bound that is not given stays null.
        /// </summary>
        public DateRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, DateTime? defaultToDate): this(name, field, defaultFromDate, defaultToDate, true, false) {}
        public DateRangeSearchParameter(string name, DBField field, bool includeNullDates, bool isDateOnly) : this(name, field, default(DateTime?), default(DateTime?), includeNullDates, isDateOnly) {}
        public DateRangeSearchParameter(string name, DBField field) : this(name, field, default(DateTime?), default(DateTime?), true, false) { }
        public DateRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, bool includeNullDates) : this(name, field, defaultFromDate, default(DateTime?), includeNullDates, false) { }
        public DateRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate) : this(name, field, defaultFromDate, default(DateTime?), true, false) { }

		public DateTime? FromDate
		{
			get { return m_fromDate; }
			// Keeps only the Date part, so a value carrying 14:30 is stored as midnight of the
			// same day; null removes the lower bound.
			set
			{
				if( value == null )
					m_fromDate = null;
				else
					m_fromDate = value.Value.Date;
			}
		}

		public DateTime? ToDate
		{
			get { return m_toDate; }
			set
			{
				if( value == null )
					m_toDate = null;
				else
					m_toDate = value.Value.Date;
			}
		}
        public bool IsFromDateInclusive
        {
            get { return m_isFromDateInclusive; }
            set { m_isFromDateInclusive = value; }
        }
        public bool IsToDateInclusive
        {
            get { return m_isToDateInclusive; }
            set { m_isToDateInclusive = value; }
        }
		public override string ToString()
		{
            return this.CreateWhereClause(this.GetWhereFormat(), null);
		}

		public override bool HasValue
		{
			// True when either bound is set, so a range open on one side still counts as having a
			// value.
			get { return ToDate.HasValue || FromDate.HasValue; }
		}

		public override void Reset()
		{
			// Goes through the setters, so the defaults are cut to dates here, and both bounds
			// become inclusive again.
			FromDate = m_defaultFromDate;
			ToDate = m_defaultToDate;
            m_isFromDateInclusive = m_isToDateInclusive = true;
		}

		public override void Clear()
		{
			// Writes the fields directly. The defaults are ignored and the inclusive flags keep
			// their current values, so HasValue is false until a bound is set again.
			m_fromDate = null;
			m_toDate = null;
		}

        protected override Type ParameterType
        {
            get { return typeof(DateTime); }
        }
        /// <summary>
        /// Example: field F, includeNullDates false, isDateOnly true, both bounds set and the
        /// to-bound made exclusive, yields "(F &gt;= 'from') AND (F &lt; 'to') ", with each date
        /// written as MM/dd/yyyy in the invariant culture. With neither bound set and no extra
        /// criteria, it returns an empty string.
        /// </summary>
        protected override String CreateWhereClause(String format, String value)
        {
            StringBuilder wh = new StringBuilder();

            if (m_fromDate.HasValue)
            {
                if (m_includeNullDates)
                {
                    if (!m_isDateOnly)
                    {
                        // Argument {2} is "=" or empty, turning > into >= for an inclusive bound.
                        // Argument {3} is the time zone code, read from the current execution
                        // context on every call.
                        wh.AppendFormat("({0} IS NULL OR dbo.ufn_GetDay(dbo.ufn_GMTToLocal({0}, '{3}')) >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                    else
                    {
                        wh.AppendFormat("({0} IS NULL OR {0} >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""));
                    }
                }
                else
                {
                    if (!m_isDateOnly)
                    {
                        wh.AppendFormat("(dbo.ufn_GetDay(dbo.ufn_GMTToLocal({0}, '{3}')) >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                    else
                    {
                        wh.AppendFormat("({0} >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""));
                    }
                }
            }
            if (m_toDate.HasValue)
            {
                // The AND is added only after a from-bound, so a range with only a to-bound starts
                // with its own comparison.
                if (wh.Length > 0)
                    wh.Append(" AND ");

                if (m_includeNullDates)
                {
                    if (!m_isDateOnly)
                    {
                        wh.AppendFormat("({0} IS NULL OR dbo.ufn_GetDay(dbo.ufn_GMTToLocal({0}, '{3}')) <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                    else
                    {
                        wh.AppendFormat("({0} IS NULL OR {0} <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""));
                    }
                }
                else
                {
                    if (!m_isDateOnly)
                    {
                        wh.AppendFormat("(dbo.ufn_GetDay(dbo.ufn_GMTToLocal({0}, '{3}')) <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                    else
                    {
                        wh.AppendFormat("({0} <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""));
                    }
                }
            }

            // add additional criteria, if applicable
            string criteria = CreateAdditionalWhereClauseCriteria();
            // Extra criteria are joined with AND when a bound comes before them, and form the
            // whole clause otherwise.
            if (!string.IsNullOrEmpty(criteria))
            {
                if (wh.Length > 0)
                    wh.Append(" AND ");

                wh.AppendFormat(criteria);
            }
                return wh.ToString();
        }

        /// <summary>
        /// Override this to add additional clauses for this parameter
        /// </summary>
        /// <returns></returns>
        protected virtual string CreateAdditionalWhereClauseCriteria()
        {
            // Null means no extra criteria; the IsNullOrEmpty check in CreateWhereClause then
            // skips them.
            return null;
        }
	}
}
