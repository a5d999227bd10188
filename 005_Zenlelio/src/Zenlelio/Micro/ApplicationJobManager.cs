/*
 * Gives callers a job manager they never have to null-check. Each read of Service, and of
 * Instance, which forwards to it, asks the application service provider for an IJobManager. When
 * none is registered, it returns one shared no-op implementation instead.
 */
using System;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// Global accessor for jobs.
    /// </summary>
    public static class ApplicationJobManager
    {
        public static IJobManager Instance => Service;
        public static IJobManager Service
        {
            get
            {
                // This is queried on every read, so a manager registered later replaces the
                // fallback from then on.
                IJobManager service = ApplicationServiceProvider.Instance.TryGetService<IJobManager>();

                if (service == null)
                {
                    // The fallback is created once and reused by every later read that finds no
                    // registered manager.
                    if (nullService == null)
                    {
                        nullService = new NullService();
                    }

                    service = nullService;
                }

                return service;
            }
        }

        #region private data
        private static IJobManager nullService;
        private class NullService : IJobManager
        {
            #region IJobManager Members

            public event EventHandler WeakJobAdded;

            public void Add(ProgressJob job)
            {
                // The event is only read and discarded, so subscribers are never notified of added
                // jobs.
                _ = WeakJobAdded;
            }

            public void Remove(ProgressJob job)
            {
            }

            public System.Collections.Generic.IList<ProgressJob> GetJobs()
            {
                return Array.Empty<ProgressJob>();
            }

            public void RemoveCompleted()
            {
            }

            public void CancelAllJobsAndWait(int timeoutMilliseconds)
            {
            }

            #endregion
        }
        #endregion
    }
}
