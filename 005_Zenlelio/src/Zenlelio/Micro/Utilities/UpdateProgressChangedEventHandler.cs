/*
 * Declares the handler signature for update progress changed events.
 */
namespace Zenlelio.Micro.Utilities
{
	public delegate void UpdateProgressChangedEventHandler(object sender, UpdateProgressChangedEventArgs e);
}
