using System;
using System.IO;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Collects CPU and additional information about all assemblies.
    /// </summary>
    public sealed class AssemblyDetails
    {
        /// <summary>
        /// Gets the CPU version given from the assembly PE headers.
        /// </summary>
        public CPUVersion CPUVersion { get; private set; }

        /// <summary>
        /// Gets the given framework version from the assembly PE headers.
        /// </summary>
        public FrameworkVersion FrameworkVersion { get; private set; }

        /// <summary>
        /// Gets if key file attribute is given.
        /// </summary>
        public bool IsStrongNamed { get; private set; }

        /// <summary>
        /// Gets if this is a dot net assembly.
        /// </summary>
        public bool IsDotNet { get; private set; }

        /// <summary>
        /// Returns true if the assembly should be loadable into the current process
        /// </summary>
        public bool IsValidForCurrentProcess
        {
            get
            {
                // AnyCPU loads into either bitness; otherwise the bitness of the image must match
                // the process.
                if (CPUVersion == CPUVersion.AnyCPU)
                    return true;
                if (Environment.Is64BitProcess && CPUVersion == CPUVersion.x64)
                    return true;
                if (!Environment.Is64BitProcess && CPUVersion == CPUVersion.x86)
                    return true;
                return false;
            }
        }

        #region Methods

        /// <summary>
        /// Reads the PE headers of the given file.
        /// </summary>
        /// <param name="file">Path of the file to inspect.</param>
        /// <returns>The details found in the headers.</returns>
        public static AssemblyDetails FromFile(string file)
        {
            // Every early return hands back this object with only the fields set so far; a non-PE
            // or non-.NET file yields IsDotNet false.
            AssemblyDetails result = new AssemblyDetails();

            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader br = new BinaryReader(fs))
                {
                    // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/pe_file_header.asp

                    // signature at start of file has to be before anything else
                    byte[] bytes = br.ReadBytes(2);

                    // Files shorter than two bytes make ReadBytes return fewer bytes, and indexing
                    // then throws rather than returning.
                    if (bytes[0] != 'M' ||
                        bytes[1] != 'Z')
                    {
                        return result;
                    }

                    // e_lfanew is a long containing the offset of the start of the file header
                    fs.Seek(0x3C, SeekOrigin.Begin);

                    // The DOS header stores the PE header offset at 0x3C.
                    uint offset = br.ReadUInt32();

                    // Go to the start of the file header
                    fs.Seek(offset, SeekOrigin.Begin);

                    bytes = br.ReadBytes(4);

                    if (bytes[0] != 'P' ||
                        bytes[1] != 'E' ||
                        bytes[2] != '\0' ||
                        bytes[3] != '\0')
                    {
                        return result;
                    }

                    // File header is 20 bytes long, we are interested
                    // in the machine type field within this (2 bytes).
                    // Only i386 (0x14C) and AMD64 (0x8664) are accepted.

                    ushort meachineType = br.ReadUInt16();

                    // Images for any other machine type are left with default details.
                    if (meachineType != 0x14C &&
                        meachineType != 0x8664)
                    {
                        return result;
                    }

                    // number of sections
                    short sections = br.ReadInt16();

                    // Skips the remaining file header fields: time stamp, symbol table pointer,
                    // symbol count (16 bytes), up to the size of the optional header.
                    fs.Seek(16, SeekOrigin.Current);

                    // magic of the optional header
                    ushort optionalHeaderSize = br.ReadUInt16();

                    // Despite the variable name, the value read here is the optional header magic:
                    // 0x10B is PE32, 0x20B is PE32+.
                    switch (optionalHeaderSize)
                    {
                        case 0x10B:
                            result.CPUVersion = CPUVersion.x86;
                            break;

                        case 0x20B:
                            result.CPUVersion = CPUVersion.x64;
                            break;

                        default:
                            return result;
                    }

                    // Skip the standard fields of the optional header
                    fs.Seek(30, SeekOrigin.Current);

                    // Skip NT specific fields
                    br.ReadUInt32();

                    br.ReadUInt32();

                    // PE32+ has wider 64-bit fields, so the remaining NT-specific fields take 68
                    // bytes instead of 52 before NumberOfRvaAndSizes.
                    fs.Seek((optionalHeaderSize == 0x10B) ? 52 : 68, SeekOrigin.Current);

                    // Data directories
                    uint numberOfRvaAndSizes = br.ReadUInt32();

                    // Anything other than the standard 16 directories is not parsed.
                    if (numberOfRvaAndSizes != 0x10)
                    {
                        return result;
                    }

                    // Read the 16 data directory entries
                    int[] virtualAddress = new int[16];
                    int[] sizeOfRawData = new int[16];

                    for (int i = 0; i <= 15; i++)
                    {
                        virtualAddress[i] = br.ReadInt32();
                        sizeOfRawData[i] = br.ReadInt32();
                    }

                    // Directory entry 14 is the CLR runtime header; a zero address means a native
                    // image.
                    uint metaDataAddress = (uint) virtualAddress[14];
                    if (metaDataAddress == 0)
                    {
                        return result;
                    }

                    result.IsDotNet = true;

                    // The section table follows directly after the data directories, so the stream
                    // is already at its first entry.
                    int[] sectionVirtualAddress = new int[sections];
                    int[] sectionSizeOfRawData = new int[sections];
                    int[] sectionPointerToRawData = new int[sections];

                    for (int i = 0; i < sections; i++)
                    {
                        // section name: 8 bytes
                        // virtual size: dword
                        // Go to virtual address, size of raw data and pointer to raw data
                        fs.Seek(8 + 4, SeekOrigin.Current);

                        sectionVirtualAddress[i] = br.ReadInt32();
                        sectionSizeOfRawData[i] = br.ReadInt32();
                        sectionPointerToRawData[i] = br.ReadInt32();

                        // skip 16 bytes until next section block
                        // Go to next section block
                        fs.Seek(16, SeekOrigin.Current);
                    }

                    // .NET headers
                    //
                    // The CLR header has an RVA which needs to be resolved
                    // to a file offset before it can be read.

                    metaDataAddress = ResolveRVA(metaDataAddress, sections, sectionVirtualAddress, sectionSizeOfRawData, sectionPointerToRawData);

                    // Go to the runtime version, skipping the header size
                    fs.Seek(metaDataAddress + 4, SeekOrigin.Begin);

                    ushort majorVersion = br.ReadUInt16();
                    ushort minorVersion = br.ReadUInt16();

                    // The CLR header holds the metadata RVA right after the runtime version.
                    uint rawMetaDataAddress = br.ReadUInt32();

                    // Skipping size (dword)
                    fs.Seek(4, SeekOrigin.Current);

                    uint flags = br.ReadUInt32();

                    // If the image is x86 and neither the 32bitrequired (0x2)
                    // nor the 0x10 flag is set, the assembly is AnyCPU
                    if ((flags & 0x10) != 0x10 &&
                        result.CPUVersion == CPUVersion.x86 &&
                        (flags & 0x2) != 0x2)
                    {
                        result.CPUVersion = CPUVersion.AnyCPU;
                    }

                    // Bit 0x8 of the CLR header flags marks a strong-name signature.
                    result.IsStrongNamed = (flags & 0x8) == 0x8;

                    // Now we are at the end of the .NET header block with possibly
                    // enough information to fully describe the assembly's CPU and
                    // framework requirements.  If we have the assembly information
                    // though then we can refine things a little further with the
                    // framework version from the metadata header

                    if (majorVersion != 2 || minorVersion != 5)
                    {
                        return result;
                    }

                    rawMetaDataAddress = ResolveRVA(rawMetaDataAddress, sections, sectionVirtualAddress, sectionSizeOfRawData, sectionPointerToRawData);

                    // go to start of raw meta data
                    fs.Seek(rawMetaDataAddress + 12, SeekOrigin.Begin);

                    int length = br.ReadInt32();

                    char[] version = br.ReadChars(length);

                    // Index 1 and 3 are the major and minor digits after the leading 'v'.
                    if (version[1] == '2' &&
                        version[3] == '0')
                    {
                        result.FrameworkVersion = FrameworkVersion.Net2_0;
                    }
                    else if (version[1] == '4' &&
                             version[3] == '0')
                    {
                        result.FrameworkVersion = FrameworkVersion.Net4_0;
                    }
                }
            }
            return result;
        }

        #endregion

        private static uint ResolveRVA(
            uint rva,
            short sections,
            int[] virtualAddress,
            int[] sizeOfRawData,
            int[] pointerToRawData)
        {
            int index = 0;

            // Find the section that contains the RVA and translate the RVA
            // into a file offset within that section.
            for (; index < sections; index++)
            {

                // Returns at the first section whose raw data covers the address.
                if (rva >= virtualAddress[index] &&
                    rva < (virtualAddress[index] + sizeOfRawData[index]))
                {
                    // first entry
                    break;
                }
            }

            // If no section matches, index equals sections and the array access throws.
            return (uint)(pointerToRawData[index] + rva - virtualAddress[index]);
        }
    }
}
