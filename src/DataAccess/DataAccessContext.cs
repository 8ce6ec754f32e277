using System;
using System.Collections.Generic;
using BLToolkit.Data;
using System.Data;
using DomainModel.Core.Context;
using System.Reflection;

namespace DomainModel.Core.DataAccess
{
	/// <summary>
	/// Manages <see cref="DbManager"/> invocations given 
	/// contextual information.
	/// </summary>
	public sealed class DataAccessContext : IDisposable
	{
		/// <summary>
		/// Slot used to save off stacks on web sessions.
		/// </summary>
		private const string SLOT_NAME = "DB_MANAGER_SLOT";

		/// <summary>
		/// Stores the entry point of this DAC.
		/// </summary>
		private MethodInfo m_entryPoint;

		/// <summary>
		/// Stack of db manager contexts.
		/// </summary>
		private Stack<DbManagerContext> m_contextStack;

		/// <summary>
		/// Contains all created contexts.
		/// </summary>
		private List<DbManagerContext> m_createdContexts;

		/// <summary>
		/// Stores the strategy we're using, given the settings at creation-time.
		/// </summary>
		private InterceptionStrategy m_interceptionStrategy;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessContext"/> class.
		/// </summary>
		/// <remarks>
		/// Access to the constructor is private to protect against using this class 
		/// directly. Call the <see cref="New"/> method to create the current
		/// <see cref="DataAccessContext"/> object.
		/// </remarks>
		/// <param name="entryPoint">Entry method of the application.</param>
		/// <param name="interceptionStrategy">The <see cref="InterceptionStrategy"/> for this 
		/// DataAccessContext.</param>
		private DataAccessContext(MethodInfo entryPoint, InterceptionStrategy interceptionStrategy)
		{
			// The root entry point is kept for RootEntryPoint even after its stack entry is
			// popped.
			m_entryPoint = entryPoint;
			m_contextStack = new Stack<DbManagerContext>();
			m_createdContexts = new List<DbManagerContext>();
			m_interceptionStrategy = interceptionStrategy;

			// Push first
			PushConnectionType(entryPoint);
		}

		/// <summary>
		/// Gets the current DbManager.
		/// </summary>
		/// <value>The current DbManager.</value>
		public DbManager DbManager
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return CurrentDbManager; }
		}

		/// <summary>
		/// Gets the root entry point.
		/// </summary>
		public MethodInfo RootEntryPoint
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_entryPoint;
			}
		}

		/// <summary>
		/// Shortcut method to creating stored procedure calls. The given 
		/// parameter values are automatically converted. Sets the
		/// DbManager's command property with those given parameters.
		/// </summary>
		/// <param name="spName">Name of the stored procedure to call.</param>
		/// <param name="parameterValues">Parameter values to attach to
		/// the database manager command parameters.</param>
		/// <returns>A reference to the current database manager.</returns>
		[System.Diagnostics.DebuggerStepThrough]
		public DbManager SetSpCommand(string spName, params object[] parameterValues)
		{
			return CurrentDbManager.SetSpCommand(spName, parameterValues);
		}

		/// <summary>
		/// Sets a plain command and specifies no parameters.
		/// </summary>
		/// <param name="commandText">The text of the command.</param>
		/// <returns>The current db manager.</returns>
		public DbManager SetCommand(string commandText)
		{
			return CurrentDbManager.SetCommand(commandText);
		}

		/// <summary>
		/// Shortcut for setting a command.
		/// </summary>
		/// <param name="commandType">The type of command to invoke.</param>
		/// <param name="commandText">The text of the command.</param>
		/// <param name="parameters">The bound parameters.</param>
		/// <returns>This DbManager instance.</returns>
		public DbManager SetCommand(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
		{
			return CurrentDbManager.SetCommand(commandType, commandText, parameters);
		}

		/// <summary>
		/// Gets the intercept type.
		/// </summary>
		/// <value>The intercept type.</value>
		internal InterceptionStrategy CurrentInterceptionStrategy
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return m_interceptionStrategy;
			}
		}

		/// <summary>
		/// Pushes the connection type to the connection stack.
		/// </summary>
		/// <param name="entryPoint">The entry point.</param>
		[System.Diagnostics.DebuggerStepThrough]
		internal void PushConnectionType(MethodInfo entryPoint)
		{
			DbManagerContext context = new DbManagerContext(entryPoint);

			m_contextStack.Push(context);
			// Every pushed context is also kept in this list so Dispose can release managers for
			// contexts already popped.
			m_createdContexts.Add(context);
		}

		/// <summary>
		/// Pops the last connection type from the connection stack.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		internal void PopConnectionType()
		{
			if (m_contextStack.Count > 0)
			{
				// Popping an empty stack is ignored, so extra pops after the root do not throw but
				// leave CurrentDbManager returning null.
				m_contextStack.Pop();
			}
		}

		/// <summary>
		/// Counts a call of the current connection type's entry point made from inside that entry
		/// point.
		/// </summary>
		internal void EnterReentrantCall()
		{
			m_contextStack.Peek().ReentryCount++;
		}

		/// <summary>
		/// Ends a counted call of the current connection type's entry point; false when none is
		/// counted, so the exiting call is the entry point's first one.
		/// </summary>
		internal bool ExitReentrantCall()
		{
			if (m_contextStack.Count == 0 || m_contextStack.Peek().ReentryCount == 0)
			{
				return false;
			}

			m_contextStack.Peek().ReentryCount--;
			return true;
		}

		/// <summary>
		/// Gets the current db manager type.
		/// </summary>
		/// <value>The current type.</value>
		internal ConnectionType? CurrentConnectionType
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				if (m_contextStack.Count > 0)
				{
					return m_contextStack.Peek().ConnectionType;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the entry point of the current open connection.
		/// </summary>
		/// <value>The current connection type entry point.</value>
		internal MethodInfo CurrentConnectionTypeEntryPoint
		{
			get
			{
				if (m_contextStack.Count > 0)
				{
					return m_contextStack.Peek().EntryPoint;
				}

				return null;
			}
		}

		/// <summary>
		/// Gets the current db manager.
		/// </summary>
		/// <value>The current db manager.</value>
		internal DbManager CurrentDbManager
		{
			get
			{
				if (m_contextStack.Count > 0)
				{
					// Each stack entry creates its DbManager lazily on first access through the
					// execution context.
					return m_contextStack.Peek().DbManager;
				}

				return null;
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Cleans up all of the DbManagers.
		/// </summary>
		public void Dispose()
		{
			// The stack is cleared before disposal so nothing can hand out a manager that is being
			// disposed.
			m_contextStack.Clear();

			foreach (DbManagerContext context in m_createdContexts)
			{
				// Disposal goes by connection type through the execution context; two entries with
				// the same type each ask for that type's manager to be disposed.
				context.Dispose();
			}

			m_createdContexts.Clear();
		}

		#endregion

		#region Static initialization access

		/// <summary>
		/// Gets the current DataAccessContext instance, possibly null.
		/// </summary>
		/// <value>The current DataAccessContext instance, possibly null.</value>
		public static DataAccessContext Current
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Null when New has not been called for this call, or after Clear.
				return DomainModelCallContext.Current.GetData(SLOT_NAME) as DataAccessContext;
			}
		}

		/// <summary>
		/// Clears the current context.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public static void Clear()
		{
			DataAccessContext dac = Current;

			if (dac != null)
			{
				dac.Dispose();
				// The slot is freed only after disposing, so Current still returns the instance
				// during its own Dispose.
				DomainModelCallContext.Current.FreeNamedDataSlot(SLOT_NAME);
			}
		}

		/// <summary>
		/// Creates a new DataAccessContext instance.
		/// </summary>
		/// <param name="entryPoint">The entry point.</param>
		/// <param name="strategy">The strategy to use.</param>
		[System.Diagnostics.DebuggerStepThrough]
		public static void New(MethodInfo entryPoint, InterceptionStrategy strategy)
		{
			DataAccessContext dac = Current;

			if (dac != null)
			{
				// An existing context is disposed before the replacement is stored, so its
				// managers are never left open behind the new one.
				dac.Dispose();
				DomainModelCallContext.Current.FreeNamedDataSlot(SLOT_NAME);
			}

			dac = new DataAccessContext(entryPoint, strategy);
			DomainModelCallContext.Current.SetData(SLOT_NAME, dac);
		}

		#endregion

		#region Nested Classes

		/// <summary>
		/// Represents a connection stackable item, holding requested 
		/// db managers.
		/// </summary>
		private class DbManagerContext : IDisposable
		{
			/// <summary>
			/// Represents a cached reference to the database manager.
			/// </summary>
			private DbManager m_mgr;

			/// <summary>
			/// The connection type.
			/// </summary>
			public readonly ConnectionType ConnectionType;

			/// <summary>
			/// Represents a reference to the way this context was entered.
			/// </summary>
			public readonly MethodInfo EntryPoint;

			/// <summary>
			/// How many calls of the entry point are running inside its first one.
			/// </summary>
			public int ReentryCount;

			/// <summary>
			/// Initializes a new instance of the <see cref="DbManagerContext"/> class.
			/// </summary>
			/// <param name="entryPoint">The entry point.</param>
			[System.Diagnostics.DebuggerStepThrough]
			public DbManagerContext(MethodInfo entryPoint)
			{
				this.EntryPoint = entryPoint;
				this.ConnectionType = DatabaseTargetAttribute.GetConnectionType(entryPoint);
			}

			/// <summary>
			/// Gets or creates the DbManager for this instance.
			/// </summary>
			/// <value>The db manager.</value>
			public DbManager DbManager
			{
				get
				{
					if (m_mgr == null)
					{
						// Requires a current execution context; without one this throws on first
						// access.
						m_mgr = DomainModelExecutionContext.Current.GetDbManager(this.ConnectionType);
					}

					return m_mgr;
				}
			}

			#region IDisposable Members

			/// <summary>
			/// Releases the resources.
			/// </summary>
			public void Dispose()
			{
				if (m_mgr != null)
				{
					// Only managers actually created are disposed, so contexts that never opened a
					// connection cost nothing.
					DomainModelExecutionContext.Current.DisposeDbManager(this.ConnectionType);
				}
			}

			#endregion
		}

		#endregion
	}
}
