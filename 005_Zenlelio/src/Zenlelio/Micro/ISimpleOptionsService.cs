/*
 * Service contract returning a named string value, given a fallback default.
 */
using System.Diagnostics.CodeAnalysis;

using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro;

public interface ISimpleOptionsService : IService
{
    /// <summary>
    /// Callers must still handle a null result.
    /// </summary>
    [return: MaybeNull]
    string GetValue(string name, string defaultValue);
}
