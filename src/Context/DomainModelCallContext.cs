using System.Collections.Generic;

using System.Runtime.Remoting.Messaging;
using System.Web;

namespace DomainModel.Core.Context
{
	/// <summary>
	/// Represents an abstraction for callers contexts, either HTTP (using 
	/// HttpContext.Items) or remoting (using CallContext).
	/// </summary>
	public abstract class DomainModelCallContext
	{
		/// <summary>
		/// Gets the shared data associated with the specified name.
		/// </summary>
		/// <param name="name">The name of the item in the call context.</param>
		/// <returns>The object associated with the specified name.</returns>
		public abstract object GetData(string name);

		/// <summary>
		/// Sets the shared data associated with the specified name.
		/// </summary>
		/// <param name="name">The name of the item in the call context.</param>
		/// <param name="data">The object to store in the call context.</param>
		public abstract void SetData(string name, object data);

		/// <summary>
		/// Frees the shared data item with the specified name.
		/// </summary>
		/// <param name="name">The name of the item in the call context.</param>
		public abstract void FreeNamedDataSlot(string name);

		/// <summary>
		/// Gets the current <see cref="DomainModelCallContext"/> instance.
		/// </summary>
		/// <value>The current <see cref="DomainModelCallContext"/> instance.</value>
		public static DomainModelCallContext Current
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// The HTTP context wins whenever one exists, so web requests store per-call data
				// in HttpContext.Items and never in the remoting CallContext; code running off the
				// request thread sees the remoting store instead.
				if (HttpContext.Current != null)
				{
					// A new wrapper is returned on every access; it holds no state, so instances
					// can be discarded freely and all data lives in the underlying store.
					return new HttpContextItemsCallContext();
				}

				return new RemotingCallContext();
			}
		}

		/// <summary>
		/// The private constructor limits subclasses to the nested types, so only the HTTP and
		/// remoting stores exist.
		/// </summary>
		private DomainModelCallContext() { }

		private class HttpContextItemsCallContext : DomainModelCallContext
		{
			/// <summary>
			/// Gets the shared data associated with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			/// <returns>The object associated with the specified name.</returns>
			[System.Diagnostics.DebuggerStepThrough]
			public override object GetData(string name)
			{
				// Reads HttpContext.Current again at call time rather than capturing it, so a
				// wrapper kept past the end of the request reads whatever context is current then.
				return HttpContext.Current.Items[name];
			}

			/// <summary>
			/// Sets the shared data associated with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			/// <param name="data">The object to store in the call context.</param>
			[System.Diagnostics.DebuggerStepThrough]
			public override void SetData(string name, object data)
			{
				HttpContext.Current.Items[name] = data;
			}

			/// <summary>
			/// Frees the shared data item with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			[System.Diagnostics.DebuggerStepThrough]
			public override void FreeNamedDataSlot(string name)
			{
				// Removing a missing key does nothing, so freeing an unused slot is harmless.
				HttpContext.Current.Items.Remove(name);
			}
		}

		private class RemotingCallContext : DomainModelCallContext
		{
			/// <summary>
			/// Gets the shared data associated with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			/// <returns>The object associated with the specified name.</returns>
			[System.Diagnostics.DebuggerStepThrough]
			public override object GetData(string name)
			{
				// CallContext data is logical to the call and thread, so values set here are not
				// visible to unrelated threads.
				return CallContext.GetData(name);
			}

			/// <summary>
			/// Sets the shared data associated with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			/// <param name="data">The object to store in the call context.</param>
			[System.Diagnostics.DebuggerStepThrough]
			public override void SetData(string name, object data)
			{
				CallContext.SetData(name, data);
			}

			/// <summary>
			/// Frees the shared data item with the specified name.
			/// </summary>
			/// <param name="name">The name of the item in the call context.</param>
			[System.Diagnostics.DebuggerStepThrough]
			public override void FreeNamedDataSlot(string name)
			{
				CallContext.FreeNamedDataSlot(name);
			}
		}
	}
}
