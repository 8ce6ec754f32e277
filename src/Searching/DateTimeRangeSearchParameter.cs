/*
 * Builds a SQL WHERE fragment that limits one column by an optional start moment and an optional
 * end moment, keeping the time of day. The current bounds, the defaults restored by Reset and the
 * inclusive flags behave as in the date-only range. The difference lies in CreateWhereClause. It
 * writes each bound as MM/dd/yyyy hh:mm:ss tt. It either compares the raw column or first passes
 * the column through dbo.ufn_GMTToLocal with the current time zone code. Subclasses can append
 * further conditions through CreateAdditionalWhereClauseCriteria.
 */
namespace DomainModel.Core.Searching
{
	using System;
	using System.Globalization;
	using System.Text;

    using global::DomainModel.Core;
    using global::DomainModel.Core.Context;

    /// <summary>
    /// Search parameter for a date and time range.
    /// </summary>
	public class DateTimeRangeSearchParameter : SearchParameterBase
	{
		private DateTime? m_defaultFromDateTime;
		private DateTime? m_defaultToDateTime;

		private DateTime? m_fromDate;
		private DateTime? m_toDate;
        /// <summary>
        /// When true, each bound also admits rows whose column is NULL.
        /// </summary>
        private bool m_includeNullDates;

        private bool m_isFromDateInclusive;
        private bool m_isToDateInclusive;

        /// <summary>
        /// True compares the column as stored. False wraps the column in dbo.ufn_GMTToLocal with
        /// the current time zone code before comparing.
        /// </summary>
        private bool m_usesUTCParameterValue;
	
		/// <summary>
		/// Both bounds start inclusive. The overloads without usesUTCParamValue pass false, so the
		/// column is wrapped in dbo.ufn_GMTToLocal by default, and the overloads without
		/// includeNullDates pass true.
		/// </summary>
		public DateTimeRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, DateTime? defaultToDate, bool includeNullDates, bool usesUTCParamValue)
			: base(name, Operator.In, field)
		{
			m_defaultFromDateTime = m_fromDate = defaultFromDate;
			m_defaultToDateTime = m_toDate = defaultToDate;
            m_includeNullDates = includeNullDates;
            m_isFromDateInclusive = m_isToDateInclusive = true;
            m_usesUTCParameterValue = usesUTCParamValue;
		}
        public DateTimeRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, DateTime? defaultToDate): this(name, field, defaultFromDate, defaultToDate, true, false) {}
        public DateTimeRangeSearchParameter(string name, DBField field, bool includeNullDates, bool usesUTCParamValue) : this(name, field, default(DateTime?), default(DateTime?), includeNullDates, usesUTCParamValue) {}
        public DateTimeRangeSearchParameter(string name, DBField field) : this(name, field, default(DateTime?), default(DateTime?), true, false) { }
        public DateTimeRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate, bool includeNullDates) : this(name, field, defaultFromDate, default(DateTime?), includeNullDates, false) { }
        public DateTimeRangeSearchParameter(string name, DBField field, DateTime? defaultFromDate) : this(name, field, defaultFromDate, default(DateTime?), true, false) { }

		public DateTime? FromDateTime
		{
			get { return m_fromDate; }
			// Unlike the date-only parameter, the whole value is kept, including the time; null
			// removes the lower bound.
			set
			{
				if( value == null )
					m_fromDate = null;
				else
					m_fromDate = value.Value;
			}
		}

		public DateTime? ToDateTime
		{
			get { return m_toDate; }
			set
			{
				if( value == null )
					m_toDate = null;
				else
					m_toDate = value.Value;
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
			// True when at least one bound is set; SearchParameterSet checks this before it
			// includes the parameter.
			get { return ToDateTime.HasValue || FromDateTime.HasValue; }
		}

		public override void Reset()
		{
			// Restores the construction defaults and makes both bounds inclusive again.
			FromDateTime = m_defaultFromDateTime;
			ToDateTime = m_defaultToDateTime;
            m_isFromDateInclusive = m_isToDateInclusive = true;
		}

		public override void Clear()
		{
			// Empties both bounds without touching the defaults or the inclusive flags; Reset
			// brings the defaults back.
			m_fromDate = null;
			m_toDate = null;
		}

        protected override Type ParameterType
        {
            get { return typeof(DateTime); }
        }
        /// <summary>
        /// The hh and tt pattern gives a 12-hour clock, and the invariant culture fixes the AM and
        /// PM designators. Example: field F, includeNullDates true, usesUTCParamValue true, and
        /// only an exclusive to-bound at 14:30 yields "(F IS NULL OR F &lt; 'MM/dd/yyyy 02:30:00
        /// PM') ".
        /// </summary>
        protected override String CreateWhereClause(String format, String value)
        {
            StringBuilder wh = new StringBuilder();

            if (m_fromDate.HasValue)
            {
                if (m_includeNullDates)
                {
                    if (m_usesUTCParameterValue)
                    {
                        wh.AppendFormat("({0} IS NULL OR {0} >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""));
                    }
                    else
                    {
                        // {2} adds "=" for an inclusive bound. {3} is the time zone code of the
                        // current execution context, read on every call.
                        wh.AppendFormat("({0} IS NULL OR dbo.ufn_GMTToLocal({0}, '{3}') >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                }
                else
                {
                    if (m_usesUTCParameterValue)
                    {
                        wh.AppendFormat("({0} >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""));
                    }
                    else
                    {
                        wh.AppendFormat("(dbo.ufn_GMTToLocal({0}, '{3}') >{2} '{1}') ", DBFieldName, m_fromDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isFromDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                }
            }
            if (m_toDate.HasValue)
            {
                // AND is written only after a from-bound, so a range with only a to-bound has no
                // leading AND.
                if (wh.Length > 0)
                    wh.Append(" AND ");

                if (m_includeNullDates)
                {
                    if (m_usesUTCParameterValue)
                    {
                        wh.AppendFormat("({0} IS NULL OR {0} <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""));
                    }
                    else
                    {
                        wh.AppendFormat("({0} IS NULL OR dbo.ufn_GMTToLocal({0}, '{3}') <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                }
                else
                {
                    if (m_usesUTCParameterValue)
                    {
                        wh.AppendFormat("({0} <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""));
                    }
                    else
                    {
                        wh.AppendFormat("(dbo.ufn_GMTToLocal({0}, '{3}') <{2} '{1}') ", DBFieldName, m_toDate.Value.ToString("MM/dd/yyyy hh:mm:ss tt", CultureInfo.InvariantCulture), (m_isToDateInclusive ? "=" : ""), DomainModelExecutionContext.Current.CurrentTimeZone.Code);
                    }
                }
            }

            // add additional criteria, if applicable
            string criteria = CreateAdditionalWhereClauseCriteria();
            // Subclass criteria are joined with AND after any bound, or make up the whole clause
            // when no bound is set.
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
            // Null leaves the clause with only the bound comparisons.
            return null;
        }
	}
}
