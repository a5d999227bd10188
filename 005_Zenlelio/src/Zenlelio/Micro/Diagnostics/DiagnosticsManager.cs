/*
 * Starts diagnostics by loading trace settings, then user information; shutdown saves the settings
 * before uninitializing.
 */
namespace Zenlelio.Micro.Diagnostics
{
	using System.ServiceProcess;

	public static class DiagnosticsManager
	{
		public static void Initialize()
		{
			TraceSettings.Load();
			UserInformation.Initialize();
		}

		public static void Uninitialize()
		{
			TraceSettings.Save();
			UserInformation.Uninitialize();
		}
	}
}
