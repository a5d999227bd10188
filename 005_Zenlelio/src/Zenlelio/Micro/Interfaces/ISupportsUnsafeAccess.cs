namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Pointer access requires an unsafe context; pair each AcquirePointer with ReleasePointer.
/// </summary>
public unsafe interface ISupportsUnsafeAccess
{
	/// <summary>
	/// Returns the total byte count managed by this instance.
	/// </summary>
	ulong ByteLength { get; }

	/// <summary>
	/// Returns a pointer to the memory and handles locking if supported by the underlying storage implementation.
	/// </summary>
	/// <remarks>
	/// When <see cref="ReleasePointer"/> is called, the pointer must not be used anymore!
	/// </remarks>
	void AcquirePointer(ref byte* ptr);

	/// <summary>
	/// Releases and unlocks the memory after the previously acquired pointer is not needed anymore.
	/// </summary>
	/// <remarks>
	/// When this method is called the pointer must not be used anymore!
	/// </remarks>
	void ReleasePointer();
}
