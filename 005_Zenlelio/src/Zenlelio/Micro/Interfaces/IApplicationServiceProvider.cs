using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// TryGetService returns null for an unregistered type, while GetService throws.
/// </summary>
public interface IApplicationServiceProvider
{
	/// <summary>
	/// Returns the given service if it is registered, otherwise null.
	/// </summary>
	[return: MaybeNull]
	T TryGetService<T>() where T : class, IService;

	/// <summary>
	/// Returns the given service. If the service is not registered, this method will throw.
	/// </summary>
	[return: NotNull]
	T GetService<T>() where T : class, IService;

	/// <summary>
	/// Returns the registrations in the order in which they were registered.
	/// </summary>
	[return: NotNull]
	IEnumerable<ServiceRegistrationInfo> GetServiceRegistrations();

	/// <summary>
	/// Shutdown all services in reverse order of registration
	/// </summary>
	void Shutdown();
}
