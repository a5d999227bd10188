/*
 * Holds process-wide static state for a tracer: handles for a file mapping and its view, a pointer
 * into mapped memory, a write index, a 1024 × 1024 entry count, and imports of the Windows
 * performance counter calls. Shutdown releases the mapping and its view under a shared lock.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Zenlelio.Micro.Win32.SafeHandles;

namespace Zenlelio.Micro.Diagnostics 
{
	public class HighResolutionTracer
    {
        private static IntPtr memory;
        private static ulong currentIndex;
        private static SafeFileMappingHandle fileMappingHandle;
        private static SafeViewOfFileHandle viewHandle;
        private static IntPtr mappedMemory = IntPtr.Zero;
        private static Object lockObject = new object();
        private static double factor = -1;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool QueryPerformanceCounter(out Int64 lpPerformanceCount);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool QueryPerformanceFrequency(out Int64 frequency);

        private const int nEntries = 1024 * 1024; 

        public static void Shutdown()
        {
            // Shutdown takes the shared lock and nulls the handle fields afterwards, so a repeated
            // call finds no mapping handle and does nothing.
            lock (lockObject)
            {
                if (fileMappingHandle != null)
                {

                    if (fileMappingHandle.IsInvalid == false)
                    {
                        fileMappingHandle.Close();
                    }

                    fileMappingHandle = null;

                    if (viewHandle.IsInvalid == false)
                    {
                        viewHandle.Close();
                    }

                    viewHandle = null;

                    mappedMemory = IntPtr.Zero;
                }
            }
        }
    }
}
