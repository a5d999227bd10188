using System;
using System.Runtime.InteropServices.ComTypes;

namespace Zenlelio.Micro.Win32.Storage
{
	/// <summary>
	/// The combinations of flags that can be used with a method are restricted.
	/// Any of the valid combinations of access and sharing flags can be used with each flag in this group.
	/// </summary>
	[Flags]
	internal enum ComStorageType
	{
		/// <summary>
		/// These values are sequential, not single bits, so Lockbytes equals Storage | Stream;
		/// compare them with equality.
		/// </summary>
		Storage = (1),
		Stream = (2),
		Lockbytes = (3),
		Property = (4)
	}
}
