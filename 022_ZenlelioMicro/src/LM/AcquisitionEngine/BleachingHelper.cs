/*
 * Turns an acquisition block's bleaching settings into hardware actions for a time series.
 * Initialize must run first. It finds the bleaching device (an AOTF or a laser port) and rewrites
 * the before- and after-bleaching parameter groups in place. It also adds reflector-changer
 * positions, builds the event marker and picks a post-bleach delay, and every later member reads
 * the fields it sets. PrepareAcquisitionBlock adds block-level settings, and PerformBleaching
 * bleaches directly for a given time index. The two protocol builders express the same bleach as
 * high-level protocol entries, with branches driven by IndexT and a FRAPCounter variable that the
 * before-timeseries protocol resets to zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using ZENLELIO.MTB.Api;

using Zenlelio.Micro;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.AcquisitionEngine;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Components.MtbRt;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;

using HardwareManager = Zenlelio.Micro.Hardware.HardwareManager;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    /// <summary>
    /// Holds the bleaching state of one experiment block. Only Initialize assigns the fields, so
    /// the other members act on whatever it left, and isBleachingPossible stays false when
    /// Initialize stops early.
    /// </summary>
    class BleachingHelper : ExperimentContextEntry
    {
        /// <summary>
        /// Only hands the context to the base class; no hardware lookup happens until Initialize.
        /// </summary>
        public BleachingHelper(ExperimentContext context)
            : base(context)
        {
        }

        /// <summary>
        /// Gets the BleachingMarker.
        /// </summary>
        public XStorage EventMarker { get; private set; }

        /// <summary>
        /// gets the ObservationPosition.
        /// </summary>
        public int ObservationPosition { get; private set; }

        /// <summary>
        /// Gets the BleachingPosition.
        /// </summary>
        public int BleachingPosition { get; private set; }

        /// <summary>
        /// Gets the DelayAfterBleaching.
        /// </summary>
        public double DelayAfterBleaching { get; private set; }

        /// <summary>
        /// Each early return below leaves isBleachingPossible false, which turns
        /// PrepareAcquisitionBlock and PerformBleaching into no-ops and makes
        /// CreateBleachingProtocol return an empty protocol.
        /// </summary>
        public override void Initialize()
        {
            // The cast yields null for any other block type, and the method then stops without
            // touching data.
            acquisitionBlock = Context.ExperimentBlock as AcquisitionBlockData;

            if (acquisitionBlock == null)
            {
                return;
            }

            BleachingData bleachingData = acquisitionBlock.BleachingData();

            // An absent or deactivated bleaching setup stops here, before data is assigned.
            if ((bleachingData == null) ||
                !bleachingData.IsActivated)
            {
                return;
            }

            data = bleachingData;
            // Resetting bleached lets the single, non-repeating bleach in PerformBleaching run
            // again after a new Initialize.
            bleached = false;
            bleachingComponentId = data.BleachingComponentId.Id;

            // The presence of the FRAP component is checked first; without it, no device lookup
            // below is attempted.
            bool fRAPIsAvailable = HardwareManager.Instance.ContainsHardwareComponent("MTBFRAP");

            if (!fRAPIsAvailable)
            {
                log.WarnFormat("Initialize(): Bleaching is not possible, because a FRAP slider is not available.");

                return;
            }

            // Only these three ids select a device; any other id leaves both aotf and laserPort
            // null, which the next check turns into isBleachingPossible = false.
            switch (bleachingComponentId)
            {
                case "MTBAOTF1":
                    this.aotf = HardwareManager.Instance.HardwareComponentById("MTBAOTF1") as MtbMultiChannelAOTF;
                    break;

                case "MTBAOTF2":
                    this.aotf = HardwareManager.Instance.HardwareComponentById("MTBAOTF2") as MtbMultiChannelAOTF;
                    break;

                case "MTBFRAPLaserPort":
                    this.laserPort = HardwareManager.Instance.HardwareComponentById("MTBFRAPLaserPort") as MtbRtLaserPort;
                    break;
            }

            // check the bleaching device (AOTF or LaserPort)
            this.isBleachingPossible = ((this.aotf == null) && (this.laserPort == null)) ? false : fRAPIsAvailable;

            // This is also false when the id matched but HardwareComponentById returned something
            // that is not of the expected type, because the as-cast then yields null.
            if (!isBleachingPossible)
            {
                log.WarnFormat("Initialize(): Bleaching is not possible, because an AOTF resp. laser port is not available.");

                return;
            }

            // Both helpers edit data.BeforeBleachingParameters and data.AfterBleachingParameters
            // directly, so the stored bleaching data itself changes, not a copy.
            switch (bleachingComponentId)
            {
                case "MTBAOTF1":
                case "MTBAOTF2":
                    CreateAOTFBleachingParameters();
                    break;

                case "MTBFRAPLaserPort":
                    CreateLaserPortBleachingParameters();
                    break;
            }

            // read the reflector-changer settings for all observed channels
            IHardwareComponent reflectorChanger = HardwareManager.Instance.HardwareComponentById("MTBReflectorChanger");

            // Positions are only added when the changer's configured unique name contains
            // FastBeamPathSwitch; for any other changer both groups are left without a reflector
            // position.
            if ((reflectorChanger != null) &&
                reflectorChanger.Configuration.UniqueName.Contains("FastBeamPathSwitch"))
            {
                // These -1 values remain, and are still merged below, when the configuration is
                // not a ChangerConfiguration with exactly two elements.
                this.ObservationPosition = -1;
                this.BleachingPosition = -1;

                if ((reflectorChanger.Configuration is ChangerConfiguration) &&
                    (((reflectorChanger.Configuration as ChangerConfiguration).ChangerElements.Count) == 2))
                {
                    // Example: when element 0 is a Filter, observation uses position 1 and
                    // bleaching position 2; for any other element type the two are swapped.
                    if ((((reflectorChanger.Configuration as ChangerConfiguration).ChangerElements[0]) as ChangerElementConfiguration).Type == ChangerElementType.Filter)
                    {
                        this.ObservationPosition = 1;
                        this.BleachingPosition = 2;
                    }
                    else
                    {
                        this.ObservationPosition = 2;
                        this.BleachingPosition = 1;
                    }
                }

                log.DebugFormat("Initialize() BleachingPosition   :{0}", BleachingPosition);
                log.DebugFormat("Initialize() ObservationPosition :{0}", ObservationPosition);

                // The changer is moved to the bleaching position as part of the before-bleaching
                // actions and back to the observation position in the after-bleaching actions.
                this.data.BeforeBleachingParameters.Merge(new ParameterCollection(ComponentIds.ReflectorChanger, new Parameter("Position", BleachingPosition)));
                this.data.AfterBleachingParameters.Merge(new ParameterCollection(ComponentIds.ReflectorChanger, new Parameter("Position", ObservationPosition)));
            }

            // Built once here and reused unchanged for every bleach event written by
            // PerformBleaching and by the generated protocol.
            this.EventMarker = new XStorage("Bleaching");
            this.EventMarker.AddElementValue("Type", "BleachWithLaser");

            // The helpers add one Laserline child per line that is enabled in the before-bleaching
            // group and has an Intensity parameter; other lines are left out.
            IXStorage laserlinesElement = this.EventMarker.AddElement("Laserlines");

            switch (bleachingComponentId)
            {
                case "MTBAOTF1":
                case "MTBAOTF2":
                    CreateAOTFEventMarkers(laserlinesElement);
                    break;

                case "MTBFRAPLaserPort":
                    CreateLaserPortEventMarkers(laserlinesElement);
                    break;
            }

            // *** LaserDelay for PMT-based acquisition and 3D acquisition with fly-back
            // *** -> ReflectorChanger has to be open during data capture
            DelayAfterBleaching = 0d;

            // DelayAfterBleaching becomes 3 as soon as any activated channel of any activated
            // track uses a camera that exposes an EMGain parameter; otherwise it stays 0.
            // PerformBleaching passes the value to Thread.Sleep in milliseconds, and
            // CreateBleachingProtocol passes it to HighLevelProtocolWait.
            if (acquisitionBlock.MultiTrackData() != null)
            {
                foreach (TrackData trackData in acquisitionBlock.MultiTrackData().Tracks)
                {
                    if (trackData.IsActivated)
                    {
                        foreach (ChannelData channelData in trackData.Channels)
                        {
                            if (channelData.IsActivated)
                            {
                                // Imaging devices that are not ICameraComponent give null here and
                                // cannot raise the delay.
                                ICameraComponent camera = HardwareManager.Instance.HardwareComponentById(channelData.ImagingDeviceName) as ICameraComponent;

                                if ((camera != null) &&
                                    (camera.GetParameter("EMGain") != null))
                                {
                                    DelayAfterBleaching = 3;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Prepare acquisition block for bleaching.
        /// </summary>
        public void PrepareAcquisitionBlock()
        {
            // Unlike PerformBleaching, this edits the acquisition block's own BeforeSetting and
            // AfterSetting rather than the per-bleach parameter groups.
            if (!isBleachingPossible || !data.IsActivated)
            {
                return;
            }

            // *** DazzleProtection
            MtbMicroscopeManager microscopeManager = HardwareManager.Instance.HardwareComponentById("MTBMicroscopeManager") as MtbMicroscopeManager;

            // Dazzle protection is switched off before and on again after only when it is both
            // available and currently enabled, so a protection that was off is not turned on
            // afterwards.
            if ((microscopeManager != null) &&
                microscopeManager.Configuration.IsDazzleProtectionAvailable &&
                microscopeManager.IsDazzleProtectionEnabled)
            {
                acquisitionBlock.BeforeSetting.Merge(new ParameterCollection(ComponentIds.MicroscopeManager, new Parameter("IsDazzleProtection", false)));
                acquisitionBlock.AfterSetting.Merge(new ParameterCollection(ComponentIds.MicroscopeManager, new Parameter("IsDazzleProtection", true)));
            }

            // *** FilterSelection
            ParameterCollection parameterCollection;

            // Only the laser-module filter-changer entry of the before-bleaching group is copied
            // to the block, through Clone rather than by sharing the collection.
            if (data.BeforeBleachingParameters.Contains(ComponentIds.LaserModuleFilterChanger))
            {
                parameterCollection = data.BeforeBleachingParameters.Find(ComponentIds.LaserModuleFilterChanger);

                if (parameterCollection != null)
                {
                    acquisitionBlock.BeforeSetting.Merge(parameterCollection.Clone());
                }
            }

            // *** illumination shutter (important for non-FastBeamPathSwitch only!)
            MtbShutter shutter = HardwareManager.Instance.HardwareComponentById("MTBRLShutter") as MtbShutter;

            if (shutter != null)
            {
                // The shutter state is read now and restored afterwards. Example: a shutter that
                // is closed at this moment is opened before the block and closed again after it,
                // while an open one stays open after it.
                bool isClosed = (shutter.GetPosition() == shutter.ClosedPosition);

                acquisitionBlock.BeforeSetting.Merge(new ParameterCollection(ComponentIds.RLShutter, new Parameter("IsClosed", false)));
                acquisitionBlock.AfterSetting.Merge(new ParameterCollection(ComponentIds.RLShutter, new Parameter("IsClosed", isClosed)));
            }
        }

        /// <summary>
        /// Performs the bleaching cycle.
        /// </summary>
        /// <param name="index">Time index.</param>
        public void PerformBleaching(int index)
        {
            // Runs synchronously and blocks the calling thread for PulseDuration milliseconds,
            // plus DelayAfterBleaching when that is above zero.
            if (!isBleachingPossible || !data.IsActivated)
            {
                return;
            }

            // Without a start index, bleaching may begin at time index 1.
            int firstIndex = data.HasStartIndex ? data.StartIndex : 1;

            if (index < firstIndex)
            {
                return;
            }

            // With neither a start index nor a repetition, no index ever bleaches.
            if ((!data.HasStartIndex) && (!data.HasRepetition))
            {
                return;
            }

            // Without repetition, the first call whose index is at or past firstIndex bleaches
            // once, and bleached then blocks later calls. With repetition, every index whose
            // distance from firstIndex is a multiple of Repetition bleaches. Example: StartIndex 3
            // and Repetition 5 bleach at 3, 8 and 13.
            if (((!data.HasRepetition) && (!bleached)) ||
                ((data.HasRepetition) && (((index - firstIndex) % (data.Repetition)) == 0)))
            {
                log.InfoFormat("RUN BLEACHING (index:{0}) .....", index);

                // The same call with true is used in CreateBleachingProtocol, where its Second
                // result is added as protocol entries instead.
                ActionManager.Instance.PerformExperimentAction(data.BeforeBleachingParameters, false);
                // The marker length is given in seconds. Example: a PulseDuration of 500 gives
                // 0.5, stamped with the current UTC time.
                Context.Get<MetadataHelper>().AddEventMarker(MarkerInformationData.MarkerType.MarkerBegin, this.EventMarker, data.PulseDuration/1000d, DateTime.UtcNow);
                // PulseDuration > 0
                System.Threading.Thread.Sleep((int)data.PulseDuration);

                // The after-bleaching group switches the bleaching lines off, where they were
                // enabled before, and returns the reflector changer to the observation position
                // when one was configured.
                ActionManager.Instance.PerformExperimentAction(data.AfterBleachingParameters, false);

                // DelayAfterBleaching > 0 for PMT-based acquisition and 3D acquisition with fly-back
                // -> ReflectorChanger has to be open during data capture
                if (DelayAfterBleaching > 0)
                {
                    System.Threading.Thread.Sleep((int)DelayAfterBleaching);
                }

                // Set only after both parameter groups have been applied. An exception before this
                // point leaves it false, so a non-repeating bleach would be tried again at the
                // next index.
                bleached = true;
            }
        }

        /// <summary>
        /// Creates a high-level protocol for the bleaching cycle.
        /// </summary>
        /// <returns>The high-level protocol.</returns>
        public HighLevelProtocolBase CreateBeforeTimeseriesBleachingProtocol()
        {
            // Resets FRAPCounter, which the repetition branch of CreateBleachingProtocol tests and
            // increments, so this protocol has to run before the time series for the counting to
            // start from zero.
            return new HighLevelProtocolSerial(Context)
            {
                Entries =
                {
                    // NOTE: a delay is needed before setting the PMT gain down !
                    new HighLevelProtocolWait(this.Context, 100),
                    new HighLevelProtocolModifyVariable(
                        this.Context,
                        HighLevelProtocolModifyVariable.OperatorType.Set,
                        "FRAPCounter",
                        0)
                }
            };
        }

        /// <summary>
        /// Creates a high-level protocol for the bleaching cycle.
        /// </summary>
        /// <returns>The high-level protocol.</returns>
        public HighLevelProtocolBase CreateBleachingProtocol()
        {
            // protocol holds only the conditional branches that are returned, and
            // bleachingProtocol holds the actual bleach sequence that those branches run.
            HighLevelProtocolSerial protocol = new HighLevelProtocolSerial(Context);
            HighLevelProtocolSerial bleachingProtocol = new HighLevelProtocolSerial(Context);
            // Computed before the checks below; the branches compare IndexT with firstIndex + 1.
            // Example: a StartIndex of 4 yields the comparison value 5.
            int firstIndex = data.HasStartIndex ? data.StartIndex : 1;

            if (!isBleachingPossible || !data.IsActivated)
            {
                return protocol;
            }

            // if bleaching should not be performed at all return an empty protocol
            if ((!data.HasStartIndex) && (!data.HasRepetition))
            {
                return protocol;
            }

            // ExperimentState.TracksCurrent is overridden while the action entries are generated
            // and restored further down, so it keeps its previous value once this method returns.
            int savedTracksCurrent = this.Context.ExperimentState.TracksCurrent;

            // Insert start bleaching marker
            bleachingProtocol.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.BeginBleaching));

            this.Context.ExperimentState.TracksCurrent = 100;      // TRACK FRAP
            bleachingProtocol.Add(ActionManager.Instance.PerformExperimentAction(data.BeforeBleachingParameters, true).Second);
            // The same event marker and seconds conversion as in PerformBleaching, recorded here
            // as a protocol entry instead of being written immediately.
            bleachingProtocol.Entries.Add(new HighLevelProtocolEventMarker(
                this.Context,
                MarkerInformationData.MarkerType.MarkerBegin,
                this.EventMarker,
                data.PulseDuration / 1000));
            // The wait receives PulseDuration as it is; PerformBleaching sleeps for the same value
            // in milliseconds.
            bleachingProtocol.Entries.Add(new HighLevelProtocolWait(this.Context, data.PulseDuration));

            this.Context.ExperimentState.TracksCurrent = 101;       // TRACK POST FRAP
            bleachingProtocol.Add(ActionManager.Instance.PerformExperimentAction(data.AfterBleachingParameters, true).Second);

            // DelayAfterBleaching > 0 for PMT-based acquisition and 3D acquisition with fly-back
            // -> ReflectorChanger has to be open during data capture
            if (DelayAfterBleaching > 0)
            {
                // Added only for a positive delay, so with a delay of 0 the after-bleaching
                // actions are followed directly by the end marker.
                bleachingProtocol.Entries.Add(new HighLevelProtocolWait(this.Context, DelayAfterBleaching));
            }

            // Closes the BeginBleaching marker added at the start, so the whole sequence between
            // them forms one bleaching section.
            bleachingProtocol.Entries.Add(new HighLevelProtocolMarker(this.Context, HighLevelProtocolMarker.MarkerType.EndBleaching));

            this.Context.ExperimentState.TracksCurrent = savedTracksCurrent;

            // With repetition, two branches run for every time point. Branch A bleaches when
            // IndexT equals firstIndex + 1 or when FRAPCounter is a multiple of Repetition. Branch
            // B increments FRAPCounter once IndexT is at or past firstIndex + 1.
            if (data.HasRepetition)
            {
                HighLevelProtocolBooleanOperator conditionalOperatorA = new HighLevelProtocolBooleanOperator(HighLevelProtocolBooleanOperator.Operator.Or);
                HighLevelProtocolBooleanOperator conditionalOperatorB = new HighLevelProtocolBooleanOperator(HighLevelProtocolBooleanOperator.Operator.Or);
                HighLevelProtocolSerial baseProtocol = new HighLevelProtocolSerial(Context);

                // build up the conditions for bleaching branch
                conditionalOperatorA.Operands.Add(
                    new HighLevelProtocolOperator(
                        HighLevelProtocolOperator.OperatorType.IsEqual,
                        "IndexT",
                        (firstIndex + 1).ToString()));

                // Because branch A is added before branch B, the counter is tested before it is
                // incremented within the same time point.
                conditionalOperatorA.Operands.Add(
                    new HighLevelProtocolOperator(
                        HighLevelProtocolOperator.OperatorType.IsMultiple,
                        "FRAPCounter",
                        data.Repetition.ToString()));        // if TIndex % Repetition == 0 -> bleach and increment the counter

                conditionalOperatorB.Operands.Add(
                    new HighLevelProtocolOperator(
                        HighLevelProtocolOperator.OperatorType.IsGreaterEqual,
                        "IndexT",
                        (firstIndex + 1).ToString()));

                // increase FRAP-counter
                baseProtocol.Entries.Add(new HighLevelProtocolModifyVariable(
                        this.Context,
                        HighLevelProtocolModifyVariable.OperatorType.Add,
                        "FRAPCounter",
                        1));

                // Neither branch has an alternative protocol (null), so a time point whose
                // condition fails adds no entries.
                protocol.Entries.Add(new HighLevelProtocolBranch(this.Context, conditionalOperatorA, "FRAP", bleachingProtocol, null));
                protocol.Entries.Add(new HighLevelProtocolBranch(Context, conditionalOperatorB, "FRAP counter", baseProtocol, null));
            }
            else
            {
                // Without repetition only one branch exists, and it bleaches at the single time
                // point where IndexT equals firstIndex + 1.
                HighLevelProtocolBooleanOperator conditionalOperator = new HighLevelProtocolBooleanOperator(HighLevelProtocolBooleanOperator.Operator.Or);

                conditionalOperator.Operands.Add(
                    new HighLevelProtocolOperator(
                        HighLevelProtocolOperator.OperatorType.IsEqual,
                        "IndexT",
                        (firstIndex + 1).ToString()));

                protocol.Entries.Add(new HighLevelProtocolBranch(Context, conditionalOperator, "FRAP", bleachingProtocol, null));
            }

            return protocol;
        }

        /// <summary>
        /// Adds blanking to the after-bleaching group and drops before-bleaching laser-line entries
        /// that do not match a line of the selected AOTF. For every remaining line that is enabled
        /// before bleaching, it adds an entry that disables it after bleaching.
        /// </summary>
        private void CreateAOTFBleachingParameters()
        {
            ParameterCollectionGroup beforeBleachingParameters = this.data.BeforeBleachingParameters;
            ParameterCollectionGroup afterBleachingParameters = this.data.AfterBleachingParameters;

            // Blanking is added only to the after-bleaching group; the before-bleaching group gets
            // no matching entry here.
            ParameterCollection rlShutter = new ParameterCollection(ComponentIds.MDSController, new Parameter("IsBlanked", true));
            afterBleachingParameters.Add(rlShutter);

            // add the laser lines parameters
            List<ComponentId> laserLines = new List<ComponentId>();

            foreach (MtbLaserLine line in aotf.LaserLines)
            {
                if (line != null)
                {
                    laserLines.Add(ComponentId.FromString(line.ComponentId));
                }
            }

            // collect unavailable laser lines (settings)
            Collection<ComponentId> laserLinesWithoutMatchingSetting = new Collection<ComponentId>();

            // Laser-line entries are recognised by the substring LaserLine in their id. Example:
            // an entry for a line that the selected AOTF does not list is collected here for
            // removal.
            foreach (ParameterCollection parameters in beforeBleachingParameters)
            {
                if (parameters.Id.Contains("LaserLine") && !laserLines.Contains(parameters.Id))
                {
                    laserLinesWithoutMatchingSetting.Add(parameters.Id);
                }
            }

            // The entries are collected first and removed in a second loop, so the group is not
            // changed while it is being enumerated. Only the before-bleaching group is cleaned;
            // the after-bleaching group keeps such entries.
            foreach (ComponentId laserLine in laserLinesWithoutMatchingSetting)
            {
                // remove the laser line from the parameter collections of before bleaching
                beforeBleachingParameters.Remove(laserLine);
            }

            // laser lines which are used before bleaching should be turned off after bleaching
            foreach (ComponentId laserLine in laserLines)
            {
                // The fallback true passed to ToBooleanValue treats an IsEnabled value that does
                // not convert as enabled, so that line also gets an IsEnabled false entry after
                // bleaching.
                if (beforeBleachingParameters.Contains(laserLine) && beforeBleachingParameters.Find(laserLine).Find("IsEnabled").ToBooleanValue(true))
                {
                    afterBleachingParameters.Add(new ParameterCollection(laserLine, new Parameter("IsEnabled", false)));
                }
            }
        }

        /// <summary>
        /// Converts the per-line settings into one serialized LaserModuleSetting for each group. A
        /// before-bleaching group that already contains that setting makes the method return
        /// unchanged, so a repeated call leaves the groups as the first call left them.
        /// </summary>
        private void CreateLaserPortBleachingParameters()
        {
            ParameterCollectionGroup beforeBleachingParameters = this.data.BeforeBleachingParameters;
            ParameterCollectionGroup afterBleachingParameters = this.data.AfterBleachingParameters;

            if (beforeBleachingParameters.Contains(ComponentIds.RTLaserModule, "LaserModuleSetting"))
            {
                return;
            }

            // add the laser lines parameters
            List<ComponentId> laserLines = new List<ComponentId>();
            // The raw component id strings are kept alongside the ComponentId list because
            // GetSettingFromHardwareState takes the names.
            List<string> laserLineNames = new List<string>();

            foreach (MtbRtLaserLine line in laserPort.Lines)
            {
                if (line != null)
                {
                    laserLines.Add(ComponentId.FromString(line.ComponentId));
                    laserLineNames.Add(line.ComponentId);
                }
            }

            // collect unavailable laser lines (settings)
            Collection<ComponentId> laserLinesWithoutMatchingSetting = new Collection<ComponentId>();

            foreach (ParameterCollection parameters in beforeBleachingParameters)
            {
                if (parameters.Id.Contains("LaserLine") && !laserLines.Contains(parameters.Id))
                {
                    laserLinesWithoutMatchingSetting.Add(parameters.Id);
                }
            }

            foreach (ComponentId laserLine in laserLinesWithoutMatchingSetting)
            {
                // remove the laser line from the parameter collections of before bleaching and after bleaching
                beforeBleachingParameters.Remove(laserLine);
                // Unlike the AOTF variant, unmatched laser lines are removed from the
                // after-bleaching group as well.
                afterBleachingParameters.Remove(laserLine);
            }

            // laser lines which are used before bleaching should be turned off after bleaching
            foreach (ComponentId laserLine in laserLines)
            {
                if (beforeBleachingParameters.Contains(laserLine) && beforeBleachingParameters.Find(laserLine).Find("IsEnabled").ToBooleanValue(true))
                {
                    afterBleachingParameters.Add(new ParameterCollection(laserLine, new Parameter("IsEnabled", false)));
                }
            }

            // update the settings for before and after bleaching using the current microscope setup
            IMTBRTLaserModuleSetting settingBeforeBleaching = MtbRtLaserModuleSetting.GetSettingFromHardwareState(beforeBleachingParameters, laserLineNames);
            IMTBRTLaserModuleSetting settingAfterBleaching = MtbRtLaserModuleSetting.GetSettingFromHardwareState(afterBleachingParameters, laserLineNames);
            // Each group's laser state is turned into a module setting and serialized to a string;
            // the strings are stored below as LaserModuleSetting parameters on the laser module.
            string settingBeforeBleachingAsString = MtbRtLaserModuleSetting.SerializeSetting(settingBeforeBleaching);
            string settingAfterBleachingAsString = MtbRtLaserModuleSetting.SerializeSetting(settingAfterBleaching);

            // The console output only prints both settings and does not affect the parameter
            // groups.
            Console.WriteLine("Before bleaching setting:");
            MtbRtLaserModuleSetting.PrintSetting(settingBeforeBleaching);
            Console.WriteLine();

            Console.WriteLine("After bleaching setting:");
            MtbRtLaserModuleSetting.PrintSetting(settingAfterBleaching);
            Console.WriteLine();

            Parameter parameterBeforeBleaching = new Parameter("LaserModuleSetting", settingBeforeBleachingAsString);
            Parameter parameterAfterBleaching = new Parameter("LaserModuleSetting", settingAfterBleachingAsString);

            beforeBleachingParameters.Add(ComponentIds.RTLaserModule, parameterBeforeBleaching);
            afterBleachingParameters.Add(ComponentIds.RTLaserModule, parameterAfterBleaching);

            // remove laser lines settings, because the laser module has just been set to the correct setting
            foreach (ComponentId laserLine in laserLines)
            {
                // After the module settings are stored, the individual laser-line entries are
                // removed from both groups, so each group controls the lines only through its
                // LaserModuleSetting.
                ParameterCollection currentBeforeBleachingCollection = beforeBleachingParameters.Find(laserLine);

                if (currentBeforeBleachingCollection != null)
                {
                    beforeBleachingParameters.Remove(laserLine);
                }

                ParameterCollection currentAfterBleachingCollection = afterBleachingParameters.Find(laserLine);

                if (currentAfterBleachingCollection != null)
                {
                    afterBleachingParameters.Remove(laserLine);
                }
            }
        }

        /// <summary>
        /// Writes one Laserline element per AOTF line that is enabled before bleaching. Each
        /// element holds the line's Intensity, converted with 0 as the fallback, and its configured
        /// wavelength.
        /// </summary>
        private void CreateAOTFEventMarkers(IXStorage laserlinesElement)
        {
            foreach (MtbLaserLine line in this.aotf.LaserLines)
            {
                if (line != null)
                {
                    ComponentId id = ComponentId.FromString(line.ComponentId);

                    // Here the fallback is false, so a line whose IsEnabled value does not convert
                    // is left out of the marker, although parameter building treated the same
                    // value as enabled.
                    if (this.data.BeforeBleachingParameters.Contains(id) && (this.data.BeforeBleachingParameters.Find(id)).Find("IsEnabled").ToBooleanValue(false))
                    {
                        Parameter intensity = (this.data.BeforeBleachingParameters.Find(id)).Find("Intensity");

                        if (intensity != null)
                        {
                            IXStorage laserlineElement = laserlinesElement.AddElement("Laserline");
                            laserlineElement.AddElementValue("Intensity", intensity.ToDoubleValue(0));
                            laserlineElement.AddElementValue("Wavelength", line.Configuration.Wavelength);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same as the AOTF variant but over the laser port's lines. It reads
        /// BeforeBleachingParameters as they stand after CreateLaserPortBleachingParameters has
        /// run, because Initialize calls that method first.
        /// </summary>
        private void CreateLaserPortEventMarkers(IXStorage laserlinesElement)
        {
            foreach (MtbRtLaserLine line in this.laserPort.Lines)
            {
                if (line != null)
                {
                    ComponentId id = ComponentId.FromString(line.ComponentId);

                    // A line is listed only when its entry is present, its IsEnabled value
                    // converts to true, and it has an Intensity parameter.
                    if (this.data.BeforeBleachingParameters.Contains(id) && (this.data.BeforeBleachingParameters.Find(id)).Find("IsEnabled").ToBooleanValue(false))
                    {
                        Parameter intensity = (this.data.BeforeBleachingParameters.Find(id)).Find("Intensity");

                        if (intensity != null)
                        {
                            IXStorage laserlineElement = laserlinesElement.AddElement("Laserline");
                            laserlineElement.AddElementValue("Intensity", intensity.ToDoubleValue(0));
                            laserlineElement.AddElementValue("Wavelength", line.Configuration.Wavelength);
                        }
                    }
                }
            }
        }

        // ***
        // *** private members
        // ***

        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(BleachingHelper));
        private static readonly ILog2 userLog = ServiceLog4NetWrapper.GetLogger(typeof(BleachingHelper));

        /// <summary>
        /// The acquisition block for which the bleaching data is stored.
        /// </summary>
        private AcquisitionBlockData acquisitionBlock;

        /// <summary>
        /// The bleaching data.
        /// </summary>
        private BleachingData data;

        /// <summary>
        /// Indicates whether bleaching is possible.
        /// </summary>
        private bool isBleachingPossible;

        /// <summary>
        /// bleaching done.
        /// </summary>
        private bool bleached;

        /// <summary>
        /// The bleaching component id.
        /// </summary>
        private string bleachingComponentId;

        /// <summary>
        /// Multi-channel AOTF component.
        /// </summary>
        private MtbMultiChannelAOTF aotf;

        /// <summary>
        /// Laser port component.
        /// </summary>
        private MtbRtLaserPort laserPort;
    }
}
