/*
 * Base for queued tasks built from a client ServiceRequest: it keeps the request it was given and
 * exposes the request, client and sender identifiers and the typed payload, while failures in the
 * task's work are logged by the inherited Perform.
 */
using System;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    public abstract class RequestBase : ServiceQueueWorkerTask
    {
        private readonly ServiceRequest originalRequest;

        protected RequestBase(ServiceRequest serviceRequest)
        {
            this.originalRequest = serviceRequest;
        }

        /// <summary>
        /// Leaves the wrapped request null, so the three identifier properties below return empty
        /// strings instead of failing.
        /// </summary>
        protected RequestBase()
        {
        }

        public ServiceRequest OriginalRequest
        {
            get
            {
                return originalRequest;
            }
        }

        public string RequestId
        {
            get
            {
                return originalRequest == null ? String.Empty : originalRequest.RequestId;
            }
        }

        public string ClientId
        {
            get
            {
                return originalRequest == null ? String.Empty : originalRequest.ClientId;
            }
        }

        public string SenderId
        {
            get
            {
                return originalRequest == null ? String.Empty : originalRequest.SenderId;
            }
        }

        public T GetData<T>()
            where T : IXPersistable, new()
        {
            return originalRequest.GetPayload<T>();
        }
    }
}
