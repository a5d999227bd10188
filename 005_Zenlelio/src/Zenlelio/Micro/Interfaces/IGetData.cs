/*
 * Lookup returning an untyped object for a string path.
 */
namespace Zenlelio.Micro.Interfaces;

public interface IGetData
{
	object GetData(string path);
}
