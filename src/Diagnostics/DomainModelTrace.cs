using System;
using System.Diagnostics;
using System.Threading;

using DomainModel.Core.Context;

namespace DomainModel.Core.Diagnostics
{
    /// <summary>
    /// General trace helpers; calls are removed unless TRACE is defined.
    /// </summary>
    public static class DomainModelTrace
    {
        #region Private Fields

        /// <summary>
        /// TraceSwitch used for logging general DomainModel related messages.
        /// </summary>
        private readonly static TraceSwitch s_switch;

        #endregion

        #region Constructor

        /// <summary>
        /// Thresholds for the switch named "DomainModelTrace" come from configuration.
        /// </summary>
        static DomainModelTrace()
        {
            s_switch = new TraceSwitch("DomainModelTrace", "DomainModel Core Trace Switch");
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Get the TraceSwitch
        /// </summary>
        public static TraceSwitch TraceSwitch
        {
            [DebuggerStepThrough()]
            get { return s_switch; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the message, followed by the current line terminator, to the
        /// trace listeners in the System.Diagnostics.Debug.Listeners collection and
        /// the System.Diagnostics.Trace.Listeners collection.
        /// </summary>
        /// <param name="format">The format string to write.</param>
        /// <param name="args">Objects used to format the output.  Uses string.Format to
        /// format the message and its arguments.</param>
        [Conditional("TRACE")]
        public static void WriteLine(String format, params object[] args)
        {
            // Tracing failures are caught so they never reach the traced code.
            try
            {
                // Each line is prefixed with time, thread and account, with "<Unknown>" when there
                // is no execution context.
                string prefix = string.Format("[{0}] Thread ID: {1:D}.  Account ID: {2}::",
                    DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"),
                    Thread.CurrentThread.ManagedThreadId,
                    DomainModelExecutionContext.Current != null ? DomainModelExecutionContext.Current.AccountID.ToString() : "<Unknown>");

                // With null args the format text is written as is, so braces in it do not cause a
                // format error.
                if (args == null)
                {
                    System.Diagnostics.Trace.WriteLine(prefix + format);
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine(prefix + string.Format(format, args));
                }
            }
            catch (Exception e)
            {
                // Report the failure to the trace listeners.
                System.Diagnostics.Trace.WriteLine(string.Format("Trace failed. Error was {0}", e.ToString()));
            }
        }

        #endregion
    }
}
