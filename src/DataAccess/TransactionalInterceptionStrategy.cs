using System;
using System.Reflection;
using System.Data.SqlClient;
using System.Transactions;

using BLToolkit.Aspects;
using BLToolkit.DataAccess;

using DomainModel.Core.Context;
using DomainModel.Core.Diagnostics;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This is an implementation of an InterceptionStrategy that (possibly) tries to
    /// create a new Transaction (if it's a new method scope and the method has a 
    /// TransactionRequired attribute).
    /// </summary>
    internal sealed class TransactionalInterceptionStrategy : InterceptionStrategy
    {
        #region Constants

        /// <summary>
        /// This is the name of the slot used to store the Transaction information.
        /// </summary>
        private const string SLOT_NAME = "DB_TRANSACTION_SLOT";

        /// <summary>
        /// This is the name of the slot used to store the Deadlock information.
        /// </summary>
        private const string DEADLOCK_SLOT_NAME = "DEADLOCK_SLOT";

        /// <summary>
        /// Maximum retries when a transaction comes up against a deadlock.
        /// </summary>
        private const int DEAD_LOCK_RETRY_MAX = 5;

        #endregion

        #region Public Overrides

        /// <summary>
        /// This will setup the data access context and transaction information behaviors.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public override void OnBeforeCall(InterceptCallInfo info)
        {
            // Get the transaction information from the local thread store.  We'll need to
            // determine if we need to create a transaction or not or if we're in a re-entrant
            // call and we don't want to do anything at all.
            TransactionInformation transInfo = DomainModelCallContext.Current.GetData(SLOT_NAME) as TransactionInformation;

            // First check if the transaction information is null.  If it is then we know that 
            // we haven't called OnBeforeCall with a transaction information present yet.
            if (transInfo == null)
            {
                // The first intercepted call with no transaction data becomes the transaction
                // root; its constructor opens the TransactionScope immediately.
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    TransactionMgmtTrace.WriteLine("Creating Explicit Transaction for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                }

                // Create new transaction information.  The constructor will create the transaction scope.
                CreateNewTransactionInformation(info);
            }
            else
            {
                // Only do something if we're at the transaction root and we're a reentrant
                // call.
                if (transInfo.IsTransactionRoot(info))
                {
                    // Need to increment reentrant count to know to not do
                    // anything on OnFinally
                    transInfo.EnterReentrantCall();
                }	
            }

            // Call the base which will setup the DataAccessContext if needed.
            base.OnBeforeCall(info);
        }

        /// <summary>
        /// This will commit the transaction if the current transaction is the root
        /// entry point method that committed the transaction.   It will also clear
        /// the transaction information if it is the root since no other code needs
        /// to be executed after the method that started the transaction has exited.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public override void OnAfterCall(InterceptCallInfo info)
        {
            // Call the base first in case it needs to do something.
            base.OnAfterCall(info);

            // This runs only on success, so a root that reaches here commits; nested calls find a
            // root that is not themselves and do nothing.
            TransactionInformation transInfo = DomainModelCallContext.Current.GetData(SLOT_NAME) as TransactionInformation;

            // If the transaction information is not null, and we are the root of transaction
            // and we need a transaction, 
            if (transInfo != null && transInfo.IsTransactionRoot(info) && transInfo.HasTransactionScope)
            {
                // Transaction.Current is read only while tracing, and only before Commit disposes
                // the scope.
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    TransactionMgmtTrace.WriteLine("Committing Explicit Transaction for method {0}::{1}.  Transaction Distributed ID: {2}, Transaction Local ID: {3}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name,
                        System.Transactions.Transaction.Current.TransactionInformation.DistributedIdentifier, System.Transactions.Transaction.Current.TransactionInformation.LocalIdentifier);
                }

                // Commit the transaction.
                transInfo.Commit();

                // If no exception was thrown, we know it's safe to clear the Deadlock Information.
                GetDeadLockInfo().Clear();
            }
        }

        /// <summary>
        /// This will rollback the transaction if the transaction is the root transaction
        /// that causes the rollback.  It will also check to see if the exception that
        /// was caused was due to a DeadLock and theoretically be able to retry this
        /// method.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public override void OnCatch(InterceptCallInfo info)
        {
            // transInfo is dereferenced without a null check, so this relies on OnBeforeCall of
            // this strategy having stored it.
            TransactionInformation transInfo = DomainModelCallContext.Current.GetData(SLOT_NAME) as TransactionInformation;

            // If we are the root of transaction and we need a transaction, 
            if (transInfo.IsTransactionRoot(info) && transInfo.HasTransactionScope)
            {
                // Only the root rolls back; an exception in a nested call propagates up and the
                // root's own OnCatch disposes the scope.
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    TransactionMgmtTrace.WriteLine("Rolling back Explicit Transaction for method {0}::{1}.  Transaction Distributed ID: {2}, Transaction Local ID: {3}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name,
                        System.Transactions.Transaction.Current.TransactionInformation.DistributedIdentifier, System.Transactions.Transaction.Current.TransactionInformation.LocalIdentifier);
                }

                // Rollback the transaction.
                transInfo.Rollback();

                // Check if the exception is a SqlException signifying that there is a DeadLock
                // and we are the transaction root.
                if (IsDeadLockException(info.Exception) && GetDeadLockInfo().DeadlockRetryCount < DEAD_LOCK_RETRY_MAX)
                {
                    // Setting Return swallows the exception so OnFinally can re-invoke the method
                    // instead of the caller seeing the deadlock; once the retries are used up the
                    // caller sees it.
                    GetDeadLockInfo().NeedDeadLockRetry = true;
                    info.InterceptResult = InterceptResult.Return;
                }
            }
        }

        /// <summary>
        /// This will clear the transaction information from the thread data slot.  If
        /// the DeadLock information states that the transaction must retry.  This
        /// also will check to see if the method needs to be retried if there exists a deadlock
        /// error.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public override void OnFinally(InterceptCallInfo info)
        {
            // Set only when this call is the transaction root, since only the root may start a
            // deadlock retry.
            bool wasExplicitTransaction = false;

            // Read before the slot is freed below, so the root check still sees the data it
            // created.
            TransactionInformation transInfo = DomainModelCallContext.Current.GetData(SLOT_NAME) as TransactionInformation;

            // If the transInfo is null, that means that the OnBeforeCall implementation
            // of this strategy didn't execute.  We want to skip all of this.
            if (transInfo != null)
            {
                // If the transaction information is not null, and we are the root of transaction
                // we can clear the transaction data since the Transaction (if it's a root transaction)
                // has been committed or rolled back.
                if (transInfo.IsTransactionRoot(info))
                {
                    // Freeing the slot lets the retry, or the next outer call, start a fresh
                    // transaction rather than join the disposed one.
                    if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                    {
                        TransactionMgmtTrace.WriteLine("Clearing Transaction Context for method {0}::{1}.", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                    }

                    // Free the data slot since we're done with it.
                    DomainModelCallContext.Current.FreeNamedDataSlot(SLOT_NAME);

                    wasExplicitTransaction = true;
                }
                else if (transInfo.IsReentrantCall(info))
                {
                    // A repeated call on the same method and object lowers the count raised in
                    // OnBeforeCall, so the root is recognised again once it unwinds.
                    transInfo.ExitReentrantCall();
                }
            }

            // Call the base first in case the base needs to do something.
            base.OnFinally(info);

            // Retrieve the DeadLock Information out.  This should be non-null (explicitly checked with DatabaseTargetAttribute).            
            DeadLockInformation deadLockInfo = GetDeadLockInfo();

            // If a wasExplicitTransaction was committed, and the deadlock retry is true, 
            // and we haven't reached our max we can retry this method one more time.           
            if (wasExplicitTransaction && deadLockInfo.NeedDeadLockRetry && deadLockInfo.DeadlockRetryCount < DEAD_LOCK_RETRY_MAX)
            {
                // With a limit of 5 the method runs at most six times: the first call and five
                // retries after deadlocks.
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    // The retry goes through reflection on the same object and arguments; its
                    // return value is what the original call returns.
                    TransactionMgmtTrace.WriteLine("Retrying Method Call Due To Deadlock for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                }

                // Increment the deadlockRetryCount, and reset the flag so only another deadlock
                // asks for a further retry.
                deadLockInfo.DeadlockRetryCount++;
                deadLockInfo.NeedDeadLockRetry = false;

                // Call the method again.
                info.ReturnValue = info.CallMethodInfo.MethodInfo.Invoke(info.Object, info.ParameterValues);
            }
        }

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Will get the DeadLockInformation.  If the information is null it will create
        /// a new DeadLockInformation.
        /// </summary>
        /// <returns>The DeadLockInformation for the current Execution.  This is guaranteed NOT to be null.</returns>
        private DeadLockInformation GetDeadLockInfo()
        {
            // Retrieve the DeadLock Information out.  This should be non-null (explicitly checked with DatabaseTargetAttribute).            
            DeadLockInformation deadLockInfo = DomainModelCallContext.Current.GetData(DEADLOCK_SLOT_NAME) as DeadLockInformation;

            // The deadlock data is created lazily, so GetDeadLockInfo never returns null.
            if (deadLockInfo == null)
            {
                CreateNewDeadLockInformation();
            }

            // The slot is read again so the caller gets the instance actually stored there.
            return DomainModelCallContext.Current.GetData(DEADLOCK_SLOT_NAME) as DeadLockInformation;
        }

        /// <summary>
        /// Checks if the exception is a deadlock exception (occurs while going through exception
        /// hierarchy).
        /// </summary>
        /// <param name="e">The Exception to check.</param>
        /// <returns>True if it is a deadlock exception.  False otherwise.</returns>
        private bool IsDeadLockException(Exception e)
        {
            Exception root = e;
            // The exception chain is walked until the first SqlException; a SqlException wrapped
            // deeper than that one is not examined.
            while (root != null && !(root is SqlException))
            {
                root = root.InnerException;
            }

            // Detection is by message text, so a deadlock reported with different wording is not
            // retried.
            if (root is SqlException && ((SqlException)root).Message.ToLower().Contains("deadlocked"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates new transaction information and puts it into the thread local slot.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        private void CreateNewTransactionInformation(InterceptCallInfo info)
        {
            // The constructor opens the scope before it is stored, so a failure there leaves the
            // slot empty.
            DomainModelCallContext.Current.SetData(SLOT_NAME, new TransactionInformation(info));
        }

        /// <summary>
        /// Creates new deadlock information and puts it into the thread local slot.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        private void CreateNewDeadLockInformation()
        {
            // One instance per call context, shared by every retry so the retry count accumulates.
            DomainModelCallContext.Current.SetData(DEADLOCK_SLOT_NAME, new DeadLockInformation());
        }

        #endregion
    }
}
