namespace Zenlelio.Micro.Controls
{
	/// <summary>
	/// The tear of state of a pane.
	/// </summary>
	public enum TearOffState
	{
		/// <summary>
		/// Docked.
		/// </summary>
		Docked = 0,	// 0 must not be changed, since this is used as initializer.
		
		/// <summary>
		/// Hidden.
		/// </summary>
		Hidden = 1,
		
		/// <summary>
		/// Floating.
		/// </summary>
		Floating = 2
	}
}
