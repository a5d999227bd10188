/*
 * Names the storage formats with fixed values, so the numbers must not change.
 */
namespace Zenlelio.Micro.Win32.Storage
{
	enum STGFMT
	{
		STGFMT_ANY = 4,
		STGFMT_DOCFILE = 5,
		STGFMT_FILE = 3,
		STGFMT_STORAGE = 0
	}
}
