/*
 * Exposes a single Guid through the parameterless GetGuid.
 */
using System;

namespace Zenlelio.Micro.Interfaces;

public interface IGetPersistenceGuid
{
	Guid GetGuid();
}
