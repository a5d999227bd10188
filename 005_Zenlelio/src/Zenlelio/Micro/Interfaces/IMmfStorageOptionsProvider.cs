/*
 * Service supplying the storage manager's initialize options and a flag forcing the use of
 * swapping memory.
 */
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Interfaces;
public interface IMmfStorageOptionsProvider : IService
{
	MmfStorageManagerInitializeOptions GetStorageManagerInitializeOptions();

	bool GetForceUseOfSwappingMemory();
}
