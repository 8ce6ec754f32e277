/*
 * Matches rows whose effective period, stored in a from-date column and a to-date column, contains
 * one moment; a NULL in either column leaves that end of the period open. GetWhereValue turns the
 * single value into a SQL expression. CreateWhereClause then places that expression in both
 * comparisons.
 */
namespace DomainModel.Core.Searching
{
	using System;
	using System.Globalization;

    using global::DomainModel.Core;
    using global::DomainModel.Core.Context;

    /// <summary>
    /// Search parameter for an effective on datetime range.
    /// </summary>
	public sealed class EffectiveOnDateTimeSearchParameter : ScalarSearchParameter<DateTime>
	{
        private bool m_considerTime;
        private bool m_localTimeSensitive;
        private DBField m_toDateField;

        public EffectiveOnDateTimeSearchParameter(string name, DBField fromDateField, DBField toDateField, bool considerTime, bool localTimeSensitive)
            : base(name, Operator.Contains, fromDateField)
        {
            m_considerTime = considerTime;
            m_localTimeSensitive = localTimeSensitive;
            m_toDateField = toDateField;
        }

        protected override String GetWhereValue()
        {
            string wValue = null;

            // Without considerTime, only the date part is written as MM/dd/yyyy, so the time of
            // day is dropped.
            if (m_considerTime)
                wValue = base.GetWhereValue();
            else
                wValue = Value.Date.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

            // For a local-time-sensitive value, the text is passed to dbo.ufn_LocalToGMT with the
            // current time zone code. Otherwise the text is only quoted, which is why
            // GetWhereFormat picks the unquoted format.
            if (m_localTimeSensitive)
                wValue = string.Format("dbo.ufn_LocalToGMT('{0}', '{1}')", wValue, DomainModelExecutionContext.Current.CurrentTimeZone.Code);
            else
                wValue = string.Format("'{0}'", wValue);

            return wValue;
        }

        protected override string GetWhereFormat()
        {
            return UNQUOTED_WHERE_FORMAT;
        }

        protected override string CreateWhereClause(String format, String value)
        {
            // Example: from column A, to column B and value V give "(A IS NULL OR A <= V) AND (B
            // IS NULL OR B >= V)".
            return string.Format("({0} IS NULL OR {0} <= {1}) AND ({2} IS NULL OR {2} >= {1})", this.DBFieldName, value, m_toDateField.ToString());
        }

        protected override bool IsValidOperator(Searching.Operator op)
        {
            return op == Operator.Contains;
        }
	}
}
