/*
 * Flags for stat calls; Default is zero and means no flag is set.
 */
using System;

namespace Zenlelio.Micro.Win32.Storage
{
	[Flags]
	public enum StatStgFlags
	{
		Default = 0x0,
		NoName = 0x1,
		NoOpen = 0x2
	}
}
