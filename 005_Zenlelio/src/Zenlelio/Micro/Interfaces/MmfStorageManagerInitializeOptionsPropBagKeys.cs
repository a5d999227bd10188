/*
 * Property-bag keys built with nameof, so each equals an option property's name and follows any
 * rename of it.
 */
namespace Zenlelio.Micro.Interfaces;

public static class MmfStorageManagerInitializeOptionsPropBagKeys
{
	/// <summary>
	/// The value is "DoLiveItemStatistics", not the constant's own name.
	/// </summary>
	public const string LiveItemStatistics = nameof(MmfStorageManagerInitializeOptions.DoLiveItemStatistics);

	public const string LogAllocations = nameof(MmfStorageManagerInitializeOptions.LogAllocations);
}
