using System.Windows;

namespace Zenlelio.Micro.Controls
{
	#region Enumerations...
	/// <summary>
	/// Used to enable or disable docking from delphi.
	/// </summary>
	internal enum DockMode {
		/// <summary>
		/// Do not allow docking.
		/// </summary>
		None = 0,
		/// <summary>
		/// Is docked.
		/// </summary>
		Docked = 1,
		/// <summary>
		/// Ask to dock.
		/// </summary>
		WantDock = 2 }
	#endregion Enumerations
}
