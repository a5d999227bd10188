/*
 * Fixed binary layout for one entry: explicit byte offsets place three inline UTF-16 char buffers
 * and a 64-bit counter, so the struct can be read or written as raw memory. Each Offset constant
 * mirrors a FieldOffset attribute and must change with it, and each Length constant counts chars,
 * not bytes.
 */
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Diagnostics;

[StructLayout(LayoutKind.Explicit)]
internal struct LiveInfoItemEntry
{
	public const int ApplicationNameOffset = 0;

	public const int CategoryOffset = 40;

	public const int NameOffset = 160;

	public const int CounterOffset = 320;

	public const int MessageOffset = 360;

	public const int ApplicationNameLength = 19;

	public const int CategoryLength = 59;

	public const int NameLength = 79;

	public const int MessageLength = 256;

	[FieldOffset(40)]
	public CategoryBuffer Category;

	[FieldOffset(160)]
	public NameBuffer Name;

	[FieldOffset(320)]
	public long Counter;

	[FieldOffset(360)]
	public MessageBuffer Message;

	/// <summary>
	/// Size is in bytes, twice the char count: 59 chars take 118 bytes, ending at 158 before Name
	/// at 160, and Name's 158 bytes end at 318 before Counter at 320.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 118)]
	[System.Runtime.CompilerServices.UnsafeValueType]
	public struct CategoryBuffer
	{
		public char FixedElementField;
	}


	[StructLayout(LayoutKind.Sequential, Size = 512)]
	[System.Runtime.CompilerServices.UnsafeValueType]
	public struct MessageBuffer
	{
		public char FixedElementField;
	}


	[StructLayout(LayoutKind.Sequential, Size = 158)]
	[System.Runtime.CompilerServices.UnsafeValueType]
	public struct NameBuffer
	{
		public char FixedElementField;
	}

}
