using System;
using System.Threading;

namespace Zenlelio.Micro.Utilities;

/// <summary>
///     Can sign itself up for a (single raise of the) event specified in the constructor method
///     using the SetUpAndWai method. The method will return the all args of the triggered event.
/// </summary>
/// <typeparam name="TEventArgs">The event arg type of the event that should be observed</typeparam>
public interface IEventWaiter<TEventArgs>
{
    /// <summary>
    ///     Sets up-and-wait for the event defined in the constructor.
    /// </summary>
    /// <param name="timeout">The timeout.</param>
    /// <param name="cancellationToken">
    ///     The cancellation token. (If not specified during construction, it can be overridden in
    ///     the Wait method)
    /// </param>
    /// <returns></returns>
    EventWaiterResult<TEventArgs> SetUpAndWait(TimeSpan timeout, CancellationToken cancellationToken = default);
}
