using System;
using System.Diagnostics;

namespace DomainModel.Core.Diagnostics
{
    /// <summary>
    /// This listener will write trace information to the ZenleZa event log.
    /// </summary>
    public class ZenleZaEventLogTraceListener : TraceListener
    {
        /// <summary>
        /// Entries go to the log named in the constructor argument, or to "ZenleZa" when no log is
        /// given.
        /// </summary>
        private EventLog m_eventLog;

        /// <summary>
        /// Creates the listener for the given event log and source.
        /// </summary> 
        /// <param name="logAndSource">Either "log|source" or just the source name.</param>
        public ZenleZaEventLogTraceListener(String logAndSource)
        {
            // Input "Application|MyApp" uses log "Application" with source "MyApp"; text after a
            // second '|' is ignored.
            if (logAndSource.Contains("|"))
            {
                // log name and source name
                m_eventLog = new EventLog(logAndSource.Split(new char[] { '|' })[0]);

                m_eventLog.Source = logAndSource.Split(new char[] { '|' })[1];
            }
            else
            {
                // With no '|', the whole string is the source and the log name is fixed.
                m_eventLog = new EventLog("ZenleZa");
                m_eventLog.Source = logAndSource;
            }
        }        

        /// <summary>
        /// Writes the message to the destination.
        /// </summary> 
        /// <param name="message">The message to write.</param>
        public override void Write(String message)
        {
            m_eventLog.WriteEntry(message, EventLogEntryType.Information);
        }

        /// <summary>
        /// Writes the message, followed by the current line terminator.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void WriteLine(String message)
        {
            
            // Messages containing "Error was" are logged as errors and written directly rather
            // than through Write, so they keep the Error type.
            if (message.Contains("Error was"))
            {
                m_eventLog.WriteEntry(message + Environment.NewLine, EventLogEntryType.Error);
                return;
            }

            Write(message + Environment.NewLine);
        }

        /// <summary>
        /// Signals that a failure has occurred, which results in the formatted output
        /// being emitted.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void Fail(String message)
        {
            m_eventLog.WriteEntry(message, EventLogEntryType.Error);
        }

        /// <summary>
        /// Signals that a failure has occurred, which results in the formatted output
        /// being emitted.
        /// </summary>
        /// <param name="message">The message to write.</param>
        public override void Fail(String message, String detailMessage)
        {
            m_eventLog.WriteEntry(message + Environment.NewLine + detailMessage, EventLogEntryType.Error);
        }

        public override void WriteLine(String message, String category)
        {
            // A category naming an EventLogEntryType member such as "Warning" gives the entry its
            // type; any other category is written before the message, as a plain line.
            EventLogEntryType eventEntryType;
            if (!Enum.TryParse(category, out eventEntryType))
            {
                base.WriteLine(message, category);
                return;
            }
            m_eventLog.WriteEntry(message, eventEntryType);
        }
    }
}
