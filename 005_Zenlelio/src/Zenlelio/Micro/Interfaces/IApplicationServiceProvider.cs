using System;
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
	/// Raised when a service is registered for a type, replacing the one registered before.
	/// </summary>
	event EventHandler<ServiceRegisteredEventArgs> ServiceRegistered;

	/// <summary>
	/// Registers <paramref name="service"/> for the contract <paramref name="contractType"/>, replacing the one
	/// registered before.
	/// </summary>
	void RegisterService(Type contractType, IService service);

	/// <summary>
	/// Returns the given service; if none is registered, the one that <paramref name="defaultService"/> creates
	/// is registered and returned.
	/// </summary>
	[return: NotNull]
	T GetService<T>(Func<IService> defaultService) where T : class;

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
