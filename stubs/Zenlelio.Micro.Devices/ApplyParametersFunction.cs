// Stand-in for the device host's ApplyParametersFunction: a function that hands a device's pending target values, or a group of parameter collections, to the (simulated) hardware, which reaches them at once.
using System.Threading;

namespace Zenlelio.Micro.Devices
{
    public class ApplyParametersFunction : FunctionBase
    {
        private readonly Device device;
        private readonly ParameterCollectionGroup parameterGroup;

        public ApplyParametersFunction(Device device, bool isJobManagerVisible)
        {
            this.device = device;
            this.IsJobmanagerVisible = isJobManagerVisible;
        }

        /// <summary>
        /// Sends every parameter of the group to the device of the microscope whose component id the collection carries.
        /// </summary>
        public ApplyParametersFunction(ParameterCollectionGroup parameterGroup, string name)
        {
            this.parameterGroup = parameterGroup;
            this.Name = name;
        }

        public Device Device
        {
            get { return this.device; }
        }

        public string Name { get; set; }

        /// <summary>
        /// The component whose stop ends the function.
        /// </summary>
        public ComponentId StopComponentId { get; set; }

        /// <summary>
        /// Signalled when the function has completed.
        /// </summary>
        public EventWaitHandle GetIsCompleteHandle()
        {
            return ((IGetJobHandles)this).GetIsCompleteHandle();
        }

        protected override void ExecuteCore()
        {
            if (this.device != null)
            {
                this.device.Apply();
                return;
            }

            foreach (ParameterCollection parameters in this.parameterGroup)
            {
                Device target = Microscope.Instance.FindDevice(parameters.Id);
                if (target == null)
                {
                    continue;
                }

                foreach (Parameter parameter in parameters)
                {
                    target.ResynchronizeInternal(parameters.Id, parameter);
                }
            }
        }
    }
}
