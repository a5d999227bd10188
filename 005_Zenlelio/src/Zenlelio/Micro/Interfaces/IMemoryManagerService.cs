using System;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Threshold properties are byte counts behind the matching Is* flags.
/// </summary>
public interface IMemoryManagerService : IService
{
	long CriticalMemoryLowThreshold { get; }

	bool IsCriticalMemoryLow { get; }

	bool IsMemoryLow { get; }

	bool IsMemoryLowForSwapping { get; }

	long MemoryLowForSwappingThreshold { get; }

	long MemoryLowThreshold { get; }

	/// <summary>
	/// Sizes above this threshold go to memory mapped files instead of RAM.
	/// </summary>
	long MemoryMappedFileCreationThreshold { get; }

	/// <summary>
	/// When true don't even try to use RAM - always use memory mapped files or similar. Useful for testing.
	/// </summary>
	/// <value><c>true</c> if always use memory mapped files; otherwise, <c>false</c>.</value>
	bool UseMemoryMappedFilesOnly { get; set; }

	/// <summary>
	/// Size of memory available for processing.
	/// </summary>
	long GetProcessingMemorySize();

	/// <summary>
	/// Creates logical drives for extension swapping
	/// </summary>
	/// <returns>Returns the path to created virtual swap folder.</returns>
	string GetSwapFolder();

	/// <summary>
	/// Returns swap folder to be used for next swapping. If all are in use or non exists, returns null.
	/// </summary>
	string GetSwapFolder(int counter);

	/// <summary>
	/// To be used in CZI-Load/CZI-Save when there is no <see cref="MmfStoreHandle"/>
	/// Check if creating an unsigned byte (with the given BitsPerPixel) array with specified number of elements is beyond the threshold when it should use MMFs instead, exception to this IF NO RESERVED MEMORY EXISTS (e.g. DLLs). If using MMF, it helps to get rid of the setting AllowReserved...
	/// </summary>
	bool ShouldUseMemoryMappedFile(long capacity);

	/// <summary>
	/// The prefix should name the creator of that file (Type name) without any pathing!
	/// </summary>
	/// <exception cref="System.OutOfMemoryException">An attempt allocate the memory failed.</exception>
	string GetSwapFileName(string prefix, string extension);
}
