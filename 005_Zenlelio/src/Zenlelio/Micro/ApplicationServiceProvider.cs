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
		private static IApplicationServiceProvider instance;
		private static IApplicationServiceProvider fallback;

		/// <summary>
		/// The provider given to InjectApplicationServiceProvider; until one is injected (and again
		/// after ClearServiceProvider) the fallback provider with its minimal services.
		/// </summary>
		public static IApplicationServiceProvider Instance
		{
			get { return instance ?? (fallback ?? (fallback = new FallbackApplicationServiceProvider())); }
			private set { instance = value; }
		}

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
