/*
 * Holds one acquisition channel's settings and keeps observers informed, copies them, and reads
 * and writes them from experiment storage. Every property setter raises a routed change
 * notification. Changes inside the data grabber setup and the selected contrast object are
 * forwarded under this channel. Loading picks one of two storage layouts from the experiment
 * version in the storage's user state, and saving writes the matching layout. The grabber's plugin
 * key and the element names FluorescenceDye and ContrastMethod connect the save path to the load
 * path, so they must change together.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Media;
using Zenlelio.Micro;
using Zenlelio.Micro.LM;
using CyriTix;
using Purl.Net.Exeml;
using Zenlelio.Micro.Devices.Cameras;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Implements the data structure of a single exposure. Commonly used in multichannel fluorescence and multi axis acquisitions.
    /// </summary>
    public class ChannelSetup : SetupBase
    {
        /// <summary>
        /// Shared by every instance and incremented in each constructor, so setups created within
        /// the same clock tick still get different ids.
        /// </summary>
        private static Int32 instanceCounter;
        /// <summary>
        /// Set in the constructor and replaced only by loading or by Clone, which copies the
        /// source's id; Copy keeps the new one from the constructor.
        /// </summary>
        private Int64 channelSetupId;
        private bool isSelected;
        private Zenlelio.Micro.LM.ChannelContrastObject selectedChannelContrastObject;
        private string name = String.Empty;
        private string description = String.Empty;
        private DataGrabberSetup dataGrabberSetup;
        private Color pseudoColor = Colors.Transparent;
        private int pixelShiftX = 0;
        private int pixelShiftY = 0;
        private string displayOriginalTemplateName;
        /// <summary>
        /// The display mapping values below start at -1, which means "not set". Saving skips any
        /// negative value, and loading falls back to the current field, so an unset value stays -1
        /// after a save and load round trip.
        /// </summary>
        private double displayLow = -1;
        private double displayHigh = -1;
        private double displayLowerBestFit = -1;
        private double displayUpperBestFit = -1;
        /// <summary>
        /// Also gates saving: the auto-apply flag and mode are written only while this is zero or
        /// more.
        /// </summary>
        private int displayComponentBitCount = -1;
        private bool displayIsAutoApplyEnabled;
        /// <summary>
        /// Same value that loading uses when the AutoApplyMode element is missing or empty.
        /// </summary>
        private CyriTix.AutoMappingMode displayAutoApplyMode = AutoMappingMode.BestFit;
        private double displayGamma = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChannelSetup"/> class.
        /// </summary>
        public ChannelSetup()
        {
            Int32 counter = Interlocked.Increment(ref instanceCounter);
            // Adds the counter to the UTC tick count so ids stay unique within one tick. For
            // example, if the counter was 4 at tick T, the next two setups get T+5 and T+6.
            this.channelSetupId = DateTime.UtcNow.Ticks + counter;
            // Starts equal to the channel setup id. Loading and cloning may later set the two to
            // different values.
            this.InstanceId = channelSetupId;
            this.IsActivated = true;
        }

        /// <summary>
        /// Gets or sets the selected channel contrast object.
        /// </summary>
        /// <value>
        /// The selected channel contrast object.
        /// </value>
        public Zenlelio.Micro.LM.ChannelContrastObject SelectedChannelContrastObject
        {
            get
            {
                return this.selectedChannelContrastObject;
            }

            set
            {
                // Assigning the same object again does nothing, so no listener is added twice and
                // no event is raised.
                if (value != this.selectedChannelContrastObject)
                {
                    if (this.selectedChannelContrastObject != null)
                    {
                        // Detaches from the old object before the field changes, so its later
                        // property changes no longer reach this channel.
                        this.StopListening(this.selectedChannelContrastObject);
                    }

                    this.selectedChannelContrastObject = value;
                    // Attaches to the new object so its changes reach
                    // OnObservedObjectPropertyChanged. This runs even when the new value is null.
                    this.StartListening(this.selectedChannelContrastObject);

                    this.OnRoutedPropertyChanged("SelectedChannelContrastObject", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pseudo color.
        /// </summary>
        /// <value>
        /// The color.
        /// </value>
        public Color PseudoColor
        {
            get
            {
                return this.pseudoColor;
            }

            set
            {
                if (value != this.pseudoColor)
                {
                    this.pseudoColor = value;
                    this.OnRoutedPropertyChanged("PseudoColor", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        /// true if selected, false if not.
        /// </value>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }

            set
            {
                if (value != this.isSelected)
                {
                    this.isSelected = value;
                    this.OnRoutedPropertyChanged("IsSelected", this);
                }
            }
        }

        /// <summary>
        /// Gets the channel setup id.
        /// </summary>
        /// <value>
        /// The channel setup id.
        /// </value>
        public Int64 ChannelSetupId
        {
            get { return this.channelSetupId; }
        }

        /// <summary>
        /// Gets or sets the data grabber setup.
        /// </summary>
        public DataGrabberSetup DataGrabberSetup
        {
            get
            {
                return this.dataGrabberSetup;
            }

            set
            {
                // Unsubscribes from the old setup first; otherwise the old setup would keep
                // forwarding its changes through DataGrabberSetup_PropertyChanged.
                if (this.dataGrabberSetup != null)
                {
                    this.dataGrabberSetup.PropertyChanged -= DataGrabberSetup_PropertyChanged;
                }

                this.dataGrabberSetup = value;

                if (this.dataGrabberSetup != null)
                {
                    this.dataGrabberSetup.PropertyChanged += DataGrabberSetup_PropertyChanged;
                }

                // Unlike the other setters, there is no equality check here, so assigning the same
                // setup again still raises the notification and re-subscribes the handler.
                this.OnRoutedPropertyChanged("DataGrabberSetup", this);
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                if (value != this.name)
                {
                    this.name = value;
                    this.OnRoutedPropertyChanged("Name", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                if (value != this.description)
                {
                    this.description = value;
                    this.OnRoutedPropertyChanged("Description", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display original template name.
        /// </summary>
        public string DisplayOriginalTemplateName
        {
            get
            {
                return this.displayOriginalTemplateName;
            }

            set
            {
                if (value != this.displayOriginalTemplateName)
                {
                    this.displayOriginalTemplateName = value;
                    this.OnRoutedPropertyChanged("DisplayOriginalTemplateName", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pixel shift X.
        /// </summary>
        /// <value>
        /// The pixel shift X.
        /// </value>
        public int PixelShiftX
        {
            get
            {
                return this.pixelShiftX;
            }
            set
            {
                if (this.pixelShiftX != value)
                {
                    this.pixelShiftX = value;
                    OnRoutedPropertyChanged("PixelShiftX", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the pixel shift Y.
        /// </summary>
        /// <value>
        /// The pixel shift Y.
        /// </value>
        public int PixelShiftY
        {
            get
            {
                return this.pixelShiftY;
            }
            set
            {
                if (this.pixelShiftY != value)
                {
                    this.pixelShiftY = value;
                    OnRoutedPropertyChanged("PixelShiftY", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display gamma.
        /// </summary>
        public double DisplayGamma 
        {
            get 
            {
                return this.displayGamma;
            }
            set
            {
                if (value != this.displayGamma)
                {
                    this.displayGamma = value;
                    this.OnRoutedPropertyChanged("DisplayGamma", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display low.
        /// </summary>
        public double DisplayLow
        {
            get
            {
                return displayLow;
            }
            set
            {
                if (value != displayLow)
                {
                    displayLow = value;
                    this.OnRoutedPropertyChanged("DisplayLow", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display high.
        /// </summary>
        public double DisplayHigh 
        {
            get 
            {
                return this.displayHigh;
            }
            set
            {
                if (value != this.displayHigh)
                {
                    this.displayHigh = value;
                    this.OnRoutedPropertyChanged("DisplayHigh", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display lower best fit.
        /// </summary>
        public double DisplayLowerBestFit 
        {
            get 
            {
                return this.displayLowerBestFit;
            }
            set
            {
                if (value != this.displayLowerBestFit)
                {
                    this.displayLowerBestFit = value;
                    this.OnRoutedPropertyChanged("DisplayLowerBestFit", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets the display upper best fit.
        /// </summary>
        public double DisplayUpperBestFit
        {
            get
            {
                return displayUpperBestFit;
            }
            set
            {
                if (value != displayUpperBestFit)
                {
                    displayUpperBestFit = value;
                    this.OnRoutedPropertyChanged("DisplayUpperBestFit", this);
                }
            }
        }


        /// <summary>
        /// Gets or sets the display component bit count.
        /// </summary>
        public int DisplayComponentBitCount
        {
            get
            {
                return displayComponentBitCount;
            }
            set
            {
                if (value != displayComponentBitCount)
                {
                    displayComponentBitCount = value;
                    this.OnRoutedPropertyChanged("DisplayComponentBitCount", this);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display is automatic apply enabled].
        /// </summary>
        public bool DisplayIsAutoApplyEnabled
        {
            get
            {
                return displayIsAutoApplyEnabled;
            }
            set
            {
                if (value != displayIsAutoApplyEnabled)
                {
                    displayIsAutoApplyEnabled = value;
                    this.OnRoutedPropertyChanged("DisplayIsAutoApplyEnabled", this);
                }
            }
        }


        /// <summary>
        /// Gets or sets the display automatic apply mode.
        /// </summary>
        public CyriTix.AutoMappingMode DisplayAutoApplyMode
        {
            get
            {
                return displayAutoApplyMode;
            }
            set
            {
                if (value != displayAutoApplyMode)
                {
                    displayAutoApplyMode = value;
                    this.OnRoutedPropertyChanged("DisplayAutoApplyMode", this);
                }
            }
        }

        /// <summary>
        /// Gets the instance id.
        /// </summary>
        /// <value>
        /// The instance id.
        /// </value>
        protected Int64 InstanceId { get; private set; }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Keeps the channel setup id, so the clone counts as the same channel.
            return this.CloneInternal(false);
        }

        /// <summary>
        /// Copies this instance.
        /// </summary>
        /// <returns></returns>
        public object Copy()
        {
            // Same as Clone except that the result keeps the fresh id made by its constructor, so
            // it counts as a separate channel. The InstanceId is copied in both cases.
            return this.CloneInternal(true);
        }

        protected override void LoadFromXmlCore(IXStorage st)
        {
            // The base class's stored data is read before this class's data, matching the order in
            // SaveToXmlCore.
            base.LoadFromXmlCore(st);

            // A missing IsSelected attribute clears the selection instead of keeping the current
            // value.
            this.IsSelected = st.GetAttributeValue("IsSelected", false);
            // If the attribute is missing, the id made by the constructor stays.
            this.channelSetupId = st.GetAttributeValue("ChannelSetupId", this.channelSetupId);
            this.InstanceId = st.GetAttributeValue("InstanceId", this.InstanceId);
            // Raised by hand because channelSetupId is a field with no public setter, so nothing
            // else announces the change.
            this.OnRoutedPropertyChanged("ChannelSetupId", this);
            this.Name = st.GetAttributeValue("Name", String.Empty);
            this.Description = st.GetAttributeValue("Description", String.Empty);

            // Missing pixel shifts reset to 0 instead of keeping the current values.
            this.PixelShiftX = st.GetElementValue("PixelShiftX", 0);
            this.PixelShiftY = st.GetElementValue("PixelShiftY", 0);

            // Load DataGrabberSetups (mind the different flavours for file version 1.0 and 1.1
            var version = HardwareExperiment.GetVersionFromUserState(st);
            // Version 1.0 stores the camera flat on the channel: a SelectedCamera id string and a
            // DeviceParameters element. Only a CameraFrameSetup can hold these.
            if (version == 1.0)
            {
                // DataGrabberSetup
                var frameSetup = this.dataGrabberSetup as CameraFrameSetup;
                // An existing CameraFrameSetup is reused and filled in. Any other grabber type, or
                // none, is replaced by a new CameraFrameSetup through the property, so the change
                // handler is attached.
                if (frameSetup == null)
                {
                    frameSetup = new CameraFrameSetup();
                    this.DataGrabberSetup = frameSetup;
                }

                // A missing element becomes an empty string before conversion to a component id.
                frameSetup.SelectedImagingDevice = ComponentId.FromString(st.GetElementValue("SelectedCamera", String.Empty));

                IXStorage devicePropertiesMap = st.GetElement("DeviceParameters");
                if (devicePropertiesMap != null)
                {
                    // Fills the existing parameter collection in place instead of assigning a new
                    // one.
                    devicePropertiesMap.LoadElementData(frameSetup.DeviceParameters);

                    // Raised after the parameters are filled so bound views re-read the camera
                    // values. They are sent only when a DeviceParameters element exists.
                    frameSetup.RaiseRoutedPropertyChanged("SelectedImagingDevice", this);
                    frameSetup.RaiseRoutedPropertyChanged("ExposureTime", this);
                    frameSetup.RaiseRoutedPropertyChanged("ExposureAdjust", this);
                    frameSetup.RaiseRoutedPropertyChanged("IsAutoExposureChecked", this);
                    frameSetup.RaiseRoutedPropertyChanged("EMGain", this);
                }
            }
            else if (version == 1.1)
            {
                // Create plugin collection of DataGrabberSetup
                var plugInCollection = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(DataGrabberSetup));

                // Version 1.1 stores the grabber under a DataGrabberSetup element. Each child
                // element is named after the plugin key of its concrete type.
                IXStorage datagrabberSetupMap = st.GetElement("DataGrabberSetup");
                if(datagrabberSetupMap != null)
                {
                    IXStorage[] actualDataGrabberSetups = datagrabberSetupMap.GetElements();

                    // Each child whose name matches a plugin key creates and loads a new setup
                    // through the property. If several children match, the last one wins. For
                    // example, children A and B that both match leave B's setup in place. Children
                    // with unknown names are skipped.
                    for (Int32 i = 0; i < actualDataGrabberSetups.Length; i++)
                    {
                        if (plugInCollection != null)
                        {
                            foreach (var typeInformation in plugInCollection.Values)
                            {
                                PlugInAttribute plugIn = typeInformation.Attribute;
                                if ((plugIn != null) && (plugIn.Key == actualDataGrabberSetups[i].Name))
                                {
                                    Type type = typeInformation.GetTypeInstance();
                                    if (type != null)
                                    {
                                        // Assigned before loading so the handler is attached
                                        // first. The changes made while loading are therefore
                                        // forwarded too.
                                        this.DataGrabberSetup = Activator.CreateInstance(type) as DataGrabberSetup;
                                        actualDataGrabberSetups[i].LoadElementData(this.DataGrabberSetup);
                                        // Stops at the first plugin whose key matches this child.
                                        // The outer loop then goes on to the next child.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Any version other than 1.0 or 1.1 fails here, before anything past this point is
                // read.
                throw new InvalidOperationException("this experiment version is not supported");
            }

            // Reached when no grabber was loaded and none was there before. A version 1.0 load
            // always has one by this point.
            if (this.DataGrabberSetup == null)
            {
                throw new InvalidOperationException("No valid DataGrabberSetup for this channel found");
            }

            // White is used both when the Color element is missing and as the converter's fallback
            // value.
            this.PseudoColor = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("Color", Colors.White.ToString()), Colors.White);

            // Original Template Name, Gamma and Low and High Display Cutoff for UI image mapping
            this.DisplayOriginalTemplateName = st.GetElementValue("TemplateName", this.displayOriginalTemplateName);
            // Each display value defaults to its current field, so a value that saving skipped
            // because it was negative stays as it is.
            this.DisplayGamma = st.GetElementValue("Gamma", this.displayGamma);
            this.DisplayLow = st.GetElementValue("Low", this.displayLow);
            this.DisplayHigh = st.GetElementValue("High", this.displayHigh);
            this.DisplayLowerBestFit = st.GetElementValue("LowerBestFit", this.displayLowerBestFit);
            this.DisplayUpperBestFit = st.GetElementValue("UpperBestFit", this.displayUpperBestFit);
            this.DisplayComponentBitCount = st.GetElementValue("BitCountRange", this.displayComponentBitCount);
            this.DisplayIsAutoApplyEnabled = st.GetElementValue("IsAutoApplyEnabled", this.displayIsAutoApplyEnabled);
            // A missing or unreadable mode becomes BestFit, not the current field
            // value.
            this.DisplayAutoApplyMode = PropertyConverter.GetEnumFromString<AutoMappingMode>(st.GetElementValue("AutoApplyMode", String.Empty), AutoMappingMode.BestFit);

            // Ok this is an ugly hack to detect channel contrast objects of nested classes inside "SelectedChannelContrastObject" (e.g. mapping)
            // But since the ChannelSetup does not assigne any meaning to the SelectedChannelContrastObject property, 
            // we need to reconstruct naive the correct type..
            IXStorage[] storages = st.GetElements();
            // Every direct child element is checked, so if both a FluorescenceDye and a
            // ContrastMethod element are present, the later one becomes the selection. Names are
            // compared case-sensitively.
            for (Int32 index = 0; index < storages.Length; index++)
            {
                if (storages[index].Name.Equals("FluorescenceDye", StringComparison.Ordinal))
                {
                    // The element name decides the concrete type, mirroring SaveToXmlCore:
                    // fluorescence objects are written as FluorescenceDye and all others as
                    // ContrastMethod.
                    FluorescenceContrastObject fluorescenceChannelContrast = new FluorescenceContrastObject();
                    storages[index].LoadElementData(fluorescenceChannelContrast);
                    this.SelectedChannelContrastObject = fluorescenceChannelContrast;
                }
                else if (storages[index].Name.Equals("ContrastMethod", StringComparison.Ordinal))
                {
                    ChannelContrastObject channelContrast = new ChannelContrastObject();
                    storages[index].LoadElementData(channelContrast);
                    this.SelectedChannelContrastObject = channelContrast;
                }
            }

            // Runs last, after the grabber is settled, so it also covers a CameraFrameSetup loaded
            // through a version 1.1 plugin.
            this.FixOldCameraNames();            
        }
       
        protected override void SaveToXmlCore(IXStorage st)
        {
            // The base class writes first, matching the load order.
            base.SaveToXmlCore(st);

            st.SetAttributeValue("IsSelected", this.isSelected);
            st.SetAttributeValue("ChannelSetupId", this.channelSetupId);
            st.SetAttributeValue("InstanceId", this.InstanceId);

            st.SetAttributeValue("Name", this.name);
            st.SetAttributeValue("Description", this.description);

            // Written in invariant form so loading can parse it regardless of culture.
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.pseudoColor));

            st.SetElementValue("PixelShiftX", this.pixelShiftX);
            st.SetElementValue("PixelShiftY", this.pixelShiftY);

            // Save the original Template as we need it to convert back to
            // TIFF or VSI to avoid saturation indicator issues.
            if (!String.IsNullOrEmpty(this.displayOriginalTemplateName))
            {
                st.SetElementValue("TemplateName", this.displayOriginalTemplateName);
            }

            // Writes only values of zero or more. A negative value means "not set" and is left
            // out, so loading keeps its default.
            if (this.displayGamma >= 0)
            {
                st.SetElementValue("Gamma", this.displayGamma);
            }

            if (this.displayLow >= 0)
            {
                st.SetElementValue("Low", this.displayLow);
            }

            if (this.displayHigh >= 0)
            {
                st.SetElementValue("High", this.displayHigh);
            }

            if (this.displayLowerBestFit >= 0)
            {
                st.SetElementValue("LowerBestFit", this.displayLowerBestFit);
            }

            if (this.displayUpperBestFit >= 0)
            {
                st.SetElementValue("UpperBestFit", this.displayUpperBestFit);
            }

            // Well, automapping values are only valid ones if Component Bit Count is valid...
            if (this.displayComponentBitCount >= 0)
            {
                st.SetElementValue("BitCountRange", this.displayComponentBitCount);
                st.SetElementValue("IsAutoApplyEnabled", this.displayIsAutoApplyEnabled);
                st.SetElementValue("AutoApplyMode", PropertyConverter.GetInvariantStringFromEnum<AutoMappingMode>(this.displayAutoApplyMode));
            }

            // Save DataGrabberSetups (mind the different flavours for file version 1.0 and 1.1
            var version = HardwareExperiment.GetVersionFromUserState(st);
            // Must mirror the version branches in LoadFromXmlCore. Under 1.0, only a
            // CameraFrameSetup is written, and any other grabber type is not saved at all.
            if (version == 1.0)
            {
                var frameSetup = this.dataGrabberSetup as CameraFrameSetup;
                if(frameSetup != null)
                {
                    // A null or empty device is stored as an empty string, which loading turns
                    // back into a component id.
                    st.SetElementValue("SelectedCamera", ComponentId.IsNullOrEmpty(frameSetup.SelectedImagingDevice) ? string.Empty : frameSetup.SelectedImagingDevice.Id);
                    st.SaveAddElementData("DeviceParameters", frameSetup.DeviceParameters);
                }
            }
            else if (version == 1.1)
            {
                // The container element is added before the plugin search, so it exists even when
                // no plugin matches.
                IXStorage dataGrabberSetupMap = st.AddElement("DataGrabberSetup");

                // Create plugin collection of DataGrabberSetup
                var plugInCollection = AssemblyAttributeReflector.Instance.GetTypesForPlugIn(typeof(DataGrabberSetup));
                // Finds the plugin whose registered type name equals the grabber's runtime type
                // and stores the grabber under that plugin's key. This key is what the loader
                // matches child element names against.
                if (plugInCollection != null)
                {
                    foreach (var typeInformation in plugInCollection.Values)
                    {
                        PlugInAttribute plugIn = typeInformation.Attribute;
                        if ((plugIn != null) && (typeInformation.TypeName == this.dataGrabberSetup.GetType().FullName))
                        {
                            dataGrabberSetupMap.SaveAddElementData(plugIn.Key, dataGrabberSetup);
                            break;
                        }
                    }
                }            
            }

            if (this.selectedChannelContrastObject != null)
            {
                // The storage's user state decides whether the extra dye annotation is written.
                // Without a UserState containing ProtocolPacket, the annotation is null and none
                // of the dye values below are exported.
                UserState us = st.UserState as UserState;
                IXStorage annotation = null;

                if (us != null)
                {
                    if (us.ContainsState("ProtocolPacket"))
                    {
                        // Save the original dye 'ShortName' that is required for Captive Downloads
                        // as the HXV3 IFW would otherwise need to translate the parameters.
                        annotation = st.AddElement("AdditionalDyeInformation");
                        // Written for any contrast object type, not only fluorescence ones.
                        annotation.SetElementValue("ShortName", this.selectedChannelContrastObject.ShortName);
                        annotation.SetConvertedElementValue("IlluminationType", this.selectedChannelContrastObject.IlluminationType);
                    }
                }

                // Fluorescence objects go to FluorescenceDye and every other contrast object to
                // ContrastMethod. The loader uses these element names to rebuild the right type.
                FluorescenceContrastObject fluorescenceChannelContrast = this.selectedChannelContrastObject as FluorescenceContrastObject;
                if (fluorescenceChannelContrast != null)
                {
                    IXStorage fluorInfo = st.AddElement("FluorescenceDye");
                    fluorInfo.SaveElementData(fluorescenceChannelContrast);

                    // The extra dye values need both a dye and an annotation element. The
                    // FluorescenceDye element itself is written either way.
                    if ((fluorescenceChannelContrast.Dye != null) && (annotation != null))
                    {
                        // Export the maximum wavelength '... Maximum.X' of excitation resp. emission as it might not be the 
                        // primary peak (e.g. if the spectrum is a twin peak in a filter combikube)
                        if ((fluorescenceChannelContrast.Dye.Emission != null) && (fluorescenceChannelContrast.Dye.Emission.Data != null))
                        {
                            annotation.SetElementValue("DyeMaxEmission", fluorescenceChannelContrast.Dye.Emission.Data.Maximum.X);
                        }

                        // Excitation is preferred. Extinction is used only when no excitation data
                        // exists. If neither exists, DyeMaxExcitation is left out.
                        if ((fluorescenceChannelContrast.Dye.Excitation != null) && (fluorescenceChannelContrast.Dye.Excitation.Data != null))
                        {
                            annotation.SetElementValue("DyeMaxExcitation", fluorescenceChannelContrast.Dye.Excitation.Data.Maximum.X);
                        }
                        else if ((fluorescenceChannelContrast.Dye.Extinction != null) && (fluorescenceChannelContrast.Dye.Extinction.Data != null))
                        {
                            annotation.SetElementValue("DyeMaxExcitation", fluorescenceChannelContrast.Dye.Extinction.Data.Maximum.X);
                        }

                        // Written whenever a dye and an annotation exist, even if no spectrum
                        // values were written.
                        annotation.SetElementValue("DyeId", fluorescenceChannelContrast.Dye.Id);
                        annotation.SetElementValue("DyeDatabaseId", fluorescenceChannelContrast.Dye.Collection);
                    }
                }
                else
                {
                    IXStorage contrast = st.AddElement("ContrastMethod");
                    contrast.SaveElementData(this.selectedChannelContrastObject);
                }
            }
        }

        /// <summary>
        /// Called when [observed object property changed].
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnObservedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Prefixes every forwarded name with ContrastObject_ so listeners can tell these
            // changes from the channel's own properties of the same name.
            RoutedPropertyChangedEventArgs routedE = e as RoutedPropertyChangedEventArgs;
            if (routedE == null)
            {
                this.OnRoutedPropertyChanged("ContrastObject_" + e.PropertyName, this);
            }
            else
            {
                // A routed event keeps its original source and user state. A plain event is
                // reported with this channel as its source.
                this.OnRoutedPropertyChanged("ContrastObject_" + routedE.PropertyName, routedE.OriginalSource, routedE.UserState);
            }
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">if set to <c>true</c> [default value].</param>
        /// <returns></returns>
        private static Boolean GetParameterValue(ParameterCollection collection, string name, Boolean defaultValue)
        {
            // A null collection or a missing parameter both give the default. A parameter that is
            // present is converted with the same default as its fallback.
            Parameter parameter = collection == null ? null : collection.Find(name);
            if (parameter != null)
            {
                return parameter.ToBooleanValue(defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the parameter value.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private static Double GetParameterValue(ParameterCollection collection, string name, Double defaultValue)
        {
            // Same lookup as the Boolean overload, converting to a double instead.
            Parameter parameter = collection == null ? null : collection.Find(name);
            if (parameter != null)
            {
                return parameter.ToDoubleValue(defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets the parameter value.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        private static void SetParameterValue(ParameterCollection collection, string name, Boolean value)
        {
            // Does nothing when the collection is null. Otherwise Open is used to get the named
            // parameter before its value is set.
            if (collection != null)
            {
                collection.Open(name).SetValue(value);
            }
        }

        /// <summary>
        /// Sets the parameter value.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        private static void SetParameterValue(ParameterCollection collection, string name, Double value)
        {
            if (collection != null)
            {
                collection.Open(name).SetValue(value);
            }
        }

        private void DataGrabberSetup_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the grabber's property name unchanged, with the grabber as source and the
            // current activation state as user state.
            OnRoutedPropertyChanged(e.PropertyName, sender, IsActivated);
        }

        /// <summary>
        /// Replaces outdated camera names in the selected imaging device.
        /// </summary>
        private void FixOldCameraNames()
        {
            CameraFrameSetup frameSetup = this.dataGrabberSetup as CameraFrameSetup;
            if (frameSetup != null)
            {
                // Round trip through the string form: the device id is rendered, outdated names in
                // it are replaced, and the result is parsed back. The device is assigned again
                // even when nothing changed.
                string deviceName = frameSetup.SelectedImagingDevice.ToString();
                deviceName = CameraCalibrationBase.ReplaceOldCameraName(deviceName);
                frameSetup.SelectedImagingDevice = ComponentId.FromString(deviceName);
            }
        }

        #region SetCloneValues

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        /// <param name="withoutId">if set to <c>true</c> the copy gets a new channel setup id.</param>
        /// <returns>The new channel setup</returns>
        private object CloneInternal(bool withoutId)
        {
            // Starts from a new instance, which already has a fresh id and counter value. Only
            // Clone puts the source id back.
            ChannelSetup channelSetup = new ChannelSetup();

            if (!withoutId)
            {
                channelSetup.channelSetupId = this.channelSetupId;
            }

            // The base state is copied before the fields set below.
            this.SetClone(channelSetup, this);

            // The InstanceId is copied in both modes, so a Copy keeps the source's InstanceId
            // while its ChannelSetupId differs.
            channelSetup.InstanceId = this.InstanceId;
            channelSetup.IsSelected = this.IsSelected;

            if (this.selectedChannelContrastObject != null)
            {
                // The contrast object is cloned rather than shared, and assigning it through the
                // property attaches the new setup's listener.
                channelSetup.SelectedChannelContrastObject = (ChannelContrastObject)this.SelectedChannelContrastObject.Clone();
            }

            channelSetup.Name = this.Name;
            channelSetup.Description = this.Description;

            if (this.dataGrabberSetup != null)
            {
                // The grabber is cloned as well and assigned through the property, so the copy
                // forwards changes from its own grabber only.
                channelSetup.DataGrabberSetup = (DataGrabberSetup)this.dataGrabberSetup.Clone();
            }

            // Rebuilds the colour from its string form using the WPF color converter.
            channelSetup.PseudoColor = (Color)ColorConverter.ConvertFromString(this.PseudoColor.ToString());
            channelSetup.PixelShiftX = this.pixelShiftX;
            channelSetup.PixelShiftY = this.pixelShiftY;

            // Display Settings Template & Mapping settings
            channelSetup.DisplayOriginalTemplateName = this.displayOriginalTemplateName;
            // The display mapping values are copied as they are, including -1 for values that are
            // not set.
            channelSetup.DisplayGamma = this.displayGamma;
            channelSetup.DisplayLow = this.displayLow;
            channelSetup.DisplayHigh = this.displayHigh;
            channelSetup.DisplayLowerBestFit = this.displayLowerBestFit;
            channelSetup.DisplayUpperBestFit = this.displayUpperBestFit;
            channelSetup.DisplayComponentBitCount = this.displayComponentBitCount;
            channelSetup.DisplayIsAutoApplyEnabled = this.displayIsAutoApplyEnabled;
            channelSetup.DisplayAutoApplyMode = this.displayAutoApplyMode;

            return channelSetup;
        }

        #endregion
    }
}
