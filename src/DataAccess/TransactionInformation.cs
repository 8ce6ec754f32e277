using System;
using System.Transactions;
using System.Reflection;
using BLToolkit.Aspects;
using BLToolkit.DataAccess;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// This class contains the transaction information.  
    /// </summary>
    public sealed class TransactionInformation
    {
        #region Private Fields

        /// <summary>
        /// The current EntryPoint of the transaction.
        /// </summary>
        public readonly MethodInfo EntryPoint;

        /// <summary>
        /// The current entry point object.
        /// </summary>
        public readonly Object EntryPointObject;

        /// <summary>
        /// The TransactionScope object created for the EntryPoint of the transaction.
        /// </summary>
        private TransactionScope m_transactionScope;

        /// <summary>
        /// A counter that determines how many times we've reentered a method call that we need the
        /// transaction to commit or rollback.  If this counter is greater than 0
        /// then we need to skip commiting / rolling back the TransactionScope if it's non-null
        /// because we'll be executing outside of the real statically declared scope.
        /// </summary>
        private int m_reentryCount;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor creates a new TransactionInformation and starts a new TransactionScope
        /// using the configured transaction options.
        /// </summary>
        /// <param name="info">Information regarding the method to call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public TransactionInformation(InterceptCallInfo info)
        {
            // Create the transaction using the user's desired isolation level.
            m_transactionScope = new TransactionScope(TransactionScopeOption.Required, BLToolkit.DataAccess.TransactionOptionsManagement.TransactionOptions);

            // Root identity is the method plus the exact object instance, so the same method on a
            // different object is not the root.
            this.EntryPoint = info.CallMethodInfo.MethodInfo;
            this.EntryPointObject = info.Object;
            // Zero marks the root call; IsTransactionRoot requires it.
            this.m_reentryCount = 0;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Will check if this call is the root call for the transaction by verifying the information it was
        /// created with is the same as the information that called it.
        /// </summary>
        /// <param name="info">Information regarding the method call.</param>
        /// <returns>True if the information is the same as the root information.  False otherwise.</returns>
        [System.Diagnostics.DebuggerStepThrough()]
        public bool IsTransactionRoot(InterceptCallInfo info)
        {
            // A reentrant call on the same method and object raises the count, making this false
            // so nested invocations never commit or roll back.
            return (info.CallMethodInfo.MethodInfo == EntryPoint &&
                        Object.ReferenceEquals(EntryPointObject, info.Object) &&
                        m_reentryCount == 0);
        }

        /// <summary>
        /// Will check if this call is a re-entrant call for the transaction by verifying the information it was
        /// created with is the same as the information that called it.
        /// </summary>
        /// <param name="info">Information regarding the method call.</param>
        /// <returns>True if the information is the same as the re-entrant information.  False otherwise.</returns>
        [System.Diagnostics.DebuggerStepThrough()]
        public bool IsReentrantCall(InterceptCallInfo info)
        {
            // This is true only while the count is above zero, so it never overlaps with
            // IsTransactionRoot for the same call.
            return (info.CallMethodInfo.MethodInfo == EntryPoint &&
                        Object.ReferenceEquals(EntryPointObject, info.Object) &&
                        m_reentryCount > 0);
        }

        /// <summary>
        /// Will commit the transaction and dispose of the transaction scope.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public void Commit()
        {
            // Only do this if we have a transaction scope.
            if (HasTransactionScope)
            {
                // Commit the transaction to the database.
                TransactionScope.Complete();
                // Dispose after Complete commits; the scope cannot be reused, so the field must
                // not be committed twice.
                TransactionScope.Dispose();
            }
        }

        /// <summary>
        /// This method will dispose of the transaction scope.  This method does not check the 
        /// reference count -- this method can be called if we're operating in a re-entrant mode.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public void Rollback()
        {
            // Never complete so it rolls back when the transaction scope is disposed.
            TransactionScope.Dispose();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Determines if we have a transaction scope available.
        /// </summary>
        /// <value>True of we have a transaction available, false otherwise.</value>
        public bool HasTransactionScope
        {
            // The scope is assigned in the constructor, so this is false only if that field is
            // reassigned.
            get { return TransactionScope != null; }
        }

        #endregion

        #region Public Utility Methods

        /// <summary>
        /// Will increment the re-entrant count of this class.  This is used to determine if we
        /// are in the same scope - but called two different times and we don't want to be
        /// explicitly committing a transaction in nested re-entrant method regions.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public void EnterReentrantCall()
        {
            // Paired with ExitReentrantCall from OnFinally; an unmatched increment would keep the
            // root from ever committing.
            m_reentryCount++;
        }

        /// <summary>
        /// Will decrement the re-entrant count of this class.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough()]
        public void ExitReentrantCall()
        {
            // The count never goes below zero; an unmatched exit throws instead.
            if (m_reentryCount > 0)
            {
                m_reentryCount--;
            }
            else
            {
                throw new InvalidOperationException("Cannot decrement reference count below 1.");
            }
        }

        #endregion

        #region Private Utility Properties

        /// <summary>
        /// Gets the TransactionScope.
        /// </summary>
        private TransactionScope TransactionScope
        {
            get
            {
                return m_transactionScope;
            }
        }

        #endregion
    }
}
