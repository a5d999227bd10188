/*
 * Sends InitializeService and then GetMicroscopeConfiguration to the ServiceManager singleton and
 * waits for two replies: a ServiceRequestState for the Microscope component and a
 * MicroscopeConfiguration response. Replies arrive through ServiceResponseAvailable into a
 * blocking queue. The handler is removed and the manager uninitialized in finally, so later tests
 * in the process find it uninitialized.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Tests.Service
{
    /// <summary>
    /// The tray's "Initialize Service ..." item: the InitializeService and GetMicroscopeConfiguration
    /// requests start the hardware through the microscope stand-in and answer the client.
    /// </summary>
    public class ServiceInitializationTests
    {
        [Fact]
        public void InitializingTheServiceReportsTheMicroscopeReadyAndSendsItsConfiguration()
        {
            var responses = new BlockingCollection<ServiceResponse>();
            System.EventHandler<ServiceResponseAvailableEventArgs> handler = (s, e) => responses.Add(e.Response);
            // The requests follow initialization. ServiceManagerTests shows an ExecuteExperiment
            // sent before it being answered at once with UserInformation.
            ServiceManager.Instance.Initialize();
            ServiceManager.Instance.ServiceResponseAvailable += handler;
            try
            {
                var initData = new InitializeServiceData { LanguageId = "en-US", SubHardwareManagers = string.Empty };
                ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ZENService", "InitializeService", initData));
                ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ZENService", "GetMicroscopeConfiguration"));

                ServiceRequestState microscope = null;
                ServiceResponse configuration = null;
                ServiceResponse response;
                // Stops once both replies are in, or when 20 seconds pass with no response. In
                // that case one stays null and fails the NotNull checks below. Other responses,
                // including other components' states, are dropped.
                while ((microscope == null || configuration == null) && responses.TryTake(out response, 20000))
                {
                    if (response.Id == "ServiceRequestState" && response.GetPayload<ServiceRequestState>().ComponentId == "Microscope")
                    {
                        microscope = response.GetPayload<ServiceRequestState>();
                    }
                    else if (response.Id == "MicroscopeConfiguration")
                    {
                        configuration = response;
                    }
                }

                Assert.NotNull(microscope);
                Assert.Equal(ServiceRequestStateType.Ready, microscope.State);
                Assert.NotNull(configuration);
                // The payload is an XStorage; finding the element with the microscope's component
                // id shows the configuration describes the microscope.
                Assert.NotNull(configuration.GetPayload<XStorageResponseData>().Storage.FindElementById(ComponentIds.Microscope.Id));
            }
            finally
            {
                ServiceManager.Instance.ServiceResponseAvailable -= handler;
                ServiceManager.Instance.Uninitialize();
            }
        }
    }
}
