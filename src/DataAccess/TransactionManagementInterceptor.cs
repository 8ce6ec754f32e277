/*
 * Routes each BLToolkit interception event on a data-access method to a strategy object that
 * handles transactions. Intercept asks GetStrategy for a strategy on every event, then sends
 * BeforeCall, AfterCall, OnCatch or OnFinally to the matching strategy method. An active
 * DataAccessContext's strategy always wins. Otherwise the method's TransactionRequiredAttribute
 * chooses between transactional and non-transactional handling.
 */
#define TRACE

namespace DomainModel.Core.DataAccess
{
	using System.Diagnostics;
	using BLToolkit.Aspects;
	using global::DomainModel.Core.Diagnostics;

    public sealed class TransactionManagementInterceptor : IInterceptor
	{
		#region IInterceptor Members

		[DebuggerStepThrough]
		void IInterceptor.Intercept(InterceptCallInfo info)
		{
			// The strategy is looked up again for each event. With no current context, a fresh
			// instance is created each time, so AfterCall does not get the object that handled
			// BeforeCall.
			InterceptionStrategy strategy = GetStrategy(info);
			// Any other intercept type matches no case and is ignored.
			switch (info.InterceptType)
			{
				case InterceptType.BeforeCall:
					strategy.OnBeforeCall(info);
					break;
				case InterceptType.AfterCall:
					strategy.OnAfterCall(info);
					break;
				case InterceptType.OnCatch:
					strategy.OnCatch(info);
					break;
				case InterceptType.OnFinally:
					strategy.OnFinally(info);
					break;
			}
		}

		[DebuggerStepThrough]
		private InterceptionStrategy GetStrategy(InterceptCallInfo info)
		{
			if (DataAccessContext.Current != null)
			{
				// Always use the current one, regardless of what our preference
				// is.
				if (TransactionMgmtTrace.TraceSwitch.TraceVerbose)
				{
					TransactionMgmtTrace.WriteLine("Using DataAccessContext's current InterceptionStrategy ({2}) for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name,
						DataAccessContext.Current.CurrentInterceptionStrategy.GetType().Name);
				}
				// Nested calls inside an active context share its strategy, so the called method's
				// own attribute is never checked here.
				return DataAccessContext.Current.CurrentInterceptionStrategy;
			}
			else
			{
				// If DataAccessContext.Current is null, we're free to choose.
				// If the method has TransactionRequiredAttribute, use the 
				// transaction interception strategy.
				if (info.CallMethodInfo.MethodInfo.GetCustomAttributes(typeof(TransactionRequiredAttribute), true).Length > 0)
				{
					if (TransactionMgmtTrace.TraceSwitch.TraceVerbose)
					{
						TransactionMgmtTrace.WriteLine("Using Transactional Interception for method {0}::{1}", info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
					}
					return new TransactionalInterceptionStrategy();
				}
				// by default, use this.
				if (TransactionMgmtTrace.TraceSwitch.TraceVerbose)
				{
					TransactionMgmtTrace.WriteLine("Using Non-Transactional Interception for method {0}::{1}",
						info.CallMethodInfo.MethodInfo.DeclaringType.Name, info.CallMethodInfo.MethodInfo.Name);
				}
				return new NonTransactionInterceptionStrategy();
			}
		}
		#endregion
	}
}
