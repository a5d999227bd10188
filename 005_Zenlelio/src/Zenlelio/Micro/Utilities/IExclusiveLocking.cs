namespace Zenlelio.Micro.Utilities;

/// <summary>
///     An interface providgin means to lock and unlock some (non nested entity).
/// </summary>
public interface IExclusiveLocking
{
    /// <summary>
    ///     Gets the number locks taken.
    /// </summary>
    int LocksTaken { get; }

    /// <summary>
    ///     Tries to aquire a lock and returns true, if successfull.
    /// </summary>
    /// <param name="timeout">number of milliseconds to wait before timing out, or <see cref="Timeout.Infinite" />.</param>
    /// <returns></returns>
    bool TryLock(int timeout);

    /// <summary>
    ///     Unlocks a previously taken lock.
    /// </summary>
    void Unlock();
}
