using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;

namespace DomainModel.Core.Common.Utility
{
	/// <summary>
	/// Writes messages and exceptions to the event log and to the trace.
	/// </summary>
	public static class EventLogHelper
	{
		static EventLogHelper()
		{
			// The switch level comes from the "tracing" entry in the application configuration.
			s_traceSwitch = new TraceSwitch("tracing", "Trace Switch");
		}

		#region Properties

		private static TraceSwitch TraceSwitch
		{
			get { return s_traceSwitch; }
		}

		public static bool TraceError
		{
			get { return s_traceSwitch.TraceError; }
		}

		public static bool TraceInfo
		{
			get { return s_traceSwitch.TraceInfo; }
		}

		public static bool TraceVerbose
		{
			get { return s_traceSwitch.TraceVerbose; }
		}

		public static bool TraceWarning
		{
			get { return s_traceSwitch.TraceWarning; }
		}

		#endregion

		#region Write an exception to the event log.

		/// <summary>
		/// Writes an exception to the event log.
		/// </summary>
		/// <param name="e">Exception to trace.</param>
		public static void WriteExceptionToEventLog(Exception e)
		{
			string formattedException = StringFunctions.FormatException(e);

			// Failures while writing to the event log, such as missing rights to create a source,
			// are swallowed here so that tracing still happens.
			try
			{
				// try to write to the event log
				string sSource = Assembly.GetEntryAssembly().FullName;
				string sLog = "Application";

				if (!EventLog.SourceExists(sSource))
				{
					EventLog.CreateEventSource(sSource, sLog);
				}

				EventLog.WriteEntry(sSource, formattedException,
					EventLogEntryType.Error, 1);
			}
			catch
			{
				// do nothing
			}

			TraceMessage(TraceLevel.Error, formattedException);
		}

		/// <summary>
		/// Writes an exception to the event log. It attempts to find a specific type
		/// </summary>
		/// <param name="ex"></param>
		/// <param name="exceptionToStartAt"></param>
		public static void TraceException(Exception ex, Type exceptionToStartAt)
		{
			// cycle through inner exceptions until we find the top exception
			Exception toWrite = ex;

			// The match uses the exact type, so subclasses of exceptionToStartAt are not matched.
			// When there is no match, the outermost exception is logged.
			while (toWrite != null && toWrite.GetType() != exceptionToStartAt)
			{
				toWrite = toWrite.InnerException;
			}

			// no inner exception of specified type found
			// just log the exception itself
			if (toWrite == null)
			{
				WriteExceptionToEventLog(ex);
			}
			else
			{
				// let the other method do the work
				WriteExceptionToEventLog(toWrite);
			}
		}

		/// <summary>
		/// Writes the specified exception to the event log.
		/// </summary>
		/// <param name="e"></param>
		public static void TraceException(Exception e)
		{
			WriteExceptionToEventLog(e);
		}

		#endregion

		#region Log a message to the event log

		public static void WriteMessageToEventLog(TraceLevel level, string message)
		{
			WriteMessageToEventLog(level, message, EventLogEntryType.Error);
		}

		/// <summary>
		/// Writes a message to the event log.
		/// </summary>
		/// <param name="message"></param>
		public static void WriteMessageToEventLog(TraceLevel level, string message, EventLogEntryType entryType)
		{
			// Unlike the exception path, nothing here is caught, so a failure to create the source
			// or write the entry reaches the caller and skips the trace.
			string sSource = Assembly.GetEntryAssembly().FullName;
			string sLogType = "Application";

			if (!EventLog.SourceExists(sSource))
			{
				EventLog.CreateEventSource(sSource, sLogType);
			}

			EventLog.WriteEntry(sSource, message, entryType, 1);

			TraceMessage(level, message);
		}

		/// <summary>
		/// Writes a message to the event log.
		/// </summary>
		/// <param name="message"></param>
		public static void WriteMessageToEventLog(string message)
		{
			WriteMessageToEventLog(message, EventLogEntryType.Error); 
		}

        /// <summary>
        /// Writes a message to the event log.
        /// </summary>
        /// <param name="message"></param>
        public static void WriteMessageToEventLog(string message, EventLogEntryType eventType)
        {
            // This is logged at Info trace level whatever the event log entry type is.
            WriteMessageToEventLog(TraceLevel.Info, message, eventType);
        }


		#endregion

		#region Write a message to the debug

		public static void TraceMessage(string message)
		{
			TraceMessage(TraceLevel.Verbose, message);
		}

		public static void TraceValue(string valueName, object value)
		{
			TraceValue(TraceLevel.Verbose, valueName, value);
		}

		public static void TraceMessage(TraceLevel level, string format, params object[] objs)
		{
			TraceMessage(level, String.Format(format, objs));
		}

		public static void TraceMessage(TraceLevel level, string message)
		{
            bool trace = false;

            if (level == TraceLevel.Error && TraceSwitch.TraceError)
            {
                trace = true;
            }
            else if (level == TraceLevel.Info && TraceSwitch.TraceInfo)
            {
                trace = true;
            }
            else if (level == TraceLevel.Verbose && TraceSwitch.TraceVerbose)
            {
                trace = true;
            }
            else if (level == TraceLevel.Warning && TraceSwitch.TraceWarning)
            {
                trace = true;
            }

            if (!trace)
            {
                return;
            }

			Trace.WriteLine(String.Format("{0} - {1}", DateTime.Now, message));
		}


		public static void TraceValue(TraceLevel level, string valueName, object value)
		{
			TraceMessage(level, String.Format("{0} = {1}", valueName, value));
		}

		#endregion

		#region Dumping values

		public static void DumpDictionaryToDebug(IDictionary dict)
		{
			foreach (string k in dict.Keys)
			{
				TraceValue(k, dict[k]);
			}
		}

		#endregion

		#region Trace switch and source init

		private static TraceSwitch s_traceSwitch = null;

		#endregion
	}
}
