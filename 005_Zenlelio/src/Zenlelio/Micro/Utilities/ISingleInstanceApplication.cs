namespace Zenlelio.Micro.Utilities
{
	/// <summary>
	/// Implemented by the instance that keeps running when the application is started a second
	/// time.
	/// </summary>
	public interface ISingleInstanceApplication
	{
		/// <summary>
		/// Gets called if another application instance was started. The current application
		/// passes its command line arguments to me.
		/// </summary>
		bool SignalExternalCommandLineArgs(string[] args);
	}
}
