namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Indicates that the object supports temporarily freeze of events.
/// </summary>
public interface IFreezeEvents
{
	/// <summary>
	/// Calls this method to freeze/unfreeze events
	/// </summary>
	/// <param name="freeze">Freezing the events (on/off)</param>
	/// <returns>Returns TRUE if the object is able to freeze the events, otherwise FALSE.</returns>
	bool FreezeEvents(bool freeze);
}
