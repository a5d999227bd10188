/*
 * Answers where lamps and light modulators sit in the light paths of the microscope: which lamp is
 * attached to the external input of the Colibri, and whether a device is configured behind another
 * one (reachable from it through the successors of its light paths), e.g. the HXP 120 shutter
 * behind the Colibri or the VivaTome, an AOTF behind the FRAP or TIRF slider or the CSU.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices
{
    public class LampHelper
    {
        private static readonly object InstanceLock = new object();
        private static LampHelper instance;

        private static readonly ComponentId FRAPSlider = new ComponentId("MTBFRAPSlider");
        private static readonly ComponentId YokogawaCSU = new ComponentId("MTBYokogawaCSU");

        private LampHelper()
        {
        }

        /// <summary>
        /// Raised when the lamps have been initialized; listeners read <see cref="AllLampsInitialized"/>
        /// first. The lamps are initialized with the microscope, so it is never pending here.
        /// </summary>
#pragma warning disable CS0067
        public event EventHandler AllLampInitializationsCompleted;
#pragma warning restore CS0067

        public static LampHelper Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return instance ?? (instance = new LampHelper());
                }
            }
        }

        /// <summary>
        /// The lamps are devices of the microscope: they are initialized with it.
        /// </summary>
        public bool AllLampsInitialized
        {
            get { return true; }
        }

        /// <summary>
        /// The lamp behind the Colibri (its external input); an empty id when there is none.
        /// </summary>
        public ComponentId ColibriAttachedLamp
        {
            get
            {
                LightPathDevice colibri = Microscope.Instance.GetDeviceById(ComponentIds.Colibri) as LightPathDevice;
                if (colibri != null)
                {
                    foreach (LightPathDevice device in GetDevicesBehind(colibri))
                    {
                        if (device is ILightSource)
                        {
                            return device.ComponentId;
                        }
                    }
                }

                return new ComponentId(string.Empty);
            }
        }

        public bool IsHXP120ShutterAfterColibri
        {
            get { return IsAfter(ComponentIds.HXP120Shutter, ComponentIds.Colibri); }
        }

        public bool IsHXP120ShutterAfterVivaTome
        {
            get { return IsAfter(ComponentIds.HXP120Shutter, ComponentIds.VivaTome); }
        }

        public bool IsAOTF1AfterFRAPSlider
        {
            get { return IsAfter(ComponentIds.AOTF1, FRAPSlider); }
        }

        public bool IsAOTF2AfterFRAPSlider
        {
            get { return IsAfter(ComponentIds.AOTF2, FRAPSlider); }
        }

        public bool IsAOTF1AfterTIRFSlider
        {
            get { return IsAfter(ComponentIds.AOTF1, ComponentIds.TIRFSlider); }
        }

        public bool IsAOTF2AfterTIRFSlider
        {
            get { return IsAfter(ComponentIds.AOTF2, ComponentIds.TIRFSlider); }
        }

        public bool IsAOTF1AfterYokogawaCSU
        {
            get { return IsAfter(ComponentIds.AOTF1, YokogawaCSU); }
        }

        public bool IsAOTF2AfterYokogawaCSU
        {
            get { return IsAfter(ComponentIds.AOTF2, YokogawaCSU); }
        }

        private static bool IsAfter(ComponentId deviceId, ComponentId anchorId)
        {
            LightPathDevice anchor = Microscope.Instance.GetDeviceById(anchorId) as LightPathDevice;
            if (anchor == null)
            {
                return false;
            }

            foreach (LightPathDevice device in GetDevicesBehind(anchor))
            {
                if (device.ComponentId != null && device.ComponentId.Primary == deviceId.Primary)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The devices reachable from the anchor through the successors of all its light paths,
        /// nearest first.
        /// </summary>
        private static IEnumerable<LightPathDevice> GetDevicesBehind(LightPathDevice anchor)
        {
            var visited = new HashSet<LightPathDevice> { anchor };
            var queue = new Queue<LightPathDevice>();
            queue.Enqueue(anchor);
            while (queue.Count > 0)
            {
                LightPathDevice current = queue.Dequeue();
                foreach (LightPathType type in new[] { LightPathType.Observation, LightPathType.Transmitted, LightPathType.Reflected, LightPathType.Oblique })
                {
                    LightPathInformation path = current.GetLightPath(type);
                    if (path == null)
                    {
                        continue;
                    }

                    foreach (LightPathDevice successor in path.Successors)
                    {
                        if (successor != null && visited.Add(successor))
                        {
                            yield return successor;
                            queue.Enqueue(successor);
                        }
                    }
                }
            }
        }
    }
}
