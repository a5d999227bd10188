using System.Threading;
using System;

namespace Zenlelio.Micro.Utilities;

/// <summary>
///     Common interface of <see cref="T:System.Threading.ManualResetEvent" />
///     and <see cref="T:System.Threading.AutoResetEvent" />, allowing the SafeResetEvent implementation to use either.
/// </summary>
public interface ISafeResetEvent : IDisposable
{
    /// <summary>
    ///     Sets the InternalEvent to a signalled state.
    /// </summary>
    void Set();

    /// <summary>
    ///     Sets the InternalEvent to an unsignalled state.
    /// </summary>
    void Reset();

    /// <summary>
    ///     Blocks the current thread until the current <see cref="ISafeResetEvent" /> is signalled..
    /// </summary>
    void Wait();

    /// <summary>
    ///     Blocks the current thread until the current <see cref="ISafeResetEvent" /> is signalled, using a
    ///     <see cref="TimeSpan" /> to measure the time interval and observing a <see cref="CancellationToken" />..
    /// </summary>
    /// <param name="timeout">The <see cref="TimeSpan" /> to wait for the <see cref="ISafeResetEvent" />.</param>
    /// <param name="cancellationToken">A <see cref="CancellationToken" /> to observe.</param>
    /// <returns><c>true</c> if the <see cref="ISafeResetEvent" /> is signalled; otherwise, <c>false</c>.</returns>
    bool Wait(TimeSpan timeout, CancellationToken cancellationToken);

    /// <summary>
    ///     Blocks the current thread until the current <see cref="ISafeResetEvent" /> is signalled, using a
    ///     <see cref="TimeSpan" /> to measure the time interval.
    /// </summary>
    /// <param name="timeout">The <see cref="TimeSpan" /> to wait for the <see cref="ISafeResetEvent" />.</param>
    /// <returns><c>true</c> if the <see cref="ISafeResetEvent" /> is signalled; otherwise, <c>false</c>.</returns>
    bool Wait(TimeSpan timeout);

    /// <summary>
    ///     Blocks the current thread until the current <see cref="ISafeResetEvent" />, while observing a
    ///     <see cref="CancellationToken" />.
    /// </summary>
    /// <param name="cancellationToken"></param>
    void Wait(CancellationToken cancellationToken);
}
