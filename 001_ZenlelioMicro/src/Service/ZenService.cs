/*
 * WCF duplex endpoint with one instance per client session. Clients push serialized command
 * packages, which go straight to the ServiceManager singleton. Every response that ServiceManager
 * raises is wrapped and pushed back through the session's callback channel. The constructor
 * subscribes to the response event and Dispose unsubscribes, so each live session receives every
 * response raised while it exists. Send failures are logged, not thrown.
 */
using System;
using System.ServiceModel;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Service
{
    /// <summary>Service Contract for the ZenService.</summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public sealed class ZenService : IServiceDuplex, IDisposable
    {
        #region loggers
        private static readonly ILog2 Log = Log4NetWrapper.GetLogger(typeof(ZenService));
        #endregion

        #region members
        private IServiceDuplexCallback callback;
        #endregion

        /// <summary>Initializes a new instance of the ZenService class.</summary>
        public ZenService()
        {
            Log.Debug("Service()");
            // Needs a current OperationContext, so only WCF can create an instance, inside an
            // incoming call.
            this.callback = OperationContext.Current.GetCallbackChannel<IServiceDuplexCallback>();

            // Each live session adds its own handler, so one response reaches every connected
            // client.
            ServiceManager.Instance.ServiceResponseAvailable += this.Instance_ServiceResponseAvailable;
            // Each new session overwrites Instance, so it always points to the latest one.
            ZenService.Instance = this;
        }

        /// <summary>The most recently created ZenService instance.</summary>
        public static ZenService Instance { get; private set; }

        #region IDisposable Members

        /// <summary>Dispose ZenService instance.</summary>
        public void Dispose()
        {
            Log.Debug("Dispose()");
            // A response that arrives after this point finds the callback null, and SendResponse
            // tries to get it again from the current OperationContext.
            this.callback = null;
            ServiceManager.Instance.ServiceResponseAvailable -= this.Instance_ServiceResponseAvailable;
            if (ZenService.Instance == this)
            {
                ZenService.Instance = null;
            }
        }

        #endregion
        
        #region IServiceDuplex Members

        /// <summary>Forward the serialized ServiceRequest payload (ServiceRequestPackage) containing incoming commands and data to the ServiceManager.</summary>
        /// <param name="request">Instance of ServiceRequestPackage containing the incoming commands.</param>
        public void TakeRequest(ServiceRequestPackage request)
        {
            // The serialized request is logged only when debug logging is on.
            if (Log.IsDebugEnabled)
            {
                Log.Debug(request.SerializedServiceRequest);
            }

            // The package is passed on as serialized text; parsing and execution happen inside
            // ServiceManager.
            ServiceManager.Instance.TakeSerializedServiceRequest(request.SerializedServiceRequest);
        }

        /// <summary>Pseudo implementation for logon methods. Called from remote instances directly after instantiating ZenServiceClient.</summary>
        /// <returns>Dummyimplementation for connection allowed (for .NET back compatibility).</returns>
        public bool TakeLogOn()
        {
            // Returns true for every caller.
            bool success = true;

            return success;
        }

        /// <summary>Logoff pseudo implementation. Shuts the application down if requested.</summary>
        /// <param name="shutdown">Program has to shutdown right away (no more wcf-instances are allowed).</param>
        public void TakeLogOff(bool shutdown)
        {
            if (shutdown)
            {
                // Only a true flag calls ServiceManager's shutdown action, which
                // ZenServiceApplication.Initialize sets from its shutdown delegate.
                ServiceManager.Instance.PerformShutdownAction();
            }
        }

        /// <summary>Sends the ServiceResponsePackage containing the generated reply commands to the remote callback.</summary>
        /// <param name="response">ServiceReply containing all the calls and their return values.</param>
        public void SendResponse(ServiceResponsePackage response)
        {
            // Fix for race condiion on shutdown:
            if (this.callback == null)
            {
                // Outside a WCF call, OperationContext.Current is null. The callback then stays
                // null and the response is dropped without any log entry.
                if (OperationContext.Current != null)
                {
                    this.callback = OperationContext.Current.GetCallbackChannel<IServiceDuplexCallback>();
                }
            }

            try
            {
                if (this.callback != null)
                {
                    this.callback.TakeResponse(response);
                }
            }
            catch (CommunicationException ex)
            {
                // A faulted or closed client channel throws here. Catching it keeps the exception
                // out of the ServiceManager event that raised the response.
                Log.ErrorFormat("SendResponse(): Caught a communication exception: {0}", ex);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("SendResponse(): Caught an exception: {0}", ex);
            }
        }
        #endregion
        #region Private Methods

        private void Instance_ServiceResponseAvailable(object sender, Devices.ServiceResponseAvailableEventArgs e)
        {
            // Wraps the response object from the event; the response is serialized again only for
            // the debug log.
            ServiceResponsePackage responsePackage = new ServiceResponsePackage();
            responsePackage.ServiceResponse = e.Response;
            if (Log.IsDebugEnabled)
            {
                Log.Debug(e.Response.GetXmlString("ServiceResponse"));
            }
            this.SendResponse(responsePackage);
        }
        #endregion
    }
}
