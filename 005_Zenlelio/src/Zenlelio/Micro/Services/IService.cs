using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro.Services;

/// <summary>
///     Represents a generic service that exposes a core type.
/// </summary>
/// <typeparam name="T">The interface type representing the core of the service.</typeparam>
public interface IService<out T> : IService
{
    /// <summary>
    ///     Gets the core type that exposes the service or "Engine" if this lives in the core.
    /// </summary>
    T Core { [return: NotNull] get; }
}
