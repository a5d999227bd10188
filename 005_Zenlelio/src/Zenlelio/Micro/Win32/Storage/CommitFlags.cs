using System;

namespace Zenlelio.Micro.Win32.Storage
{
	/// <summary>
	/// The combinations of flags that can be used with a method are restricted.
	/// Any of the valid combinations of access and sharing flags can be used with each flag in this group.
	/// </summary>
	[Flags]
	public enum CommitFlags
	{
		/// <summary>Consolidates the parent storage and its child into a single compound file.
		/// This action only applies to compound file implementations. </summary>
		Consolidate = 0x8,

		/// <summary>Perform only the first phase of a two-phase commit using the specified flags. See Remarks for more information.</summary>
		DangeroslyCommitMerelyToDiskCache = 0x4,

		/// <summary>Commit the storage object changes only if the storage object does not already exist.</summary>
		Default = 0x0,

		/// <summary>Commit the storage object changes only if it has not been changed since the last commit.
		/// This insures that changes are not inadvertently overwritten.</summary>
		OnlyIfCurrent = 0x2,

		/// <summary>Overwrite the existing storage, regardless of the modification time.</summary>
		Overwrite = 0x1
	}
}
