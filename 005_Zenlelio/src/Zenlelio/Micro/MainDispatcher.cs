using System;
using System.Windows.Threading;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Simplifies Access to the main dispatcher.
	/// </summary>
	public static class MainDispatcher
	{
		private static Dispatcher mainDispatcher;
		private static bool mainDispatcherAccessed = false;

		/// <summary>
		/// Gets a <see cref="Dispatcher"/> that can be used on the main application thread.
		/// As long as an application has a window, this will not be null.
		/// </summary>
		public static Dispatcher Get()
		{
			// A null Application.Current leaves the dispatcher null, and the lookup is retried on
			// the next call.
			if (mainDispatcher == null) {
				mainDispatcher = System.Windows.Application.Current?.Dispatcher;
			}

			// Locks out Set only once a non-null dispatcher has actually been handed out.
			if (mainDispatcher != null) {
				mainDispatcherAccessed = true;
			}

			return mainDispatcher;
		}

		/// <summary>
		/// Sets the main <see cref="Dispatcher"/> manually.
		/// Normally this should not be set, because <see cref="Get"/> is normally only called in the context of a running application
		/// that has a Dispatcher. Manually setting a Dispatcher is possible, but should only be done if it is not possible to use
		/// <see cref="Get"/> any more.<br/>
		/// Can only set, if not accessed the first time (<see cref="Get"/> call).
		/// </summary>
		public static void Set(Dispatcher value)
		{
			if (mainDispatcherAccessed) {
				throw new InvalidOperationException("MainDispatcher cannot be changed after it was accessed the first time.");
			}
			mainDispatcher = value;
		}

		/// <summary>
		/// Returns the class to its initial state, including allowing Set again. It has no callers
		/// in this code.
		/// </summary>
		[UsedImplicitly]
		private static void Reset()
		{
			mainDispatcher = null;
			mainDispatcherAccessed = false;
		}
	}
}
