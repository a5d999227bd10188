/*
 * Queue worker task that delivers the response to an earlier request. When processed, it builds a
 * ServiceResponse from the request's ids plus a type and payload and raises it through the service
 * manager. The optional wait handle lets the producer block until the queue has delivered the
 * response.
 */
using System.Threading;

using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    public class ResponseTask : ServiceQueueWorkerTask
    {
        public ResponseTask(RequestBase originalRequest, string type, IXPersistable data)
        {
            this.OriginalRequest = originalRequest;
            this.Type = type;
            this.Data = data;
        }

        /// <param name="originalRequest"></param>
        /// <param name="type"></param>
        /// <param name="data"></param>
        /// <param name="enableWait">Enables waiting for this task to be processed.</param>
        public ResponseTask(RequestBase originalRequest, string type, IXPersistable data, bool enableWait)
            : this(originalRequest, type, data)
        {
            // Only tasks built with enableWait get an event; for the others Wait returns at once.
            if (enableWait)
            {
                this.handle = new ManualResetEvent(false);
            }
        }

        internal RequestBase OriginalRequest { get; private set; }

        internal string SenderId
        {
            get
            {
                // With no original request the ids are empty strings, so a response can still be
                // sent without one.
                return this.OriginalRequest == null ?
                     string.Empty : this.OriginalRequest.SenderId;
            }
            
        }

        internal string RequestId
        {
            get
            {
                return this.OriginalRequest == null ? 
                    string.Empty : this.OriginalRequest.RequestId;
            }
        }

        internal string ClientId
        {
            get
            {
                return this.OriginalRequest == null ? 
                    string.Empty : this.OriginalRequest.ClientId;
            }
        }

        internal string Type { get; private set; }

        internal IXPersistable Data { get; private set; }

        /// <summary>
        /// Blocks for up to timeout milliseconds until PerformCore has delivered; the result of
        /// WaitOne is dropped, so the caller cannot tell a timeout from delivery.
        /// </summary>
        public void Wait(int timeout)
        {
            if (this.handle != null)
            {
                this.handle.WaitOne(timeout);
            }
        }

        public override bool PerformCore()
        {
            ServiceManager.Instance.OnServiceResponseAvailable(new ServiceResponse(this.RequestId, this.SenderId, this.ClientId, this.Type, this.Data));

            // Set only after OnServiceResponseAvailable returns; if that call throws, the event is
            // never set and the waiter runs into its timeout.
            if (this.handle != null)
            {
                this.handle.Set();
            }

            return true;
        }

        private readonly ManualResetEvent handle;    
    }
}
