using System;

using DomainModel.Core.Exceptions;

namespace DomainModel.Core
{
	/// <summary>
	/// Gets a lazy-instantiated singleton instance
	/// </summary>
	/// <typeparam name="T">A distrinct class to get an instance of.</typeparam>
	public static class Singleton<T> where T : class
	{
		/// <summary>
		/// The singleton instance. This is a static field, and the BCL runtime guarantees its initialization
		/// the first time it's requested.
		/// </summary>
		public static T Instance { get { return SingletonInternal.s_Instance; } }

		/// <summary>
		/// The nested class defers the static constructor, so T is created only on the first read
		/// of Instance.
		/// </summary>
		private class SingletonInternal
		{
			// static initializer
			internal static readonly T s_Instance;

			// static constructor
			static SingletonInternal()
			{
				// T needs a public parameterless constructor.
				try { s_Instance = Activator.CreateInstance<T>(); }
				catch(Exception ex)
				{
					// The runtime wraps this in TypeInitializationException, and every later read
					// of Instance throws again.
					throw new BusinessLogicException( string.Format( 
						"An error occured creating instance of '{0}'.", typeof(T).Name ), ex );
				}
			}
		}
	}
}
