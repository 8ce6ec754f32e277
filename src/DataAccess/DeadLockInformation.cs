namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This class contains information regarding a current deadlock retry.  
    /// </summary>
    public sealed class DeadLockInformation
    {
        #region Private Fields

        /// <summary>
        /// This boolean is true if the DataAccess layer should try to recreate the
        /// method call, false otherwise.
        /// </summary>
        private bool m_needDeadLockRetry;

        /// <summary>
        /// This field will tell the current count of how many times the method has been retried.
        /// </summary>
        private int m_deadlockRetryCount;

        #endregion

        #region Public Properties

        /// <summary>
        /// This property will tell the DAL whether or not it needs to retry the method.
        /// </summary>
        public bool NeedDeadLockRetry
        {
            // Set by OnCatch on a root deadlock; read by OnFinally to decide on a retry.
            get { return m_needDeadLockRetry; }
            set { m_needDeadLockRetry = value; }
        }

        /// <summary>
        /// This property will tell the DAL new many times the method has been retried.
        /// </summary>
        public int DeadlockRetryCount
        {
            get { return m_deadlockRetryCount; }
            // Compared against the retry limit; reset to zero only by Clear after a successful
            // commit.
            set { m_deadlockRetryCount = value; }
        }

        #endregion

        #region Public Utility Methods

        /// <summary>
        /// This method will clear all the member variables to their default values.  This
        /// should be called when the retry is done successfully.  
        /// </summary>
        public void Clear()
        {
            // Set the member variables to their default values.
            this.m_needDeadLockRetry = false;
            // Clearing after a commit resets the budget, so each new root operation gets the full
            // retry count.
            this.m_deadlockRetryCount = 0;
        }

        #endregion
    }
}
