/*
 * Declares the COM enumerator over STATSTG entries as a managed interface, imported by its
 * interface Guid as an IUnknown-based interface. Next, Skip, Reset and Clone follow the usual COM
 * enumerator pattern.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;

namespace Zenlelio.Micro.Win32.Storage
{
	#region Interfaces & Classes
	/// <summary>
	/// Need to redefine this, as in ComTypes, IEnumSTATSTG is declared private
	/// </summary>
	[ComImport]
	[Guid("0000000d-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumSTATSTG
	{
		/// <summary>
		/// With PreserveSig, Next returns the HRESULT as an int instead of throwing on failure
		/// codes, so callers must check it.
		/// </summary>
		[PreserveSig]
		int Next(
			[In] int celt,
			out System.Runtime.InteropServices.ComTypes.STATSTG pstg,
			[Optional] out int pceltFetched);

		void Skip([In] int celt);

		void Reset();

		[return: MarshalAs(UnmanagedType.Interface)]
		IEnumSTATSTG Clone();
	}
	#endregion

}
