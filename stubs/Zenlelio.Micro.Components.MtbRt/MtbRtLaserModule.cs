// Stand-in for the service's MTB real-time laser module component: the laser module of the microscope stand-in with its lines; settings naming only its lines with intensities of 0 to 100 % can be executed, and a validated sequence of settings can be started for interactive stepping.
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Hardware;
using ZENLELIO.MTB.Api;

namespace Zenlelio.Micro.Components.MtbRt
{
    public class MtbRtLaserModule : MtbComponent
    {
        private readonly List<MtbRtLaserLine> lines;

        public MtbRtLaserModule(string componentId, Zenlelio.Micro.Devices.MtbRt.LaserModule module, IEnumerable<MtbRtLaserLine> lines, SubHardwareManager manager)
            : base(componentId, module, manager)
        {
            this.lines = lines.ToList();
        }

        /// <summary>
        /// The module itself, as the MTB API object it stands for.
        /// </summary>
        public MtbRtLaserModule Component
        {
            get { return this; }
        }

        public IEnumerable<MtbRtLaserLine> Lines
        {
            get { return lines; }
        }

        /// <summary>
        /// The sequence started last for interactive stepping; empty before any.
        /// </summary>
        public IList<IMTBRTLaserModuleSetting> InteractiveSequence { get; private set; } = new List<IMTBRTLaserModuleSetting>();

        /// <summary>
        /// Whether the settings can be executed: not when one names a line the module lacks or an intensity outside 0 to 100 %.
        /// </summary>
        public MTBRTValidationResult Validate(IMTBRTLaserModuleSetting[] settings)
        {
            var lineIds = new HashSet<string>(lines.Select(l => l.ComponentId));
            foreach (IMTBRTLaserModuleSetting setting in settings ?? new IMTBRTLaserModuleSetting[0])
            {
                if (setting == null || setting.LineIntensities.Any(l => !lineIds.Contains(l.Key) || l.Value < 0.0 || l.Value > 100.0))
                {
                    return MTBRTValidationResult.NotExecutable;
                }
            }

            return MTBRTValidationResult.Ok;
        }

        /// <summary>
        /// Keeps the settings for interactive stepping; refused when they can't be executed.
        /// </summary>
        public bool StartInteractiveSequence(IMTBRTLaserModuleSetting[] settings)
        {
            if (Validate(settings) != MTBRTValidationResult.Ok)
            {
                return false;
            }

            InteractiveSequence = settings.ToList();
            return true;
        }
    }
}
