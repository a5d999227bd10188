// Added (absent from the first commit): the OLE calls that register an object in the running object table,
// so that other processes can reach the scripting API, and revoke it again.
using System;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro.Win32
{
    public static partial class NativeMethods
    {
        /// <summary>
        /// Registers punk as the active object of the class id; returns an HRESULT (0 = S_OK) and the registration key.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = true)]
        public static extern int RegisterActiveObject([MarshalAs(UnmanagedType.IUnknown)] object punk, ref Guid rclsid, int dwFlags, ref int pdwRegister);

        /// <summary>
        /// Ends the registration of the key; returns an HRESULT.
        /// </summary>
        [DllImport("oleaut32.dll", PreserveSig = true)]
        public static extern int RevokeActiveObject(int dwRegister, IntPtr pvReserved);
    }
}
