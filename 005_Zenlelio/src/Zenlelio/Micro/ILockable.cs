namespace Zenlelio.Micro;

/// <summary>
/// Threaded access of memory mapped areas. Threads suspend in access method
/// until lock is granted. Monitor class is used internally.
/// </summary>
public interface ILockable
{
    /// <summary>
    /// Try to lock for access.
    /// </summary>
    /// <param name="access">
    /// Lock kind.
    /// </param>
    /// <param name="millisecondsTimeout">
    /// Timeout to wait for lock.
    /// </param>
    /// <returns>
    /// success code.
    /// </returns>
    public abstract bool TryLock(Access access, int millisecondsTimeout);

    /// <summary>
    /// Unlock after exclusive access.
    /// </summary>
    /// <param name="access">Old lock kind.</param>
    public abstract void Unlock(Access access);
}

/// <summary>
/// Kind for lock access.
/// </summary>
public enum Access
{
    /// <summary>
    /// Read access, multithreaded.
    /// </summary>
    Read,
    
    /// <summary>
    /// Write access has exclusive access.
    /// </summary>
    Write
}
