// Stand-in for the device host's LightPathDevice: a device that sits in the microscope's light paths, linked to the device before it and the devices after it on each path.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class LightPathDevice : Device
    {
        private readonly Dictionary<LightPathType, LightPathInformation> lightPaths = new Dictionary<LightPathType, LightPathInformation>();

        public LightPathDevice()
        {
        }

        public LightPathDevice(ComponentId componentId)
            : base(componentId)
        {
        }

        public string ComponentName
        {
            get { return ComponentId != null ? ComponentId.Id : string.Empty; }
        }

        public LightPathInformation ObservationPath
        {
            get { return GetLightPath(LightPathType.Observation); }
        }

        public LightPathInformation TransmittedLightPath
        {
            get { return GetLightPath(LightPathType.Transmitted); }
        }

        public LightPathInformation ReflectedLightPath
        {
            get { return GetLightPath(LightPathType.Reflected); }
        }

        public LightPathInformation ObliqueLightPath
        {
            get { return GetLightPath(LightPathType.Oblique); }
        }

        /// <summary>
        /// The device's component id as text (as the service components name it).
        /// </summary>
        public string ID
        {
            get { return ComponentId.Id; }
        }

        /// <summary>
        /// The service components' name for the device's link on the reflected light path.
        /// </summary>
        public LightPathInformation ReflectedLightPathNode
        {
            get { return ReflectedLightPath; }
        }

        /// <summary>
        /// The service components' name for the device's link on the transmitted light path.
        /// </summary>
        public LightPathInformation TransmittedLightPathNode
        {
            get { return TransmittedLightPath; }
        }

        /// <summary>
        /// The device's link on one path; a path the device is not on has no predecessor and no
        /// successors.
        /// </summary>
        public LightPathInformation GetLightPath(LightPathType type)
        {
            lock (lightPaths)
            {
                LightPathInformation information;
                if (!lightPaths.TryGetValue(type, out information))
                {
                    information = new LightPathInformation(type) { Owner = this };
                    lightPaths.Add(type, information);
                }

                return information;
            }
        }

        /// <summary>
        /// Puts <paramref name="successor"/> after this device on the path <paramref name="type"/>.
        /// </summary>
        internal void AddSuccessor(LightPathType type, LightPathDevice successor)
        {
            GetLightPath(type).Successors.Add(successor);
            successor.GetLightPath(type).Predecessor = this;
            UpdateLightPath();
            successor.UpdateLightPath();
        }

        /// <summary>
        /// The device's own transmittance toward <paramref name="successorId"/> on the path
        /// <paramref name="type"/>: a device that does not filter passes the whole spectrum.
        /// </summary>
        public virtual LM.BandSpectrum GetBandSpectrum(string successorId, LightPathType type)
        {
            return LM.BandSpectrum.One;
        }

        /// <summary>
        /// The sampled form of <see cref="GetBandSpectrum"/>.
        /// </summary>
        public virtual Purl.Net.Exeml.SpectrumDataCollection GetSampledSpectrum(string successorId, LightPathType type)
        {
            return LM.TransmittanceDataCollection.One;
        }

        protected virtual void UpdateLightPath()
        {
        }

        /// <summary>
        /// The device's own transmittance (a light source: its emission), whatever comes after it.
        /// </summary>
        public LM.BandSpectrum GetBandSpectrum()
        {
            return GetBandSpectrum(string.Empty, LightPathType.Observation);
        }

        /// <summary>
        /// Updates this device and every device after it on the path <paramref name="type"/>.
        /// </summary>
        public void UpdateLightPath(LightPathType type)
        {
            UpdateLightPath();
            foreach (LightPathDevice successor in GetLightPath(type).Successors)
            {
                successor.UpdateLightPath(type);
            }
        }
    }
}
