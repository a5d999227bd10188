using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Provides access to <see cref="IApplicationServiceProvider"/> w/o injection.
	/// Use injection where possible instead.
	/// </summary>
	public sealed class ApplicationServiceProvider
	{
		/// <summary>
		/// Null until InjectApplicationServiceProvider is called, and null again after
		/// ClearServiceProvider. Callers that dereference it before injection throw.
		/// </summary>
		public static IApplicationServiceProvider Instance { get; private set; }

		public static void ClearServiceProvider()
		{
			Instance = null;
		}

		public static void InjectApplicationServiceProvider(IApplicationServiceProvider asp)
		{
			if (asp == null) {
				throw new ArgumentNullException(nameof(asp));
			}
			Instance = asp;
		}
	}
}
