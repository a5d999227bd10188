using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Interfaces;

/// <summary>
/// Provides a dictionary of currently loaded documents and document collections.
/// </summary>
public interface IObjectNamespaceService : IDictionary<string, object>, IService
{
	/// <summary>
	/// Raised when a named object is read or written.
	/// </summary>
	event EventHandler<NamedObjectEventArgs> GetNamedObject;

	event EventHandler<NamedObjectEventArgs> SetNamedObject;

	object GetObjectInstance(string name);

	void RegisterDataContext(string name, object instance);
}
