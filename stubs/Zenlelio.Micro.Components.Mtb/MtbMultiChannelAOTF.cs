// Stand-in for the service's MTB multi-channel AOTF component: an AOTF of the microscope stand-in with its laser lines; each line switched on takes one of the AOTF's output channels, in line order, and is set to its intensity.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Hardware;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbMultiChannelAOTF : MtbComponent
    {
        /// <summary>
        /// For each AOTF number, the IO port key wired to each output channel; empty while no wiring is configured.
        /// </summary>
        public static readonly Dictionary<int, Dictionary<int, string>> PortKeys = new Dictionary<int, Dictionary<int, string>>();

        private readonly List<MtbLaserLine> laserLines;

        public MtbMultiChannelAOTF(string componentId, AOTF aotf, IEnumerable<MtbLaserLine> laserLines, SubHardwareManager manager)
            : base(componentId, aotf, manager)
        {
            this.laserLines = laserLines.ToList();
        }

        /// <summary>
        /// The AOTF itself, as the MTB API object it stands for.
        /// </summary>
        public MtbMultiChannelAOTF Component
        {
            get { return this; }
        }

        public IEnumerable<MtbLaserLine> LaserLines
        {
            get { return laserLines; }
        }

        public int NumberOfLaserLines
        {
            get { return laserLines.Count; }
        }

        public int NumberOfOutputChannels
        {
            get
            {
                AOTFConfiguration configuration = ((AOTF)Device).Configuration;
                return configuration != null ? configuration.NumberOfOutputChannels : 0;
            }
        }

        public MTBAOTFControlMode ControlMode { get; private set; }

        public void SetControlMode(MTBAOTFControlMode mode)
        {
            ControlMode = mode;
        }

        /// <summary>
        /// Gives each line switched on an output channel (1-based, in line order; 0 for lines off);
        /// false when more lines are on than the AOTF has channels.
        /// </summary>
        public bool CanSwitchOnLines(MTBOnOff[] states, ref int[] outputChannelIds)
        {
            int[] channels = new int[states.Length];
            int next = 0;
            for (int i = 0; i < states.Length; i++)
            {
                if (states[i] == MTBOnOff.On)
                {
                    if (++next > NumberOfOutputChannels)
                    {
                        return false;
                    }

                    channels[i] = next;
                }
            }

            outputChannelIds = channels;
            return true;
        }

        /// <summary>
        /// Switches the lines: a line on gets its intensity (in the unit given), a line off 0;
        /// nothing is switched when the lines don't fit the output channels.
        /// </summary>
        public bool SelectLines(MTBOnOff[] states, double[] intensities, string unit, out int[] outputChannels)
        {
            outputChannels = null;
            if (!CanSwitchOnLines(states, ref outputChannels))
            {
                return false;
            }

            for (int i = 0; i < states.Length && i < laserLines.Count; i++)
            {
                double intensity = states[i] == MTBOnOff.On && intensities != null && i < intensities.Length && !double.IsNaN(intensities[i]) ? intensities[i] : 0.0;
                MtbLaserLine line = laserLines[i];
                line.Device.TargetParameterGroup.OpenById(line.Device.ComponentId).Open("Intensity").SetValue(intensity.ToString("R", CultureInfo.InvariantCulture));
                line.Device.Apply();
                line.UpdateParameters(ParameterStatus.Valid);
            }

            return true;
        }
    }
}
