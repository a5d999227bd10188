/*
 * Lists the tracking states of a record: None, Clean, Insert, Dirty, Delete.
 */
namespace Zenlelio.Micro.Security
{
	public enum State
	{
		None,
		Clean,
		Insert,
		Dirty,
		Delete
	}
}
