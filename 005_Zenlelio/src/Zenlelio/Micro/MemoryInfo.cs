using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The memory of the machine: the operating system's figures, read when an instance is
    /// created (a snapshot) or, for the static properties, at each call.
    /// </summary>
    public class MemoryInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryInfo"/> class with the figures of now.
        /// </summary>
        public MemoryInfo()
        {
            Status status = Read();
            TotalPhysicalMemory = status.TotalPhysical;
            AvailablePhysicalMemory = status.AvailablePhysical;
            AvailableVirtualMemory = status.AvailableVirtual;
            MemoryLoad = status.TotalPhysical > 0 ? 100.0 * (status.TotalPhysical - status.AvailablePhysical) / status.TotalPhysical : 0;
        }

        /// <summary>Gets the physical memory of the machine, in bytes.</summary>
        public long TotalPhysicalMemory { get; }

        /// <summary>Gets the physical memory that was available, in bytes.</summary>
        public long AvailablePhysicalMemory { get; }

        /// <summary>Gets the virtual memory that the process could still use, in bytes.</summary>
        public long AvailableVirtualMemory { get; }

        /// <summary>Gets the part of the physical memory in use, in percent.</summary>
        public double MemoryLoad { get; }

        /// <summary>
        /// Gets the physical memory available now, in bytes.
        /// </summary>
        public static long CurrentAvailablePhysicalMemory
        {
            get { return Read().AvailablePhysical; }
        }

        /// <summary>
        /// Gets the memory that can still be committed now (physical memory and page file), in
        /// bytes.
        /// </summary>
        public static long CurrentAvailablePhysicalOrVirtualMemory
        {
            get
            {
                Status status = Read();
                return Math.Max(status.AvailablePhysical, status.AvailableCommit);
            }
        }

        private struct Status
        {
            public long TotalPhysical;
            public long AvailablePhysical;
            public long AvailableCommit;
            public long AvailableVirtual;
        }

        private static Status Read()
        {
            var result = new Status();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                var status = new MEMORYSTATUSEX { dwLength = (uint)Marshal.SizeOf(typeof(MEMORYSTATUSEX)) };
                if (GlobalMemoryStatusEx(ref status))
                {
                    result.TotalPhysical = (long)status.ullTotalPhys;
                    result.AvailablePhysical = (long)status.ullAvailPhys;
                    result.AvailableCommit = (long)status.ullAvailPageFile;
                    result.AvailableVirtual = (long)Math.Min(status.ullAvailVirtual, long.MaxValue);
                    return result;
                }
            }

            // Elsewhere the kernel's figures (/proc/meminfo, in kB); the process may use what
            // is free of memory and swap.
            long swap = 0;
            if (File.Exists("/proc/meminfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/meminfo"))
                {
                    string[] parts = line.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                    long kilobytes;
                    if (parts.Length >= 2 && long.TryParse(parts[1], out kilobytes))
                    {
                        switch (parts[0])
                        {
                            case "MemTotal":
                                result.TotalPhysical = kilobytes * 1024;
                                break;
                            case "MemAvailable":
                                result.AvailablePhysical = kilobytes * 1024;
                                break;
                            case "SwapFree":
                                swap = kilobytes * 1024;
                                break;
                        }
                    }
                }
            }

            result.AvailableCommit = result.AvailablePhysical + swap;
            result.AvailableVirtual = result.AvailableCommit;
            return result;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MEMORYSTATUSEX
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public ulong ullTotalPhys;
            public ulong ullAvailPhys;
            public ulong ullTotalPageFile;
            public ulong ullAvailPageFile;
            public ulong ullTotalVirtual;
            public ulong ullAvailVirtual;
            public ulong ullAvailExtendedVirtual;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX buffer);
    }
}
