namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Wrapper about native storage manager that allows client to allocate and free memory that may be allocated in the process memory or in memory mapped file.
/// This service also indicate memory low and critical memory low conditions (very low memory) that may be used by client to take appropriate actions.
/// </summary>
public interface IMmfStorageManagerService : IService, IMmfStorageManager
{
	/// <summary>
	/// Initialize must run before allocating; Initialized reports whether it has.
	/// </summary>
	bool Initialized { get; }

	void Initialize();
}
