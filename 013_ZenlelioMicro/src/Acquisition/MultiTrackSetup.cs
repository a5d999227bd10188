/*
 * Keeps an ordered collection of track setups, each with its own channels, plus a TIRF-angle
 * synchronization flag, and forces itself to stay activated. The track collection is created on
 * first access. Its events mark the setup modified and re-raise item changes as routed property
 * changes, mostly prefixed with "Track_". Validate merges every track's errors with checks for
 * activated channels and for the phase gradient hardware, then hands the combined result to the
 * sub-setup validation. Clone, load and save all walk the tracks in collection order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Collections.Specialized;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Devices.Mtb;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Setups the acquisition setup of a multitrack experiment, having subsetups 
    /// of type <see cref="TrackSetup"/>.
    /// </summary>
    [Serializable]
    public class MultiTrackSetup : DimensionSetup
    {
        #region Member variables
        /// <summary>
        /// Stays null until Tracks is first read. Clone and SaveToXmlCore test this field instead
        /// of the property so that they do not create an empty collection and attach handlers as a
        /// side effect.
        /// </summary>
        private TrackSetupCollection tracks;
        /// <summary>
        /// Starts true. LoadFromXmlCore passes the current value as its fallback, so storage
        /// without this element leaves it unchanged.
        /// </summary>
        private bool isTIRFAngleSynchronized = true;
        #endregion

        #region Construction
        public MultiTrackSetup()
        {
            // Together with the SetIsActivatedInternal override, the setup ends up activated
            // whatever value is assigned.
            IsActivated = true;
        }
        #endregion
        
        #region Properties and public methods
        /// <summary>
        /// Collection of <see cref="TrackSetup"/> objects.
        /// </summary>
        public TrackSetupCollection Tracks
        {
            get
            {
                // The handlers are attached only here, once, when the collection is created. The
                // shown code never replaces the collection, so they stay attached.
                if (tracks == null)
                {
                    tracks = new TrackSetupCollection();
                    tracks.CollectionChanged += Tracks_CollectionChanged;
                    tracks.CollectionItemPropertyChanged += Tracks_CollectionItemPropertyChanged;
                }
                return tracks;
            }
        }

        /// <summary>
        /// Indicates whether TIRF angle is slaved to other imaging illumination in the respective track.
        /// </summary>
        public bool IsTIRFAngleSynchronized
        {
            get
            {
                return isTIRFAngleSynchronized;
            }

            set
            {
                // An event is raised only on a real change, so assigning the current value, as
                // loading may do, raises nothing.
                if (value != isTIRFAngleSynchronized)
                {
                    isTIRFAngleSynchronized = value;
                    OnRoutedPropertyChanged("IsTIRFAngleSynchronized", this);
                }
            }
        }
        
        public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            // Counts only activated channels inside activated tracks, and the phase gradient flag
            // is taken from those same channels.
            int totalChannels = 0;

            StringBuilder validationMessageBuilder = new StringBuilder();
            bool hasPhaseGradientChannel = false;

            foreach (TrackSetup trackSetup in Tracks)
            {
                // Every track is validated, deactivated ones included, and each failure adds one
                // line to the combined message.
                ValidationResult validationResult = trackSetup.Validate(parentExperiment, acquisitionBlock);
                if (!validationResult.IsValid)
                {
                    validationMessageBuilder.AppendLine(validationResult.ErrorMessage);
                }

                if (trackSetup.IsActivated)
                {
                    foreach (ChannelSetup channel in trackSetup.Channels)
                    {
                        if (channel.IsActivated)
                        {
                            ++totalChannels;
                            // Once one phase gradient channel has been found the test is skipped,
                            // but the channel count keeps going.
                            if (!hasPhaseGradientChannel)
                            {
                                hasPhaseGradientChannel = IsPhaseGradientChannel(channel);
                            }
                        }
                    }
                }
            }

            // The microscope is queried for the half pupil changer only when a phase gradient
            // channel is active.
            if (hasPhaseGradientChannel && !HasMicroscopeHalfPupilChanger())
            {
                validationMessageBuilder.AppendLine(Localizer.Instance.GetString(
                    "ExperimentValidationWarnings_MultiTrackPhaseGradientNotPossible",
                    "The phase gradient contrast in transmitted light is only possible when the microscope has a half pupil changer."));
            }

            // Example: one deactivated track with three activated channels and one activated track
            // whose channels are all off gives totalChannels 0, so this message is added.
            if (totalChannels == 0)
            {
                validationMessageBuilder.AppendLine(Localizer.Instance.GetStringFormat(
                    "ExperimentValidationWarnings_MultiTrackNoChannels",
                    "No channels are defined or activated!"));
            }

            // The parameterless result is kept when nothing was collected. Any collected line,
            // including the hardware message, makes the result invalid and carries the full text.
            ValidationResult combinedValidationResult = new ValidationResult();
            string validationMessage = validationMessageBuilder.ToString();
            if (!string.IsNullOrEmpty(validationMessage))
            {
                combinedValidationResult = new ValidationResult(false, validationMessage);
            }
            // Sub-setups are validated after this setup's own checks and report into the same
            // result object.
            base.ValidateSubSetups(combinedValidationResult, parentExperiment, acquisitionBlock);
            return combinedValidationResult;
        }

        public override Object Clone()
        {
            MultiTrackSetup setup = new MultiTrackSetup();

            SetClone(setup, this);
            setup.IsTIRFAngleSynchronized = isTIRFAngleSynchronized;
            
            // Each track is cloned on its own and added through Tracks, so the copy gets its own
            // collection with handlers attached. Each add raises CollectionChanged on the copy.
            if (tracks != null)
            {
                foreach (TrackSetup trackSetup in tracks)
                {
                    setup.Tracks.Add((TrackSetup)trackSetup.Clone());
                }
            }

            return setup;
        }

        public override ImageDimensionRange GetExpectedRange()
        {
            // The upper bound is the number of activated channels in all activated tracks.
            // Example: two activated tracks, each with two activated channels, give (C, 0, 4).
            return new ImageDimensionRange(ImageDimension.C, 0, GetActiveChannels().Count());
        }

        public IEnumerable<ChannelSetup> GetActiveChannels()
        {
            // The query is lazy and reads Tracks again on each enumeration. Like Validate, it
            // counts only channels of activated tracks.
            return from t in this.Tracks
                   where t.IsActivated
                   from c in t.Channels
                   where c.IsActivated
                   select c;
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// newValue is ignored; the base always receives true.
        /// </summary>
        protected override void SetIsActivatedInternal(bool newValue, bool raiseEventWithSpecialUserState)
        {
            // MultiTrack is always enabled
            base.SetIsActivatedInternal(true, raiseEventWithSpecialUserState);
        }
        
        protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
        {
            base.LoadFromXmlCore(st);
            IsTIRFAngleSynchronized = st.GetElementValue("IsTIRFAngleSynchronized", isTIRFAngleSynchronized);
            
            // Existing tracks are cleared only when the storage element has child elements. If it
            // has none they are kept, and the loop below adds nothing.
            if (Tracks.Count > 0)
            {
                if (st.HasElements)
                {
                    Tracks.Clear();
                }
            }

            Zenlelio.Micro.IXStorage[] trackElements = st.GetElements("Track");
            for(int i = 0; i < trackElements.Length; i++)
            {
                // The track joins the collection before its data is loaded, so the collection's
                // handlers are already attached while the track loads.
                TrackSetup newTrack = new TrackSetup();
                Tracks.Add(newTrack);
                trackElements[i].LoadElementData(newTrack);
            }
        }
        
        protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
        {
            // One "Track" element is written per track, in collection order, and LoadFromXmlCore
            // rebuilds them in that same order.
            st.SetElementValue("IsTIRFAngleSynchronized", isTIRFAngleSynchronized);
            
            if (tracks != null)
            {
                foreach (TrackSetup trackSetup in tracks)
                {
                    st.SaveAddElementData("Track", trackSetup);
                }
            }

            base.SaveToXmlCore(st);
        }

        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Three cases. Plain PropertyChangedEventArgs get the "Track_" prefix with this setup
            // as source. Routed args from a TrackSetup get the prefix but keep their original
            // source and user state. Routed args from any other sender pass through unchanged.
            // Example: a TrackSetup's routed "IsActivated" comes out as "Track_IsActivated".
            RoutedPropertyChangedEventArgs af = e as RoutedPropertyChangedEventArgs;
            if (af == null)
            {
                this.OnRoutedPropertyChanged("Track_" + e.PropertyName, this);
            }
            else
            {
                if (sender is TrackSetup)
                {
                    this.OnRoutedPropertyChanged("Track_" + af.PropertyName, af.OriginalSource, af.UserState);
                }
                else
                {
                    this.OnRoutedPropertyChanged(af.PropertyName, af.OriginalSource, af.UserState);
                }
            }
        }
        #endregion

        #region Helper methods
        private static bool IsPhaseGradientChannel(ChannelSetup channelSetup)
        {
            // A channel with no selected contrast object counts as not phase gradient. HasFlag is
            // also true when PhaseGradient is combined with other methods.
            return channelSetup.SelectedChannelContrastObject != null && channelSetup.SelectedChannelContrastObject.ContrastMethods.HasFlag(ContrastManagerContrastMethods.TransmittedLightPGC);
        }

        private static bool HasMicroscopeHalfPupilChanger()
        {
            // The is-test returns false both when nothing sits at that location and when the
            // device there is of another type.
            return Microscope.Instance.GetDeviceByLocation("MTBHalfPupilChanger") is HalfPupilChanger;
        }
        #endregion

        #region Events
        private void Tracks_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnObservedObjectPropertyChanged(sender, e);
        }

        private void Tracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the collection (add, remove, clear, replace) marks the setup modified
            // and raises "Tracks".
            SetModified();
            OnRoutedPropertyChanged("Tracks", this);
        }
        #endregion
    }
}
