/*
 * Lets an object read itself from an OLE stream and write itself to one, given the parent storage.
 */
namespace Zenlelio.Micro.Win32.Storage
{
	public interface IOleSerializable
	{
		void ReadFromOleStream(OleStream stream, OleStorage parentStorage);

		int WriteToOleStream(OleStream stream, OleStorage parentStorage);
	}
}
