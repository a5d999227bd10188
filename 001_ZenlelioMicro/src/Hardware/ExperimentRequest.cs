/*
 * Request that starts an experiment on the controller given at construction, passing itself so the
 * controller can read the ExperimentCommand; the command comes from the original request's payload
 * on first access and is cached afterwards.
 */
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.Hardware
{
    public class ExperimentRequest : RequestBase
    {

        internal ExperimentRequest(IExperimentController controller, ServiceRequest serviceRequest)
            : base(serviceRequest)
        {
            this.Controller = controller;
        }

        public IExperimentController Controller { get; private set; }

        public ExperimentCommand Command
        {
            get
            {
                if (this.command == null)
                {
                    this.command = this.OriginalRequest.GetPayload<ExperimentCommand>();
                }
                return this.command;
            }
        }

        public override bool PerformCore()
        {
            // Without a controller nothing starts, but the request still reports success.
            if (this.Controller != null)
            {
                this.Controller.StartExperiment(this);
            }
            return true;
        }

        private ExperimentCommand command;
    }

}
