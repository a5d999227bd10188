/*
 * Holds the settings of one capture track: its channel list, a selected detection mode with a
 * matching mode setup created from plug-in types, depth-stack choices, a clamped focus offset,
 * before and after hardware setting names and a chosen direct device. Every setter that changes a
 * value raises a routed property change. Channel edits are re-raised with a "Channel_" prefix, so
 * one listener on the track sees changes across the whole tree. Validate gathers messages about
 * channels, duplicate cameras and missing hardware settings into one result. LoadFromXmlCore must
 * resolve a detection mode before anything else is read, and CloneInternal builds a fresh track
 * through the same setters used when loading.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Class for holding track setup data.
    /// </summary>
    [CLSCompliant(false)]
    public class TrackSetup : SetupBase, IHardwareSettingReferenceHolder, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the track detection mode.
        /// </summary>
        /// <value>
        /// The selected detection mode.
        /// </value>
        public TrackDetectionMode SelectedDetectionMode
        {
            get { return selectedDetectionMode; }
            set
            {
                // Only a different instance triggers re-subscription, a setup rebuild and
                // notifications; assigning the same mode again does nothing.
                if (selectedDetectionMode != value)
                {
                    if (selectedDetectionMode != null)
                    {
                        // Detach from the old mode so its later changes no longer reach this
                        // track.
                        selectedDetectionMode.PropertyChanged -= SelectedDetectionModePropertyChanged;
                    }

                    selectedDetectionMode = value;

                    if (selectedDetectionMode != null)
                    {
                        // Removing before adding keeps exactly one subscription even if the new
                        // mode was already wired to this handler, so its changes are never routed
                        // twice.
                        selectedDetectionMode.PropertyChanged -= SelectedDetectionModePropertyChanged;
                        selectedDetectionMode.PropertyChanged += SelectedDetectionModePropertyChanged;
                    }

                    // Rebuilds SelectedDetectionModeSetup from the new mode's type before the
                    // notifications below, so listeners reading it see the matching setup.
                    UpdateTrackDetectionModeSetup();

                    OnPropertyChanged("SelectedDetectionMode");
                    // SelectedDetectionModeSetup has no setter, so its change is announced here
                    // together with the mode.
                    OnPropertyChanged("SelectedDetectionModeSetup");
                }
            }
        }


        /// <summary>
        /// Gets the track detection mode setup. TrackSetup Dsiplay.
        /// </summary>
        /// <value>
        /// The selected detection mode setup.
        /// </value>
        public TrackDetectionModeSetup SelectedDetectionModeSetup
        {
            // Set only by UpdateTrackDetectionModeSetup; it keeps its previous value when no
            // plug-in matches the current mode.
            get { return selectedDetectionModeSetup; }
        }

        /// <summary>
        /// Gets the collection of channels in this track.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        public ChannelSetupCollection Channels
        {
            get
            {
                // Created lazily on first access and subscribed exactly once here; Name,
                // SaveToXmlCore and CloneInternal read the field instead, so they never create the
                // collection.
                if (this.channels == null)
                {
                    this.channels = new ChannelSetupCollection();
                    // Adding or removing channels marks the track modified and raises "Channels";
                    // item property changes are routed with a "Channel_" prefix.
                    this.channels.CollectionChanged += Channels_CollectionChanged;
                    this.channels.CollectionItemPropertyChanged += Channels_CollectionItemPropertyChanged;
                }

                return this.channels;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            get
            {
                // IsSelected is stored in isUsedForLive, which SaveToXmlCore writes as the
                // "IsSelected" attribute.
                return this.isUsedForLive;
            }
            set
            {
                if (value != this.isUsedForLive)
                {
                    this.isUsedForLive = value;
                    this.OnRoutedPropertyChanged("IsSelected", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the z stack mode.
        /// </summary>
        /// <value>
        /// The selected z stack mode.
        /// </value>
        public ZStackMode SelectedZStackMode
        {
            get
            {
                return this.selectedZStackMode;
            }
            set
            {
                if (value != this.selectedZStackMode)
                {
                    this.selectedZStackMode = value;
                    this.OnRoutedPropertyChanged("SelectedZStackMode", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use z stack center].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use z stack center]; otherwise, <c>false</c>.
        /// </value>
        public bool UseZStackCenter
        {
            get
            {
                return this.useZStackCenter;
            }
            set
            {
                if (value != this.useZStackCenter)
                {
                    this.useZStackCenter = value;
                    this.OnRoutedPropertyChanged("UseZStackCenter", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the z stack slice.
        /// </summary>
        /// <value>
        /// The index of the z stack slice.
        /// </value>
        public int ZStackSliceIndex
        {
            get
            {
                return this.zstackSliceIndex;
            }
            set
            {
                if (value != this.zstackSliceIndex)
                {
                    this.zstackSliceIndex = value;
                    this.OnRoutedPropertyChanged("ZStackSliceIndex", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is disabled for ApoTome
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is disabled for ApoTome; otherwise, <c>false</c>.
        /// </value>
        public bool IsDisabledForApoTome
        {
            get
            {
                return this.isDisabledForApoTome;
            }
            set
            {
                if (value != this.isDisabledForApoTome)
                {
                    this.isDisabledForApoTome = value;
                    this.OnRoutedPropertyChanged("IsDisabledForApoTome", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the focus offset.
        /// </summary>
        /// <value>
        /// The focus offset in micrometer.
        /// </value>
        public double FocusOffset
        {
            get
            {
                return this.focusOffset;
            }
            set
            {
                if (value != this.focusOffset)
                {
                    double oldOffset = this.focusOffset;
                    // Rounds to six decimal places, then clamps to the range minFocusOffset to
                    // maxFocusOffset, which is -1000 to 1000.
                    this.focusOffset = Math.Round(value, 6);
                    if (this.focusOffset > this.maxFocusOffset)
                    {
                        this.focusOffset = this.maxFocusOffset;
                    }

                    if (this.focusOffset < this.minFocusOffset)
                    {
                        this.focusOffset = this.minFocusOffset;
                    }

                    // The event fires only when the stored value really changed after rounding and
                    // clamping; for example, setting 1500 while the offset is already 1000 clamps
                    // back to 1000 and raises nothing.
                    if (this.focusOffset != oldOffset)
                    {
                        this.OnRoutedPropertyChanged("FocusOffset", this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the minimum focus offset.
        /// </summary>
        /// <value>
        /// The minimum focus offset in micrometer.
        /// </value>
        public double MinFocusOffset
        {
            get { return this.minFocusOffset; }
        }

        /// <summary>
        /// Gets the maximum focus offset.
        /// </summary>
        /// <value>
        /// The maximum focus offset in micrometer.
        /// </value>
        public double MaxFocusOffset
        {
            get { return this.maxFocusOffset; }
        }

        /// <summary>
        /// Gets or sets the before hardware setting name.
        /// </summary>
        /// <value>
        /// The before hardware setting name.
        /// </value>
        public string BeforeHardwareSettingName
        {
            get
            {
                return this.beforeHardwareSettingName;
            }

            set
            {
                if (value != this.beforeHardwareSettingName)
                {
                    this.beforeHardwareSettingName = value;
                    this.OnRoutedPropertyChanged("BeforeHardwareSettingName", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the after hardware setting name.
        /// </summary>
        /// <value>
        /// The after hardware setting name.
        /// </value>
        public string AfterHardwareSettingName
        {
            get
            {
                return this.afterHardwareSettingName;
            }

            set
            {
                if (value != this.afterHardwareSettingName)
                {
                    this.afterHardwareSettingName = value;
                    this.OnRoutedPropertyChanged("AfterHardwareSettingName", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selectedDirectDevice.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Depending on the used Hardware, there may be more than one sharpness device.
        /// This property defines, which of these devices has to be used within this setup.
        /// </para>
        /// </remarks>
        public ComponentId SelectedDirectDevice
        {
            get { return this.selectedDirectDevice; }

            set
            {
                if (this.selectedDirectDevice != value)
                {
                    this.selectedDirectDevice = value;
                    this.OnRoutedPropertyChanged("SelectedDirectDevice", this);
                }
            }
        }

        /// <summary>
        /// Gets the Name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                string tmpName;
                // The name comes from the before setting's file name without extension, else the
                // after setting's, else the channel count; for example, a before setting
                // "Blue.xml" gives "TackSetupBlue", and a track with no settings and three
                // channels gives "TackSetup3".
                if (!string.IsNullOrWhiteSpace(this.BeforeHardwareSettingName))
                {
                    tmpName = Path.GetFileNameWithoutExtension(beforeHardwareSettingName);
                }
                else if (!string.IsNullOrWhiteSpace(this.AfterHardwareSettingName))
                {
                    tmpName = Path.GetFileNameWithoutExtension(this.AfterHardwareSettingName);
                }
                else
                {
                    // Reads the field so that asking for the name never creates the channel
                    // collection; with no collection the count part is "0".
                    tmpName = this.channels != null ? this.channels.Count.ToString() : "0";
                }

                return "TackSetup" + tmpName;
            }
        }

        /// <summary>
        /// Creates a new object that is an exact copy of this instance.
        /// </summary>
        /// <returns>
        /// A new object that is an exact copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // Clone duplicates each channel with its Clone, while Copy uses each channel's Copy,
            // the variant CloneInternal documents as copying without IDs.
            return this.CloneInternal(false);
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns>The copy</returns>
        public object Copy()
        {
            return this.CloneInternal(true);
        }

        /// <summary>
        /// Validates the acquisition setup.
        /// </summary>
        /// <param name="parentExperiment">The parent experiment.</param>
        /// <param name="acquisitionBlock">The acquisition channel.</param>
        /// <returns>
        /// A ValidationResult as return value, to indicate whether the validation was successful or not.
        /// </returns>
        public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            // All messages are gathered into one string, so validation reports every problem
            // rather than stopping at the first.
            StringBuilder errors = new StringBuilder();
            var usedCameras = new List<ComponentId>();
            foreach (var channel in this.Channels)
            {
                // Deactivated channels are skipped completely, including their grabber and camera
                // checks.
                if (channel.IsActivated)
                {
                    if (channel.SelectedChannelContrastObject == null)
                    {
                        errors.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_MultiTrackInvalidChannel", "The channel '{0}' is invalid. Please remove it and add a new one.", channel.Name));
                    }

                    // The grabber's own message is appended without an added line break, unlike
                    // the messages built in this method.
                    var grabberValidate = channel.DataGrabberSetup.Validate(parentExperiment, acquisitionBlock, channel);
                    if (!grabberValidate.IsValid)
                    {
                        errors.Append(grabberValidate.ErrorMessage);
                    }

                    // Only camera frame grabbers take part in the duplicate-camera check.
                    var frameGrabberSetup = channel.DataGrabberSetup as CameraFrameSetup;
                    if (frameGrabberSetup != null)
                    {
                        // The first channel using a camera registers it; each later channel on the
                        // same camera adds one message, so three channels on one camera give two
                        // messages.
                        if (usedCameras.Contains(frameGrabberSetup.SelectedImagingDevice))
                        {
                              MultiTrackSetup mtsetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                              // The track's position in the block's MultiTrackSetup is reported
                              // one-based, so the first track shows as track 1.
                              int trackindex = mtsetup.Tracks.IndexOf(this);
                              errors.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_MultiTrackMultiCameraUsageInTrack", "The camera '{0}' is used more than once in channels of track {1}", frameGrabberSetup.SelectedImagingDevice.ToString(), trackindex + 1));
                        }
                        else
                        {
                            usedCameras.Add(frameGrabberSetup.SelectedImagingDevice);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.BeforeHardwareSettingName))
            {
                // A before setting name is checked against the experiment's settings pool only
                // when a parent experiment is given; an empty name is not checked at all.
                if (parentExperiment != null && parentExperiment.HardwareSettingsPool.TryFindItemByName(BeforeHardwareSettingName) == null)
                {
                        errors.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_MultiTrackBeforeSettingNotAvailable", "The selected Before Setting '{0}' is not available within the experiments settings pool.", BeforeHardwareSettingName));   
                }
            }

            if (!string.IsNullOrEmpty(this.AfterHardwareSettingName))
            {
                // Same rule as for the before setting: checked only with a parent experiment and a
                // non-empty name.
                if (parentExperiment != null && parentExperiment.HardwareSettingsPool.TryFindItemByName(AfterHardwareSettingName) == null)
                {
                  errors.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_MultiTrackAfterSettingNotAvailable", "The selected After Setting '{0}' is not available within the experiments settings pool.", AfterHardwareSettingName));
                }
            }

            var result = new ValidationResult();
            // With no messages the parameterless ValidationResult is returned; otherwise the
            // result carries false and all joined messages.
            if (!string.IsNullOrEmpty(errors.ToString()))
            {
                result = new ValidationResult(false, errors.ToString());
            }

            return result;
        }

        #region Load/Save
        /// <summary>
        /// Allows to load the data of this IXPersistable object from an IXStorage object.
        /// </summary>
        /// <param name="st">The IXStorage object from which the data should be loaded.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Base data is loaded first, then the detection mode is resolved, since the rest of
            // the track cannot be loaded without one.
            base.LoadFromXmlCore(st);
            var detNode = st.GetElement("DetectionMode");
            // A DetectionMode element counts only if it has child elements and a Name attribute;
            // otherwise the mode named "WF" is used.
            if (detNode != null && detNode.HasElements && detNode.HasAttribute("Name"))
            {
                string detectionModeName = detNode.GetAttributeValue<string>("Name", string.Empty);
                // SingleOrDefault returns null when no mode has that name and throws if several
                // share it.
                var detectionMode = TrackDetectionMode.AllDetectionModes.SingleOrDefault(x => x.Name == detectionModeName);

                if (detectionMode != null)
                {
                    // The stored element data is loaded into the found mode before it is assigned,
                    // so the setter receives a mode that already holds the saved values.
                    detNode.LoadElementData(detectionMode);
                    this.SelectedDetectionMode = detectionMode;
                }
                else
                {
                    // A named but unknown detection mode stops loading with an exception instead
                    // of falling back to the default.
                    throw new InvalidOperationException("No valid Detection Mode for this channel found");
                }
            }
            else
            {
                this.SelectedDetectionMode = TrackDetectionMode.AllDetectionModes.SingleOrDefault(x => x.Name == "WF");
            }

            // Also throws when the default mode cannot be found, so a loaded track never ends up
            // without a mode.
            if (this.SelectedDetectionMode == null)
            {
                throw new InvalidOperationException("No valid Detection Mode for this channel found");
            }

            // Values go through the public setters, so each raises its change event and
            // FocusOffset is rounded and clamped on load.
            this.IsSelected = st.GetAttributeValue("IsSelected", false);
            this.BeforeHardwareSettingName = st.GetElementValue("BeforeHardwareSetting", string.Empty);
            this.AfterHardwareSettingName = st.GetElementValue("AfterHardwareSetting", string.Empty);
            this.SelectedZStackMode = st.GetConvertedElementValue("ZStackMode", ZStackMode.Yes);
            this.UseZStackCenter = st.GetElementValue("UseZStackCenter", true);
            this.ZStackSliceIndex = st.GetElementValue("ZStackSliceIndex", 1);
            this.IsDisabledForApoTome = st.GetElementValue("IsDisabledForApoTome", true);
            this.FocusOffset = st.GetElementValue("FocusOffset", 0.0);
            
            // A missing DirectDevice element keeps the current device id, and the id "None" is
            // mapped to StandardDirectDeviceEntry.
            ComponentId direct = new ComponentId(st.GetElementValue("DirectDevice", selectedDirectDevice.Id));
            if (direct.Id == "None")
            {
                direct = StandardDirectDeviceEntry;
            }

            this.SelectedDirectDevice = direct;

            // Load channels
            IXStorage ste = st.GetElement("Channels");
            // Channels are appended to any already in the collection; an absent or childless
            // Channels element adds none.
            if (ste != null && ste.HasElements)
            {
                IXStorage[] arr = ste.GetElements();
                for (int i = 0; i < arr.Length; i++)
                {
                    ChannelSetup cS = new ChannelSetup();
                    // Each channel is added before its data is loaded, so the collection event
                    // fires and the track is marked modified once per channel.
                    this.Channels.Add(cS);
                    arr[i].LoadElementData(cS);
                }
            }
        }

        /// <summary>
        /// Allows to save the data of this IXPersistable object to an IXStorage object.
        /// </summary>
        /// <param name="st">An IXStorage object that gets assigned to the IXPersistable object.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // Writes the fields directly rather than the properties, so saving does not create the
            // channel collection.
            st.SetAttributeValue("IsSelected", this.isUsedForLive);
            st.SetElementValue("BeforeHardwareSetting", this.beforeHardwareSettingName);
            st.SetElementValue("AfterHardwareSetting", this.afterHardwareSettingName);
            st.SetConvertedElementValue("ZStackMode", this.selectedZStackMode);
            st.SetElementValue("UseZStackCenter", this.useZStackCenter);
            st.SetElementValue("ZStackSliceIndex", this.zstackSliceIndex);
            st.SetElementValue("IsDisabledForApoTome", this.isDisabledForApoTome);
            st.SetFormattedElementValue("FocusOffset", this.focusOffset, 3);
            st.SetElementValue("DirectDevice", this.selectedDirectDevice.Id);

            // Store channels
            IXStorage stc = st.AddElement("Channels");
            // The Channels element is always written, even when empty; loading treats an element
            // without children as having no channels.
            if (this.channels != null)
            {
                foreach (ChannelSetup cs in this.channels)
                {
                    stc.SaveAddElementData("Channel", cs);
                }
            }
        }
        #endregion

        #region Protected members
        /// <summary>
        /// Routes property changes of the observed channels.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Routed arguments keep their original source and user state, so listeners can still
            // tell which object changed; plain arguments name this track as the source.
            var re = e as RoutedPropertyChangedEventArgs;
            if (re != null)
            {
                // Channel property names get a "Channel_" prefix; for example, a channel raising
                // "Name" reaches track listeners as "Channel_Name".
                this.OnRoutedPropertyChanged("Channel_" + re.PropertyName, re.OriginalSource, re.UserState);
            }
            else
            {
                this.OnRoutedPropertyChanged("Channel_" + e.PropertyName, this);
            }
        }
        #endregion
        /// <summary>
        /// Represents an empty ComponentId and used if no value is set.
        /// </summary>
        public static readonly ComponentId StandardDirectDeviceEntry = new ComponentId("Standard");

        #region Fields
        /// <summary>
        /// Stays null until the Channels getter creates it.
        /// </summary>
        private ChannelSetupCollection channels;
        private string beforeHardwareSettingName = string.Empty;
        private string afterHardwareSettingName = string.Empty;
        private bool isUsedForLive;
        private ZStackMode selectedZStackMode;
        private bool useZStackCenter = true;
        private int zstackSliceIndex = 1;
        private bool isDisabledForApoTome = false;
        private double focusOffset;
        /// <summary>
        /// Bounds used by the FocusOffset setter; only the field initialisers assign them, so
        /// MinFocusOffset and MaxFocusOffset always return -1000 and 1000.
        /// </summary>
        private double minFocusOffset = -1000.0;
        private double maxFocusOffset = 1000.0;
        private TrackDetectionMode selectedDetectionMode;
        /// <summary>
        /// Assigned only by UpdateTrackDetectionModeSetup.
        /// </summary>
        private TrackDetectionModeSetup selectedDetectionModeSetup;
        /// <summary>
        /// New tracks start with the "Standard" entry as their direct device.
        /// </summary>
        private ComponentId selectedDirectDevice = StandardDirectDeviceEntry;
        #endregion

        #region Private Members

        /// <summary>
        /// Initializes a new instance of the <see cref="TrackSetup"/> class.
        /// </summary>
        public TrackSetup()
        {
            // New tracks start activated and with the mode named "WF", whose setter also creates
            // the matching detection mode setup.
            this.IsActivated = true;

            // set default mode
            SelectedDetectionMode = TrackDetectionMode.AllDetectionModes.SingleOrDefault(x => x.Name == "WF");
        }
        /// <summary>
        /// Deep copy of this instance.
        /// </summary>
        /// <param name="withoutIds">Flag indicating if the copy should be done without IDs.</param>
        /// <returns>Returns a copy (clone).</returns>
        private object CloneInternal(bool withoutIds)
        {
            // The new track already holds the default mode from its constructor; it is replaced
            // below when this track has a mode.
            TrackSetup trSetup = new TrackSetup();

            if (this.selectedDetectionMode != null)
            {
                // The mode is cloned, so the copy subscribes to its own mode instance rather than
                // this track's.
                trSetup.SelectedDetectionMode = (TrackDetectionMode)this.selectedDetectionMode.Clone();
            }

            if (this.channels != null)
            {
                foreach (ChannelSetup cS in this.channels)
                {
                    ChannelSetup csObj = null;
                    if (withoutIds)
                    {                        
                        // withoutIds chooses the channel Copy variant; otherwise each channel is
                        // cloned.
                        csObj = (ChannelSetup)cS.Copy();
                    }
                    else
                    {
                        csObj = (ChannelSetup)cS.Clone();
                    }

                    trSetup.Channels.Add(csObj);
                }
            }


            // SetClone runs after the channels are added; the track's own values then go through
            // the setters, which raise events on the new track and clamp its focus offset.
            this.SetClone(trSetup, this);
            trSetup.IsSelected = this.IsSelected;
            trSetup.BeforeHardwareSettingName = this.beforeHardwareSettingName;
            trSetup.AfterHardwareSettingName = this.afterHardwareSettingName;
            trSetup.SelectedZStackMode = this.selectedZStackMode;
            trSetup.UseZStackCenter = this.useZStackCenter;
            trSetup.ZStackSliceIndex = this.zstackSliceIndex;
            trSetup.IsDisabledForApoTome = this.isDisabledForApoTome;
            trSetup.FocusOffset = this.focusOffset;
            // The direct device is cloned only when set; otherwise the copy keeps the standard
            // entry from its field initialiser.
            if (this.selectedDirectDevice != null)
            {
                trSetup.SelectedDirectDevice = this.selectedDirectDevice.Clone();
            }

            return trSetup;
        }

        /// <summary>
        /// Selecteds the detection mode property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SelectedDetectionModePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mode property changes reach track listeners prefixed with "SelectedDetectionMode_"
            // and with the mode as the source.
            this.OnRoutedPropertyChanged("SelectedDetectionMode_" + e.PropertyName, sender);
        }

        /// <summary>
        /// Updates the track acquisition mode setup.
        /// </summary>
        private void UpdateTrackDetectionModeSetup()
        {
            // Searches the registered TrackDetectionModeSetup plug-in types for one whose
            // PlugInAttribute key equals the full type name of the selected mode, and creates an
            // instance of that type.
            var list = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(TrackDetectionModeSetup));
            foreach (TypeInformation typeInfo in list.Values)
            {
                PlugInAttribute typeInfoAttr = typeInfo.Attribute;
                if (typeInfoAttr != null)
                {
                    if (!string.IsNullOrEmpty(typeInfoAttr.Key))
                    {
                        // When several types match, the last one created wins; when none match,
                        // the previous setup is kept.
                        if (typeInfoAttr.Key == SelectedDetectionMode.GetType().FullName)
                        {
                            TrackDetectionModeSetup tackSetup = typeInfo.CreateInstance() as TrackDetectionModeSetup;
                            if (tackSetup != null)
                            {
                                this.selectedDetectionModeSetup = tackSetup;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the PropertyChanged event of the Channels control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void Channels_CollectionItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Item changes follow the same routing as other observed objects and gain the
            // "Channel_" prefix.
            this.OnObservedObjectPropertyChanged(sender, e);
        }

        /// <summary>
        /// Handles the CollectionChanged event of the Channels control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
        private void Channels_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Any change to the channel list marks the track modified before announcing it.
            this.SetModified();
            this.OnRoutedPropertyChanged("Channels", this);
        }
        #endregion
    }


    /// <summary>
    /// List of track setups. BindableObjectCollection.
    /// </summary>
    [CLSCompliant(false)]
    public sealed class TrackSetupCollection : BindableObjectCollection<TrackSetup>
    {
    }
}
