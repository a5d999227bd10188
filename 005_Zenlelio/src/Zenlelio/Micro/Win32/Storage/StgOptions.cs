/*
 * Mirrors a native options struct, so the field order and types set its memory layout.
 */
using System;

namespace Zenlelio.Micro.Win32.Storage
{
	struct STGOPTIONS
	{
		public ushort usVersion;
		public ushort reserved;	// must be zero
		public uint ulSectorSize;
		public IntPtr pwcsTemplateFile;
	}
}
