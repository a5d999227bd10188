// Stand-in for the service's MTB microscope manager component: the light and contrast manager of the microscope stand-in; their modes can be saved and brought back (pushed and popped), and it tells whether dazzle protection is on.
using System.Collections.Generic;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbMicroscopeManager : MtbComponent
    {
        private readonly Stack<KeyValuePair<LightManagerModes, ContrastManagerModes>> savedModes = new Stack<KeyValuePair<LightManagerModes, ContrastManagerModes>>();

        public MtbMicroscopeManager(string componentId, MicroscopeManager microscopeManager, SubHardwareManager manager)
            : base(componentId, microscopeManager, manager)
        {
        }

        public new MicroscopeManagerConfiguration Configuration
        {
            get { return ((MicroscopeManager)Device).Configuration; }
        }

        public bool IsDazzleProtectionEnabled
        {
            get { return ((MicroscopeManager)Device).ActualIsDazzleProtection; }
        }

        /// <summary>
        /// Saves the light and contrast manager modes.
        /// </summary>
        public void PushLightAndContrastManager()
        {
            MicroscopeManager device = (MicroscopeManager)Device;
            savedModes.Push(new KeyValuePair<LightManagerModes, ContrastManagerModes>(device.ActualLightManagerMode, device.ActualContrastManagerMode));
        }

        /// <summary>
        /// Brings back the modes saved last; nothing happens when none are saved.
        /// </summary>
        public void PopLightAndContrastManager()
        {
            if (savedModes.Count == 0)
            {
                return;
            }

            KeyValuePair<LightManagerModes, ContrastManagerModes> modes = savedModes.Pop();
            MicroscopeManager device = (MicroscopeManager)Device;
            device.LightManagerMode = modes.Key;
            device.ContrastManagerMode = modes.Value;
            device.Apply();
            UpdateParameters(ParameterStatus.Valid);
        }
    }
}
