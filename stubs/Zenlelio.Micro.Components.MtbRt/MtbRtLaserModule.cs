// Stand-in for the service's MTB real-time laser module component: the laser module of the microscope stand-in with its lines; settings naming only its lines with intensities of 0 to 100 % can be executed, and a validated sequence of settings can be started for interactive stepping.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices;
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
        /// <summary>
        /// The client whose real-time mode runs; null while none does.
        /// </summary>
        public string RealtimeModeClientId { get; private set; }

        /// <summary>
        /// Turns each list of settings (an IMTBRTLaserModuleSetting[] per part of the experiment) into the real-time
        /// settings the module steps through (the settings as text, in the same order); the initialization setting is
        /// the module's lines. Refused when one of the lists can't be executed.
        /// </summary>
        public MTBRTValidationResult GetRealtimeSettings(IList settingsPerComponent, ref object initializationSetting, ref IList realtimeSettingsPerComponent)
        {
            var result = new ArrayList();
            foreach (object entry in settingsPerComponent)
            {
                IMTBRTLaserModuleSetting[] settings = entry as IMTBRTLaserModuleSetting[];
                MTBRTValidationResult validation = Validate(settings);
                if (settings == null || validation != MTBRTValidationResult.Ok)
                {
                    return settings == null ? MTBRTValidationResult.NotExecutable : validation;
                }

                result.Add(settings.Select(MtbRtLaserModuleSetting.SerializeSetting).ToArray());
            }

            initializationSetting = lines.Select(l => l.ComponentId).ToArray();
            realtimeSettingsPerComponent = result;
            return MTBRTValidationResult.Ok;
        }

        /// <summary>
        /// Starts the real-time mode for the client; refused while another client's runs.
        /// </summary>
        public bool StartRealtimeMode(string clientId, object initializationSetting)
        {
            if (RealtimeModeClientId != null && RealtimeModeClientId != clientId)
            {
                return false;
            }

            RealtimeModeClientId = clientId;
            return true;
        }

        /// <summary>
        /// Ends the client's real-time mode; refused for a client whose mode doesn't run.
        /// </summary>
        public bool StopRealtimeMode(string clientId)
        {
            if (RealtimeModeClientId == null || RealtimeModeClientId != clientId)
            {
                return false;
            }

            RealtimeModeClientId = null;
            return true;
        }

        /// <summary>
        /// Switches every line of the module off (disabled, 0 %).
        /// </summary>
        public bool SwitchAllLinesOff(MTBCmdSetModes mode, int timeout)
        {
            ParameterCollectionGroup group = new ParameterCollectionGroup();
            foreach (MtbRtLaserLine line in lines)
            {
                Zenlelio.Micro.ComponentId id = Zenlelio.Micro.ComponentId.FromString(line.ComponentId);
                group.Add(id, new Parameter("IsEnabled", false));
                group.Add(id, new Parameter("Intensity", 0.0));
            }

            var request = new ApplyParameterCollectionsAsyncRequest(group);
            return lines.All(line => mode == MTBCmdSetModes.Blocking ? line.Perform(request) : line.PerformAsync(request));
        }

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
