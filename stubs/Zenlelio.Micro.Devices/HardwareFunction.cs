// Stand-in for the device host's HardwareFunction: a function that runs one action of the (simulated) hardware, a move or a calibration, which the stand-in devices finish at once.
using System;

namespace Zenlelio.Micro.Devices
{
    public class HardwareFunction : FunctionBase
    {
        private readonly Action action;

        public HardwareFunction(Action action)
        {
            this.action = action;
        }

        /// <summary>
        /// A function that sends the request to the service (and returns once it is taken).
        /// </summary>
        public HardwareFunction(ServiceRequest request)
            : this(() => DeviceManager.Instance.SendServiceRequest(request))
        {
        }

        /// <summary>
        /// The longest time the caller waits for the hardware; the stand-in devices finish at once.
        /// </summary>
        public int Timeout { get; set; }

        protected override void ExecuteCore()
        {
            if (this.action != null)
            {
                this.action();
            }
        }
    }
}
