/*
 * Service holding ProgressJob objects: jobs are added and removed, listed through a non-null
 * GetJobs, pruned of completed ones, or all cancelled with a wait bounded in milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Interfaces;

public interface IJobManager : IService
{
	event EventHandler WeakJobAdded;

	void Add(ProgressJob job);

	void Remove(ProgressJob job);

	[return: NotNull]
	IList<ProgressJob> GetJobs();

	void RemoveCompleted();

	void CancelAllJobsAndWait(int timeoutMilliseconds);
}
