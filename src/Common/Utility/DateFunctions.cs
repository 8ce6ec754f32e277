using System;
using System.Text;
using System.Text.RegularExpressions;
using DomainModel.Core.Context;

namespace DomainModel.Core.Common.Utility
{
	/// <summary>
	/// Summary description for DateFunctions.
	/// </summary>
	public static class DateFunctions
	{
		/// <summary>
		/// This matches only "M/D/YYYY" forms with one- or two-digit month and day, for example
		/// "3/7/2024". Any time part fails the match.
		/// </summary>
		private static readonly Regex s_dateOnlyRegex = new Regex("^[0-9]{1,2}/[0-9]{1,2}/[0-9]{4}$");

		private const int IS_DEFINITELY_FUTURE_TIME_THRESHOLD_MINUTES = 15;
		private const int IS_LIKELY_FUTURE_TIME_THRESHOLD_MINUTES = 5;

		/// <summary>
		/// Parses a MMDDYY date into a DateTime object.
		/// </summary>
		/// <param name="dateTime"></param>
		public static DateTime Parse6DigitDate(string dateTime)
		{
			// The reordered text is parsed with the current culture, so "031524" becomes
			// "03/15/24" and relies on a month-first culture. An input shorter than six characters
			// throws.
			return DateTime.Parse(String.Format("{0}/{1}/{2}",
				dateTime.Substring(0, 2),
				dateTime.Substring(2, 2),
				dateTime.Substring(4, 2)));
		}

		/// <summary>
		/// Parses a MMDDYYYY date into a DateTime.
		/// </summary>
		/// <param name="dateTime"></param>
		public static DateTime Parse8DigitDate(string dateTime)
		{
			return DateTime.Parse(String.Format("{0}/{1}/{2}",
				dateTime.Substring(0, 2),
				dateTime.Substring(2, 2),
				dateTime.Substring(4, 4)));
		}

		/// <summary>
		/// Parses a nullable date if it's valid.
		/// </summary>
		/// <param name="dateTime"></param>
		public static DateTime? ParseNullableDate(string dateTime)
		{
			if (String.IsNullOrEmpty(dateTime))
			{
				return null;
			}

			// Input that is neither empty nor parseable throws FormatException instead of
			// returning null.
			return DateTime.Parse(dateTime);
		}

		/// <summary>
		/// Parses a time value appending minutes for non fully-specified time values.
		/// </summary>
		/// <param name="time"></param>
		public static string ParseTime(string time)
		{
			// Any input with a colon is returned unchecked. A bare integer becomes "9:00", so "9"
			// gives "9:00", and any other text throws. A null input throws NullReferenceException.
			if (time.IndexOf(":") > -1)
			{
				return time;
			}

			int hourVal;
			bool isInt = Int32.TryParse(time, out hourVal);

			if (isInt)
			{
				return String.Format("{0}:00", time);
			}
			else
			{
				throw new ArgumentException(String.Format("Unknown time value: {0}", time));
			}
		}

		/// <summary>
		/// Detects if a datetime string actually has a time component or not.
		/// </summary>
		/// <param name="dateTimeString"></param>
		public static bool IsDateValueOnly(string dateTimeString)
		{
			return s_dateOnlyRegex.IsMatch(dateTimeString);
		}

		/// <summary>
		/// Returns a formatted date string in the form of MM/dd/yyyy.
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToDateString(DateTime dateTime)
		{
			return dateTime.ToString("MM/dd/yyyy");
		}

		/// <summary>
		/// Returns a formatted date string in the form of MM/dd/yyyy.
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToDateString(DateTime? dateTime, string unknownText)
		{
			if (dateTime.HasValue && dateTime.HasValue)
			{
				return DateFunctions.ToDateString(dateTime.Value);
			}

			return unknownText;
		}

		/// <summary>
		/// returns a formatted string of the date in the format:  m/d h:mm tt
		/// (with tt in lower case)
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToAbbreviatedDateTimeString(DateTime? dateTime)
		{
			string ret = null;
			if (dateTime.HasValue && dateTime.HasValue)
			{
				// A null input returns null. For example, 14:05 on 3 July gives "7/3 2:05 pm".
				ret = dateTime.Value.ToString("M/d h:mm tt").ToLower();
			}

			return ret;
		}

		/// <summary>
		/// Returns a formatted date string in the form of MM/dd/yyyy. If the date time does not specify
		/// a value, a null reference is returned.
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToDateString(DateTime? dateTime)
		{
			return ToDateString(dateTime, null);
		}

		/// <summary>
		/// Formats the system date with the
		/// standard date string format.
		/// </summary>
		public static string ToDateString()
		{
			return ToDateString(DomainModelExecutionContext.Current.CurrentDate);
		}
	
		/// <summary>
		/// Returns the specified date time in format MM/dd/yyyy hh:mm tt
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToDateTimeString(DateTime dateTime)
		{
			StringBuilder sb = new StringBuilder();
			// The time uses a 12-hour clock with a zero-padded hour, for example "03/07/2024 02:05
			// pm".
			sb.AppendFormat("{0:MM/dd/yyyy hh:mm}", dateTime);
			sb.Append(String.Format(" {0:tt}", dateTime).ToLower());

			return sb.ToString().ToLower();
		}

		/// <summary>
		/// Returns the specified time formatted with a 12-hour clock.
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToTimeString(DateTime dateTime)
		{
			return dateTime.ToString("h:mm tt").ToLower();
		}

		/// <summary>
		/// Returns the specified date time in format MM/dd/yyyy hh:mm tt
		/// </summary>
		/// <param name="dateTime"></param>
		public static string ToDateTimeString(DateTime? dateTime)
		{
			if (dateTime.HasValue)
			{
				return ToDateTimeString(dateTime.Value);
			}

			return null;
		}

		/// <summary>
		/// Given a date of birth and a reference date, returns age in year.
		/// </summary>
		/// <param name="dob">Date of birth of the person.</param>
		/// <param name="date">Date for which age needs to be determinted.</param>
		public static int GetAgeAsOf(DateTime dob, DateTime date)
		{
			// Whole years: one less when the birthday in the year of date is still to come.
			int age = date.Year - dob.Year;
			return date.Date < dob.Date.AddYears(age) ? age - 1 : age;
		}

		/// <summary>
		/// Converts the date time to a minute precision timestamp ( no seconds )
		/// </summary>
		/// <param name="dateTime"></param>
		public static DateTime? ToMinutePrecision(DateTime? dateTime)
		{
			if (!dateTime.HasValue)
			{
				return null;
			}

			return ToMinutePrecision(dateTime.Value);
		}

		/// <summary>
		/// Converts the date time to a minute precision timestamp ( no seconds )
		/// </summary>
		/// <param name="dateTime"></param>
		public static DateTime ToMinutePrecision(DateTime dateTime)
		{
			// This drops seconds and fractional ticks but keeps Kind, for example 10:42:59.9
			// becomes 10:42:00.
			DateTime dt = dateTime.Date;
			dt = dt.AddHours(dateTime.Hour);
			dt = dt.AddMinutes(dateTime.Minute);

			return dt;
		}

		public static FutureDateTimeProbability IsFutureDateTime(DateTime dateTime)
		{
			return IsFutureDateTime(dateTime, null);
		}

		public static FutureDateTimeProbability IsFutureDateTime(DateTime dateTime, DateTime? now)
		{
			if (now == null)
			{
				now = DomainModelExecutionContext.Current.CurrentDateTime;
			}

			// Comparison at minute precision means a time earlier within the same minute is not
			// treated as past.
			if (dateTime.Date < now.Value.Date || ToMinutePrecision(dateTime) < ToMinutePrecision(now.Value))
			{
				// date and time are not in the future
				return FutureDateTimeProbability.DefinitelyNo;
			}

			if (dateTime.Date > now.Value.Date)
			{
				// date is in the future
				return FutureDateTimeProbability.DefinitelyYes;
			}

			// it's on the same date, must calculate minutes

			TimeSpan diff = dateTime - now.Value;
			double totalMinutes = diff.TotalMinutes;

			// The casts truncate, so 15.9 minutes ahead counts as Likely and only 16 or more
			// counts as DefinitelyYes. From 5 to under 16 minutes is Likely, and above 0 but under
			// 5 minutes is Indeterminate.
			if ((int)totalMinutes > IS_DEFINITELY_FUTURE_TIME_THRESHOLD_MINUTES)
			{
				// more than a certain number of minutes 
				return FutureDateTimeProbability.DefinitelyYes;
			}

			if ((int)totalMinutes >= IS_LIKELY_FUTURE_TIME_THRESHOLD_MINUTES)
			{

				// time is at least the threshold set
				return FutureDateTimeProbability.Likely;
			}

			// This is reached when the time falls in the same minute as now but earlier, because
			// seconds pass the minute-precision check above.
			if (totalMinutes <= 0)
			{
				return FutureDateTimeProbability.DefinitelyNo;
			}

			return FutureDateTimeProbability.Indeterminate;
		}
	}
}
