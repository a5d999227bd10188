using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;

namespace Tests.Service
{
    /// <summary>
    /// Every client job reaches the ZEN service as a ServiceRequest that the ServiceManager routes.
    /// </summary>
    public class ServiceManagerTests
    {
        [Fact]
        public void AnExperimentRequestBeforeInitializationIsAnsweredAtOnceWithAnError()
        {
            var responses = new List<ServiceResponse>();
            System.EventHandler<ServiceResponseAvailableEventArgs> handler = (s, e) => responses.Add(e.Response);
            ServiceManager.Instance.ServiceResponseAvailable += handler;
            try
            {
                var request = new ServiceRequest("Client", "ExecuteExperiment", new ExperimentCommand(string.Empty, string.Empty, ExperimentCommand.InterruptionModeType.Stop));
                ServiceManager.Instance.TakeServiceRequest(request);
            }
            finally
            {
                ServiceManager.Instance.ServiceResponseAvailable -= handler;
            }

            ServiceResponse response = Assert.Single(responses);
            Assert.Equal("UserInformation", response.Id);
            Assert.Equal("Client", response.SenderId);
        }

        [Fact]
        public void ASerializedRequestOfAnUnknownJobReachesListenersWithItsPayload()
        {
            ServiceManager.Instance.Initialize();
            var received = new List<ServiceRequest>();
            System.EventHandler<ServiceRequestAvailableEventArgs> handler = (s, e) => received.Add(e.Request);
            ServiceManager.Instance.ServiceRequestAvailable += handler;
            try
            {
                var sent = new ServiceRequest("Client", "SomeJob", new InitializeServiceData { LanguageId = "de-DE" });
                ServiceManager.Instance.TakeSerializedServiceRequest(sent.GetXmlString("ServiceRequest"));
            }
            finally
            {
                ServiceManager.Instance.ServiceRequestAvailable -= handler;
                ServiceManager.Instance.Uninitialize();
            }

            ServiceRequest request = Assert.Single(received);
            Assert.Equal("SomeJob", request.Id);
            Assert.Equal("de-DE", request.GetPayload<InitializeServiceData>().LanguageId);
        }

        [Fact]
        public void AnInterruptIsKeptAsAPauseOfTheSameExperimentAcrossTheWire()
        {
            var command = new ExperimentCommand("Controller", "42", ExperimentCommand.InterruptionModeType.Interrupt);
            var request = new ServiceRequest("ExecuteExperiment", command).CloneViaXml();

            ExperimentCommand read = request.GetPayload<ExperimentCommand>();
            Assert.Equal(ExperimentCommand.CommandModeType.Pause, read.CommandMode);
            Assert.Equal("42", read.ExperimentId);
        }
    }
}
