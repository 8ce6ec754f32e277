using System;
using System.Reflection;
using BLToolkit.Aspects;
using BLToolkit.DataAccess;

using DomainModel.Core.Context;
using DomainModel.Core.Diagnostics;

namespace DomainModel.Core.DataAccess
{
    /// <summary>
    /// Base class for an intercept strategy.  This contains all the logic that is common across different
    /// strategies.  
    /// </summary>
    public abstract class InterceptionStrategy
    {
        #region Public Overridable Methods

        /// <summary>
        /// This method will setup the current execution context if it doesn't already exist.  It will
        /// also execute code that is defined in derived classes.
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public virtual void OnBeforeCall(InterceptCallInfo info)
        {
            // A null context means this is the outermost intercepted call on this execution
            // context, so this method becomes the root entry point that OnFinally later matches
            // before clearing.
            if (DataAccessContext.Current == null)
            {
                // The switch is checked before formatting so the reflection lookups and string
                // building cost nothing when tracing is off.
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    TransactionMgmtTrace.WriteLine("Creating new DataAccessContext for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                }
                // Create a new DataAccessContext.
                DataAccessContext.New(info.CallMethodInfo.MethodInfo, this);
            }
            else
            {
                if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                {
                    TransactionMgmtTrace.WriteLine("Using existing DataAccessContext for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                }                

                // If we're operating in a different connection type than the original EntryPoint, we need to also Push the
                // connection type onto the stack.
                ConnectionType methodCallConnectionType = GetConnectionType(info.CallMethodInfo.MethodInfo);
                // A context with no current connection type always gets one pushed, so a nested
                // call never runs against an unset database target.
                if (!DataAccessContext.Current.CurrentConnectionType.HasValue || methodCallConnectionType != DataAccessContext.Current.CurrentConnectionType)
                {
                    if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                    {
                        TransactionMgmtTrace.WriteLine("Pushing new DataAccessContext for method {0}::{1}, Connection Type: {2}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name, methodCallConnectionType.ToString());
                    }

                    // The push records this method as the connection type entry point; OnFinally
                    // pops only when that same method exits, keeping pushes and pops paired.
                    DataAccessContext.Current.PushConnectionType(info.CallMethodInfo.MethodInfo);
                }
                else if (info.CallMethodInfo.MethodInfo == DataAccessContext.Current.CurrentConnectionTypeEntryPoint)
                {
                    // The entry point calls itself: counted, so this inner call's exit neither
                    // pops the connection type nor clears the context.
                    DataAccessContext.Current.EnterReentrantCall();
                }
            }
        }

        /// <summary>
        /// This method will execute code that should be declared in a derived class.  It can be shared across 
        /// different strategies.  
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public virtual void OnAfterCall(InterceptCallInfo info)
        {

        }

        /// <summary>
        /// This method will execute code that should be declared in a derived class.  It can be shared across 
        /// different strategies.  
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public virtual void OnCatch(InterceptCallInfo info)
        {

        }

        /// <summary>
        /// This method will clear the current DataAccessContext if it exists and matches the entry
        /// point method.  It will also execute code that should be declared in a derived class.  
        /// </summary>
        /// <param name="info">Information about the method call.</param>
        [System.Diagnostics.DebuggerStepThrough()]
        public virtual void OnFinally(InterceptCallInfo info)
        {
            // If the DataAccessContext is null, that means we never attached to it.
            if (DataAccessContext.Current != null)
            {
                // An inner call of the entry point only lowers the count raised in OnBeforeCall.
                if (info.CallMethodInfo.MethodInfo == DataAccessContext.Current.CurrentConnectionTypeEntryPoint && DataAccessContext.Current.ExitReentrantCall())
                {
                    return;
                }

                // If this EntryPoint method is different from the root method, and it's the same as the current Connection Type
                // method, we need to pop the connection type since we've changed connection (databases).
                if (info.CallMethodInfo.MethodInfo == DataAccessContext.Current.CurrentConnectionTypeEntryPoint && info.CallMethodInfo.MethodInfo != DataAccessContext.Current.RootEntryPoint)
                {
                    // The pop must come before the root check below, because clearing the context
                    // would make the current connection type unreachable.
                    if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                    {
                        TransactionMgmtTrace.WriteLine("Popping DataAccessContext for method {0}::{1}, Connection Type: {2}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name, DataAccessContext.Current.CurrentConnectionType.ToString());
                    }

                    DataAccessContext.Current.PopConnectionType();
                }

                // Only the method that created the context clears it; nested calls leave it in
                // place for the caller that is still running.
                if (DataAccessContext.Current.RootEntryPoint == info.CallMethodInfo.MethodInfo)
                {
                    if (TransactionMgmtTrace.TraceSwitch.TraceInfo)
                    {
                        TransactionMgmtTrace.WriteLine("Clearing DataAccessContext for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
                    }

                    // We created the Execution Context.  We need to clear the context data.
                    DataAccessContext.Clear();
                }
            }
        }

        #endregion

        #region Protected Utility Methods

        /// <summary>
        /// Get the connection type based on the attributes of the method we currently entering.  If
        /// the method doesn't have a DatabaseTargetAttribute specified, we need to get the attributes
        /// for the class.  If the class doesn't have attributes specified, the Client connection type
        /// is used.
        /// </summary>
        /// <param name="methodInfo">The method to grab the attributes off of.</param>
        /// <returns>The connection type based on the attributes of the method we are currently entering.</returns>
        [System.Diagnostics.DebuggerStepThrough()]
        protected ConnectionType GetConnectionType(MethodInfo methodInfo)
        {
            // Method attributes win over class attributes, and Client is used when neither is
            // present.
            return DatabaseTargetAttribute.GetConnectionType(methodInfo);
        }

        #endregion
    }
}
