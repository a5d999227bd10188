using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.SharedPatterns;
using System;

namespace Zenlelio.Micro.Utilities;

/// <summary>
/// Provides the FreezeEvents extension for <see cref="IFreezeEvents"/>.
/// </summary>
[ExcludeFromCodeCoverage]
public static class FreezeEventsExtension
{
    /// <summary>
    /// Freezes/unfreezes events until the disposable gets disposed.
    /// </summary>
    /// <param name="freezable">May not be <see langword="null"/>.</param>
    /// <returns>A disposable which will unfreeze the control/machine when it get disposed.</returns>
    public static IDisposable FreezeEvents(this IFreezeEvents freezable)
    {
        // Freezing starts immediately, and the returned object undoes it on dispose. The intended
        // pattern is to wrap the call in a using block.
        freezable.FreezeEvents(true);
        return new DisposeDelegate(() => { freezable.FreezeEvents(false); });
    }
}
