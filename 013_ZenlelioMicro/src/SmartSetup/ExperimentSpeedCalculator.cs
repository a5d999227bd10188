/*
 * Scores a list of track proposals by how long the hardware needs to switch between them. The
 * static constructor fills a table once, mapping a component id and a parameter name to a
 * switching duration. CalculateSpeed builds a reference hardware state from the first track and
 * then walks the tracks as a cycle. For each next track, GetChangedParameters diffs it against
 * that state and updates the state in place, and GetMaxDuration prices the diff by its slowest
 * change through GetDuration. The summed cost per channel is subtracted from 1.0, so setups that
 * switch faster score higher.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenlelio.Micro.Devices;

namespace Zenlelio.Micro.SmartSetup
{
    public sealed class ExperimentSpeedCalculator
    {
        #region Hardware durations
        /// <summary>
        /// Cost returned for any component or parameter missing from the table, so changes to
        /// unlisted hardware add nothing to the score.
        /// </summary>
        private const double DefaultDuration = 0.0;
        /// <summary>
        /// These durations only matter relative to each other and to the 1.0 the score starts from;
        /// a slow shutter, for example, costs four times a fast one (0.8 against 0.2).
        /// </summary>
        private const double SlowShutterDuration = 0.8;
        private const double MediumShutterDuration = 0.4;
        private const double FastShutterDuration = 0.2;
        /// <summary>
        /// Port changers and halogen lamps share the highest cost, 0.9; LEDs and laser lines share
        /// the lowest nonzero cost, 0.1.
        /// </summary>
        private const double PortChangerDuration = 0.9;
        private const double SlowFilterChangerDuration = 0.7;
        private const double MediumFilterChangerDuration = 0.5;
        private const double FastFilterChangerDuration = 0.3;
        private const double HalogenLampDuration = 0.9;
        private const double LEDDuration = 0.1;
        private const double LaserLineDuration = 0.1;
        // The dictionary with durations is initialized on construction time 
        private static Dictionary<string, Dictionary<string, double>> durations;


        /// <summary>
        /// Runs once, before the type is first used, so the table is complete before CalculateSpeed
        /// or GetMaxDuration read it. Each component registers only the one parameter whose change
        /// is priced: IsClosed for shutters, Position for changers, LampMode for Colibri, Intensity
        /// for halogen lamps and IsEnabled for LEDs and laser lines. Any other parameter of the
        /// same component falls back to DefaultDuration.
        /// </summary>
        static ExperimentSpeedCalculator()
        {
            durations = new Dictionary<string, Dictionary<string, double>>();
            // Duration for shutters, shortest = most speed
            SetDuration(ComponentIds.LaserModuleShutter.Id, "IsClosed", SlowShutterDuration); // laser shutter

            SetDuration(ComponentIds.CSUShutter.Id, "IsClosed", SlowShutterDuration); // CSU shutter
            SetDuration(ComponentIds.VivaTomeShutter.Id, "IsClosed", SlowShutterDuration); // VivaTome shutter
            SetDuration(ComponentIds.TLShutter.Id, "IsClosed", MediumShutterDuration); // TL shutter
            SetDuration(ComponentIds.RLShutter.Id, "IsClosed", MediumShutterDuration); // RL shutter
            SetDuration(ComponentIds.TubeShutter.Id, "IsClosed", MediumShutterDuration); // Tube shutter
            SetDuration(ComponentIds.FLLEDShutter.Id, "IsClosed", FastShutterDuration); // FL LED shutter, Colibri 
            SetDuration(ComponentIds.HXP120Shutter.Id, "IsClosed", FastShutterDuration); // HXP120 shutter, External
            SetDuration(ComponentIds.TLExternalShutter.Id, "IsClosed", FastShutterDuration); // TL External shutter
            SetDuration(ComponentIds.RLExternalShutter.Id, "IsClosed", FastShutterDuration); // RL External shutter

            // Duration for port changer, 
            SetDuration(ComponentIds.BaseportChanger.Id, "Position", PortChangerDuration); // Baseport
            SetDuration(ComponentIds.RearportChanger.Id, "Position", PortChangerDuration); // Rearport
            SetDuration(ComponentIds.SideportChanger.Id, "Position", PortChangerDuration); // Sideport
            SetDuration(ComponentIds.InfinitySpacePortChanger.Id, "Position", PortChangerDuration); // InfinitySpacePort 
            SetDuration(ComponentIds.TLLampChanger.Id, "Position", PortChangerDuration); // TL Lamp 
            SetDuration(ComponentIds.RLLampChanger.Id, "Position", PortChangerDuration); // RL Lamp 
            SetDuration(ComponentIds.TubeVisCamChanger.Id, "Position", PortChangerDuration); // TubeVisCam
            SetDuration(ComponentIds.TwoTVCamerasChanger.Id, "Position", PortChangerDuration); // TwoTVCameras
            SetDuration(ComponentIds.TwoTVVisCamChanger.Id, "Position", PortChangerDuration); // TwoTVVisCam
            SetDuration(ComponentIds.DoubleCameraAdapterChanger.Id, "Position", PortChangerDuration); // DoubleCameraAdapter
            // Colibri is keyed on LampMode rather than Position, so only a mode switch is priced,
            // at the port changer cost.
            SetDuration(ComponentIds.Colibri.Id, "LampMode", PortChangerDuration); // Colibri Lamp

            // Duration for filter changer
            SetDuration(ComponentIds.ReflectorChanger.Id, "Position", SlowFilterChangerDuration); // Reflector 

            SetDuration(ComponentIds.CSUFilterChangerLeft.Id, "Position", MediumFilterChangerDuration); // CSU left filterwheel 
            SetDuration(ComponentIds.CSUFilterChangerTop.Id, "Position", MediumFilterChangerDuration); // CSU top filterwheel
            SetDuration(ComponentIds.VivaTomeFilterChanger.Id, "Position", MediumFilterChangerDuration); // VivaTome filterwheel
            SetDuration(ComponentIds.TLExternalFilterwheel.Id, "Position", FastFilterChangerDuration); // TL external filterwheel
            SetDuration(ComponentIds.RLExternalFilterwheelMic.Id, "Position", FastFilterChangerDuration); // RL external filterwheel in Mic mode
            SetDuration(ComponentIds.RLExternalFilterwheelLamp.Id, "Position", FastFilterChangerDuration); // RL external filterwheel in Lamp mode
            SetDuration(ComponentIds.ExternalFilterwheelSideportChangerLeft.Id, "Position", FastFilterChangerDuration); // External filterwheel, through left sideport
            SetDuration(ComponentIds.ExternalFilterwheelSideportChangerRight.Id, "Position", FastFilterChangerDuration); // External filterwheel, through right sideport 
            SetDuration(ComponentIds.ExternalFilterwheelTubeTop.Id, "Position", FastFilterChangerDuration); // External filterwheel, through tube top port


            // Duration for lamps
            SetDuration(ComponentIds.TLHalogenLamp.Id, "Intensity", HalogenLampDuration); // TL only, external
            SetDuration(ComponentIds.RLHalogenLamp.Id, "Intensity", HalogenLampDuration); // RL only, external
            SetDuration(ComponentIds.ReoTLLamp.Id, "Intensity", HalogenLampDuration); // built-in TL only
            SetDuration(ComponentIds.ReoRLLamp.Id, "Intensity", HalogenLampDuration); // built_in RL only


            // Duration for LED, Colibri
            SetDuration(ComponentIds.LED1.Id, "IsEnabled", LEDDuration); // LED1, external
            SetDuration(ComponentIds.LED2.Id, "IsEnabled", LEDDuration); // Led2
            SetDuration(ComponentIds.LED3.Id, "IsEnabled", LEDDuration); // Led3
            SetDuration(ComponentIds.LED4.Id, "IsEnabled", LEDDuration); // Led4

            // Duration for Laser lines, Colibri
            SetDuration(ComponentIds.AOTF1LaserLine1.Id, "IsEnabled", LaserLineDuration); // 488 MPM 
            SetDuration(ComponentIds.AOTF1LaserLine2.Id, "IsEnabled", LaserLineDuration); // 561  MPM
            SetDuration(ComponentIds.AOTF1LaserLine3.Id, "IsEnabled", LaserLineDuration); // 641 MPM
            SetDuration(ComponentIds.AOTF1LaserLine4.Id, "IsEnabled", LaserLineDuration); // 405 MPM 
            SetDuration(ComponentIds.AOTF1LaserLine5.Id, "IsEnabled", LaserLineDuration); // 445 MPM
            SetDuration(ComponentIds.AOTF1LaserLine6.Id, "IsEnabled", LaserLineDuration); // 473 MPM

            SetDuration(ComponentIds.AOTF2LaserLine1.Id, "IsEnabled", LaserLineDuration); // 501 TIRF
            SetDuration(ComponentIds.AOTF2LaserLine2.Id, "IsEnabled", LaserLineDuration); // 514 TIRF
            SetDuration(ComponentIds.AOTF2LaserLine3.Id, "IsEnabled", LaserLineDuration); // 568 TIRF
            SetDuration(ComponentIds.AOTF2LaserLine4.Id, "IsEnabled", LaserLineDuration); // 594 VERTA-circle
            SetDuration(ComponentIds.AOTF2LaserLine5.Id, "IsEnabled", LaserLineDuration); // 638 VERTA-circle 
            SetDuration(ComponentIds.AOTF2LaserLine6.Id, "IsEnabled", LaserLineDuration); // 668 VERTA-spot
        }
        #endregion

        /// <summary>
        /// Private, so the class cannot be instantiated; every member is static.
        /// </summary>
        private ExperimentSpeedCalculator()
        {
        }


        /// <summary>
        /// Returns 1.0 minus the average switching cost per channel. Each track costs the slowest
        /// change needed to move the hardware from the state the previous track left to the next
        /// track's before parameters, and the last track wraps to the first. Example with one
        /// channel per track and no after parameters: track 0 sets reflector Position 2 and TL
        /// shutter IsClosed false, and track 1 sets Position 3 and IsClosed true. Going 0 to 1
        /// costs max(0.7, 0.4) = 0.7, and wrapping 1 to 0 costs 0.7 again. The total of 1.4 over 2
        /// channels gives 0.7, and the score is 0.3.
        /// </summary>
        public static double CalculateSpeed(List<TrackProposal> trackProposals)
        {
            // A null list throws NullReferenceException here; an empty list is rejected below
            // because the cycle would have no first track.
            int trackCount = trackProposals.Count;

            if (trackCount == 0)
            {
                throw new SmartException("Cannot calculate speed for empty experiments.");
            }

            // The score is normalised by channels, not tracks, so a track with several channels
            // spreads its switching cost over all of them.
            var channelCount = 0;
            foreach (TrackProposal trackProposal in trackProposals)
            {
                channelCount += trackProposal.ChannelCount;
            }

            // The first track's before and after parameters together form the assumed starting
            // state, so the first step, track 0 to track 1, is measured from a fully set up track
            // 0.
            TrackProposal initialTrack = trackProposals[0];
            ParameterCollectionGroup referenceParameters = GetInitialHardwareState(initialTrack);

            double totalDuration = 0.0;
            for (int trackIndex = 0; trackIndex < trackCount; trackIndex++)
            {
                #region Compare the device parameters of a channel to the ones of the succeeding channel
                // The modulo wraps the last track to track 0, which prices the return to the
                // start; with a single track, the track is compared with itself.
                int nextIndex = (trackIndex + 1) % trackCount;

                TrackProposal nextTrack = trackProposals[nextIndex];
                ParameterCollectionGroup nextBeforeParams = nextTrack.CloneBeforeParameters();
                ParameterCollectionGroup nextAfterParams = nextTrack.CloneAfterParameters();

                // Gather the paramerters that need to be changed to get to the next track
                ParameterCollectionGroup paramsToBeChanged = GetChangedParameters(referenceParameters, nextBeforeParams);

                // Order matters: the call above has already moved referenceParameters to the next
                // track's before state, and this call moves it on to its after state, so the next
                // iteration starts from what this track leaves behind.
                ParameterCollectionGroup nextReferenceParams = GetChangedParameters(referenceParameters, nextAfterParams);
                #endregion

                // We only need to count the time to get the hardware ready for the next track
                double paramsToBeChangedDuration = GetMaxDuration(paramsToBeChanged);

                // Dwell time (enough for acquiring a snap or capturing a live video image)
                double nextReferenceParamsDuration = GetMaxDuration(nextReferenceParams);
                // Only the before transition adds cost; the after parameters advance the reference
                // state but are not added to the total.
                totalDuration += paramsToBeChangedDuration;

            }

            // Average cost per channel; if every track reports zero channels, this double division
            // yields infinity or NaN instead of throwing.
            double refParamsDurationRel = totalDuration / channelCount;

            // Score may be damped if the slowest change of any channel is larger than the shortest possible duration
            return 1.0 - refParamsDurationRel;
        }

        /// <summary>
        /// Clones the track parameters before and after the code blocks of a track are executed.   
        /// </summary>
        public static ParameterCollectionGroup GetInitialHardwareState(TrackProposal initialTrack)
        {
            ParameterCollectionGroup referenceParameters = new ParameterCollectionGroup();

            ParameterCollectionGroup beforeParams = initialTrack.CloneBeforeParameters();
            ParameterCollectionGroup afterParams = initialTrack.CloneAfterParameters();

            // Merging before and then after describes the hardware at the end of the first track,
            // which CalculateSpeed uses as the starting point of its cycle.
            referenceParameters.Merge(beforeParams);
            referenceParameters.Merge(afterParams);

            return referenceParameters;
        }

        /// <summary>
        /// Gathers the device parameters that are different from the reference device parameters.
        /// </summary>
        public static ParameterCollectionGroup GetChangedParameters(
            ParameterCollectionGroup referenceGroup,
            ParameterCollectionGroup currentGroup)
        {
            // Diffs currentGroup against referenceGroup and, as a side effect, writes every
            // differing value into referenceGroup. After the call, the reference is the previous
            // state overlaid with currentGroup. Components and parameters missing from the
            // reference are added to it first, and parameters absent from currentGroup are neither
            // changed nor reported. Example: with reference Position 2 and current Position 3, the
            // result holds Position 3 and the reference becomes 3; an identical second call then
            // returns an empty group.
            ParameterCollectionGroup changedGroup = new ParameterCollectionGroup();

            foreach (ParameterCollection currentParams in currentGroup)
            {
                var id = currentParams.Id;
                ParameterCollection referenceParams = referenceGroup.Find(id);
                if (referenceParams == null)
                {
                    referenceParams = new ParameterCollection(id);
                    referenceGroup.Add(referenceParams);
                }

                foreach (Parameter currentParam in currentParams)
                {
                    string parameterName = currentParam.Name;
                    Parameter referenceParam = referenceParams.Find(parameterName);
                    if (referenceParam == null)
                    {
                        referenceParam = new Parameter(parameterName);
                        referenceParams.Add(referenceParam);
                    }

                    string currentParamValue = currentParam.Value;
                    // A value equal to the reference produces no entry, so setting a device to the
                    // state it already has costs nothing.
                    if (referenceParam.Value != currentParamValue)
                    {
                        referenceParam.Value = currentParamValue;
                        // The reported parameter is a new object, so the returned group does not
                        // share this Parameter instance with either input.
                        changedGroup.Add(id, new Parameter(parameterName, currentParamValue));
                    }
                }
            }

            return changedGroup;
        }

        /// <summary>
        /// Gets the maximum duration for a given set of device parameters. 
        /// </summary>
        public static double GetMaxDuration(ParameterCollectionGroup changedGroup)
        {
            // Starting at 0.0 means an empty group costs nothing. Taking the maximum rather than
            // the sum prices a set of changes by its slowest one: a reflector move (0.7) together
            // with a TL shutter change (0.4) costs 0.7.
            double maxDuration = 0.0;

            foreach (ParameterCollection changedParams in changedGroup)
            {
                // The table is keyed by the id string inside the component id, matching the
                // ComponentIds keys registered in the static constructor.
                string id = changedParams.Id.Id;

                foreach (Parameter param in changedParams)
                {
                    double parameterDuration = GetDuration(id, param.Name);
                    maxDuration = Math.Max(parameterDuration, maxDuration);
                }
            }

            return maxDuration;
        }

        /// <summary>
        /// Gets the duration of a change of a hardware device parameter.
        /// </summary>
        private static double GetDuration(string componentId, string parameterName)
        {
            Dictionary<string, double> deviceDurations;
            // Looks up the component first and the parameter second; a miss at either level
            // returns DefaultDuration, so only pairs registered in the static constructor cost
            // anything. A null id makes TryGetValue throw ArgumentNullException.
            bool deviceFound = durations.TryGetValue(componentId, out deviceDurations);
            if (!deviceFound)
            {
                // Not found by intention, otherwise the default value per device type/component id
                return ExperimentSpeedCalculator.DefaultDuration;
            }

            double parameterDuration;
            bool parameterFound = deviceDurations.TryGetValue(parameterName, out parameterDuration);
            if (!parameterFound)
            {
                // Not found by intention, otherwise the default value per parameter
                return ExperimentSpeedCalculator.DefaultDuration;
            }

            return parameterDuration;
        }

        private static void SetDuration(string componentId, string parameterName, double parameterSpeed)
        {
            // Creates the inner dictionary the first time a component is seen. Because the indexer
            // is used, registering the same component and parameter again overwrites the earlier
            // duration instead of throwing.
            Dictionary<string, double> deviceDurations;
            bool deviceFound = durations.TryGetValue(componentId, out deviceDurations);
            if (!deviceFound)
            {
                deviceDurations = new Dictionary<string, double>();
                durations[componentId] = deviceDurations;
            }

            deviceDurations[parameterName] = parameterSpeed;
        }  
    }
}
