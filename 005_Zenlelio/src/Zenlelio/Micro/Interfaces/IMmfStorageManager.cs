using System;

namespace Zenlelio.Micro.Interfaces;
/// <summary>
/// Handles pass by ref because Free, Lock and Unlock may change them; pair each Lock with Unlock.
/// </summary>
public interface IMmfStorageManager
{
	MmfStoreHandle Allocate(ulong size);

	void Free(ref MmfStoreHandle mmfStoreHandle);

	IntPtr Lock(ref MmfStoreHandle handle);

	void Unlock(ref MmfStoreHandle handle);

	/// <summary>
	/// This is handled ONLY when the handle is in the native classes, NOT in POS/managed code because locking without unlocking
	/// would impact the whole system. 
	/// </summary>
	/// <param name="mmfStoreHandle"></param>
	void Flush(MmfStoreHandle mmfStoreHandle);
}
