using System;

namespace Zenlelio.Micro.Document;

/// <summary>
/// Flags: LoadAndSave is Load | Save (1 | 2 = 3).
/// </summary>
[Flags]
public enum FileTypeUsage
{
	None = 0,
	Load = 1,
	Save = 2,
	LoadAndSave = 3,
	// Names that callers of another version use
	FileMask = 1 << 2,
	OpenImage = 1 << 3,
}
