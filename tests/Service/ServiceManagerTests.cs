/*
 * Exercises ServiceManager routing in four cases: a request before initialization, a serialized
 * request for an unknown job, the XML round trip of an interrupt command, and controller creation
 * at initialization. The last case runs in its own application domain through ControllerStart.
 * There two plug-in controllers are registered by hand, and the names recorded by their shared
 * base constructor are read back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;
using Zenlelio.Micro;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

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
            // A plain list is enough: the answer is expected during TakeServiceRequest itself,
            // with nothing to wait for.
            var responses = new List<ServiceResponse>();
            System.EventHandler<ServiceResponseAvailableEventArgs> handler = (s, e) => responses.Add(e.Response);
            ServiceManager.Instance.ServiceResponseAvailable += handler;
            try
            {
                // Empty controller and id, with Stop mode; the command's contents don't matter
                // while the manager is uninitialized.
                var request = new ServiceRequest("Client", "ExecuteExperiment", new ExperimentCommand(string.Empty, string.Empty, ExperimentCommand.InterruptionModeType.Stop));
                ServiceManager.Instance.TakeServiceRequest(request);
            }
            finally
            {
                ServiceManager.Instance.ServiceResponseAvailable -= handler;
            }

            // Exactly one response, addressed back to the request's sender "Client".
            ServiceResponse response = Assert.Single(responses);
            Assert.Equal("UserInformation", response.Id);
            Assert.Equal("Client", response.SenderId);
        }

        [Fact]
        public void ASerializedRequestOfAnUnknownJobReachesListenersWithItsPayload()
        {
            // Initialized first, unlike the previous test, so the request is routed instead of
            // refused.
            ServiceManager.Instance.Initialize();
            var received = new List<ServiceRequest>();
            System.EventHandler<ServiceRequestAvailableEventArgs> handler = (s, e) => received.Add(e.Request);
            ServiceManager.Instance.ServiceRequestAvailable += handler;
            try
            {
                var sent = new ServiceRequest("Client", "SomeJob", new InitializeServiceData { LanguageId = "de-DE" });
                // GetXmlString writes the request under a "ServiceRequest" element, and
                // TakeSerializedServiceRequest parses it. The unknown job "SomeJob" is passed on
                // to ServiceRequestAvailable listeners.
                ServiceManager.Instance.TakeSerializedServiceRequest(sent.GetXmlString("ServiceRequest"));
            }
            finally
            {
                ServiceManager.Instance.ServiceRequestAvailable -= handler;
                ServiceManager.Instance.Uninitialize();
            }

            ServiceRequest request = Assert.Single(received);
            Assert.Equal("SomeJob", request.Id);
            // The typed payload survives serialization with its LanguageId.
            Assert.Equal("de-DE", request.GetPayload<InitializeServiceData>().LanguageId);
        }

        [Fact]
        public void AnInterruptIsKeptAsAPauseOfTheSameExperimentAcrossTheWire()
        {
            var command = new ExperimentCommand("Controller", "42", ExperimentCommand.InterruptionModeType.Interrupt);
            // This overload takes no sender. CloneViaXml gives back the request after an XML round
            // trip.
            var request = new ServiceRequest("ExecuteExperiment", command).CloneViaXml();

            ExperimentCommand read = request.GetPayload<ExperimentCommand>();
            // Interrupt mode reads back as a Pause command mode for the same experiment id "42".
            Assert.Equal(ExperimentCommand.CommandModeType.Pause, read.CommandMode);
            Assert.Equal("42", read.ExperimentId);
        }

        /// <summary>
        /// Initialize Service with two experiment controllers named in its list creates both. In an
        /// application domain of its own, as ExperimentRunTests: the service is set up once a process.
        /// </summary>
        [Fact]
        public void EveryExperimentControllerNamedInTheListIsCreated()
        {
            // ApplicationBase is set so the new domain finds the test assemblies, and unloading it
            // discards the service set up inside.
            AppDomain domain = AppDomain.CreateDomain("ServiceManagerTests", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                var start = (ControllerStart)domain.CreateInstanceAndUnwrap(typeof(ControllerStart).Assembly.FullName, typeof(ControllerStart).FullName);
                // The controller list is full type names joined by ';'.
                string[] created = start.Initialize(typeof(FirstListedExperimentController).FullName + ";" + typeof(SecondListedExperimentController).FullName);

                // Recorded in list order, one entry per listed controller.
                Assert.Equal(new[] { "First", "Second" }, created);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs inside the second domain; the test sees only the array Initialize returns.
        /// </summary>
        public sealed class ControllerStart : MarshalByRefObject
        {
            public string[] Initialize(string experimentControllers)
            {
                // The attributes say RegisterManually = true, so both types are registered here
                // before InitializeService reads the list.
                AssemblyAttributeReflector.Instance.RegisterPlugInType(typeof(FirstListedExperimentController));
                AssemblyAttributeReflector.Instance.RegisterPlugInType(typeof(SecondListedExperimentController));
                var responses = new BlockingCollection<ServiceResponse>();
                ServiceManager.Instance.Initialize();
                ServiceManager.Instance.ServiceResponseAvailable += (s, e) => responses.Add(e.Response);
                try
                {
                    var initData = new InitializeServiceData { LanguageId = "en-US", SubHardwareManagers = string.Empty, ExperimentControllers = experimentControllers };
                    ServiceManager.Instance.TakeServiceRequest(new ServiceRequest("ZENService", "InitializeService", initData));
                    ServiceResponse response;
                    // The empty loop drains responses until the Microscope state arrives or 20
                    // seconds pass without a response.
                    while (responses.TryTake(out response, 20000) && !(response.Id == "ServiceRequestState" && response.GetPayload<ServiceRequestState>().ComponentId == "Microscope"))
                    {
                    }
                }
                finally
                {
                    ServiceManager.Instance.Uninitialize();
                }

                // Created is static and filled by the controllers' constructors during
                // initialization; the fresh domain keeps out controllers built by other runs.
                return ListedExperimentController.Created.ToArray();
            }
        }
    }

    /// <summary>
    /// Base for the two listed controllers; each constructor appends its tag to a shared list.
    /// </summary>
    public abstract class ListedExperimentController : ExperimentController
    {
        /// <summary>
        /// Shared by both subclasses and never cleared, so it lives as long as its application
        /// domain.
        /// </summary>
        public static readonly List<string> Created = new List<string>();

        /// <summary>
        /// The name goes to ExperimentController; the tag is added only after the base constructor
        /// returns.
        /// </summary>
        protected ListedExperimentController(string name, string created)
            : base(name)
        {
            Created.Add(created);
        }
    }

    /// <summary>
    /// Registered by hand in ControllerStart.Initialize.
    /// </summary>
    [PlugIn(typeof(IExperimentController), RegisterManually = true)]
    public sealed class FirstListedExperimentController : ListedExperimentController
    {
        public FirstListedExperimentController(string name)
            : base(name, "First")
        {
        }
    }

    [PlugIn(typeof(IExperimentController), RegisterManually = true)]
    public sealed class SecondListedExperimentController : ListedExperimentController
    {
        public SecondListedExperimentController(string name)
            : base(name, "Second")
        {
        }
    }
}
