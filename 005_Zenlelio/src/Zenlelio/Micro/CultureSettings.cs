using System.Globalization;

namespace Zenlelio.Micro
{
	/// <summary>
	/// Provides different UI Culture settings from Regional settings, because this is allowed to be different.
	/// </summary>
	public static class CultureSettings
	{
		/// <summary>
		/// Captured once, when the class is first used. Later changes made directly to
		/// CultureInfo.CurrentUICulture are not reflected here.
		/// </summary>
		private static CultureInfo currentUICulture = CultureInfo.CurrentUICulture;

		/// <summary>
		/// The current user interface culture. It equals the display language of Windows language (not the format settings).
		/// Setting will also set <see cref="CultureInfo.CurrentUICulture"/>.
		/// </summary>
		public static CultureInfo CurrentUICulture
		{
			get => CultureSettings.currentUICulture;
			set {
				// The cached value, the calling thread, and threads created later are all set
				// together. Threads that already exist keep their own culture.
				CultureSettings.currentUICulture = value;

				// new since .NET 4.5
				CultureInfo.CurrentUICulture = value;
				CultureInfo.DefaultThreadCurrentUICulture = value;
			}
		}
	}
}
