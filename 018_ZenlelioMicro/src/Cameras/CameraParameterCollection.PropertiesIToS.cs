/*
 * Maps a camera's settings onto typed properties over the key-value store in the
 * ParameterCollectionSlim base class. A value getter reads the stored string for a parameter key
 * and converts it with PropertyConverter, passing a fixed fallback. A setter converts the other
 * way and writes the string back. Companion properties on the same key read or write its
 * availability (Has…), its enabled flag (Is…Enabled), its allowed-value list (…Items), and its
 * minimum, maximum or increment. Nothing is cached here, so every read parses the stored text
 * again. A few setters write several keys at once, filter their input, or normalise it before
 * storing.
 */
#region Using Directives

using System.Text;
using System.Windows;
using Zenlelio.Micro.Devices;
using CyriTix;
using Zenlelio.Micro.Utilities;

#endregion Using Directives

namespace Zenlelio.Micro.Cameras
{
    #region Class CameraParameterCollection

    /// <summary>
    /// A <see cref="CameraParameterCollection"/> stores all ParameterKeys for the cameras and 
    /// the methods to get and set the value of the ParameterKey.
    /// </summary>
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {

        #region Public Methods

        /// <summary>
        /// Returns or sets ImageOrientationParameterKey availability.
        /// </summary>
        public bool HasImageOrientation
        {
            // Only the availability flag of the orientation key is read; whether it is enabled is
            // not part of this result.
            get { return IsAvailable(ImageOrientationParameterKey); }
            set
            {
                // Availability is always written first, whichever value is given.
                SetAvailable(ImageOrientationParameterKey, value);
                // Setting true marks the key both available and enabled in one step. Setting false
                // only clears availability and leaves the enabled flag as it was, so a later true
                // enables it again.
                if (value)
                {
                    SetEnabled(ImageOrientationParameterKey, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the image pixel accuracy
        /// </summary>
        public double ImagePixelAccuracy
        {
            // The accuracy is kept as text. It is written by GetInvariantStringFromDouble and read
            // back with GetDoubleFromInvariantString, which is given 0.0 as the fallback.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(ImagePixelAccuracyParameterKey), 0.0); }
            set { SetValue(ImagePixelAccuracyParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the image pixel distances in horizontal and vertical direction
        /// </summary>
        public Size ImagePixelDistances
        {
            // The fallback is new Size(), which in WindowsBase is 0 by 0 and not Size.Empty. A
            // caller with nothing stored therefore sees zero distances rather than an empty size.
            get { return PropertyConverter.GetSizeFromString(Value(ImagePixelDistancesParameterKey), new Size()); }
            set { SetValue(ImagePixelDistancesParameterKey, PropertyConverter.GetInvariantStringFromSize(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the image pixel type
        /// </summary>
        public PixelType ImagePixelType
        {
            // UnsignedInt8 is the pixel type reported when the stored text gives no enum value.
            get { return PropertyConverter.GetEnumFromString<PixelType>(Value(ImagePixelTypeParameterKey), PixelType.Gray8); }
            set { SetValue(ImagePixelTypeParameterKey, PropertyConverter.GetInvariantStringFromEnum(value)); }
        }

        /// <summary>
        /// Returns or sets the image format.
        /// </summary>
        public bool HasImageFormat
        {
            // Image format has no enabled companion in this class, so this availability flag is
            // the only state kept about the key besides its value and item list.
            get { return IsAvailable(ImageFormatParameterKey); }
            set { SetAvailable(ImageFormatParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the image format
        /// </summary>
        public int ImageFormat
        {
            // The stored integer is expected to match one of the entries in ImageFormatItems, but
            // the setter writes any value without checking it against that list.
            get { return PropertyConverter.GetInt32FromString(Value(ImageFormatParameterKey), 0); }
            set { SetValue(ImageFormatParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns the image format items
        /// </summary>
        public CameraItemCollection ImageFormatItems
        {
            // The list is held on the same key as ImageFormat. Assigning a collection replaces the
            // list through SetListItems.
            get { return ListItems(ImageFormatParameterKey); }
            set { SetListItems(ImageFormatParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating the image frame
        /// </summary>
        public Rect ImageFrame
        {
            // The fallback is new Rect(), which is X 0, Y 0, width 0, height 0, and not Rect.Empty
            // with its negative-infinity size.
            get { return PropertyConverter.GetRectFromString(Value(ImageFrameParameterKey), new Rect()); }
            set { SetValue(ImageFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the maximum image frame
        /// </summary>
        public Rect MaxImageFrame
        {
            // There is no key of its own for the limit. It lives in the Maximum slot of the
            // ImageFrame key, so the frame and its upper bound are stored together. ImageFrame's
            // setter does not compare against it.
            get { return PropertyConverter.GetRectFromString(Maximum(ImageFrameParameterKey), new Rect()); }
            set { SetMaximum(ImageFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets or sets the minimum exposure value for the internal trigger.
        /// </summary>
        public string InternalTriggerMinExposure
        {
            // The value is passed through unconverted as a string, so whatever text was stored
            // comes back unchanged, with no numeric parsing or fallback.
            get { return Value(InternalTriggerMinExposureParameterKey); }
            set { SetValue(InternalTriggerMinExposureParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets InternalTriggerMinExposureParameterKey availability.
        /// </summary>
        public bool HasInternalTriggerMinExposure
        {
            // Availability and the enabled flag below are separate; setting one never changes the
            // other for this key.
            get { return IsAvailable(InternalTriggerMinExposureParameterKey); }
            set { SetAvailable(InternalTriggerMinExposureParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets InternalTriggerMinExposureParameterKey 'Enabled' state
        /// </summary>
        public bool IsInternalTriggerMinExposureEnabled
        {
            get { return IsEnabled(InternalTriggerMinExposureParameterKey); }
            set { SetEnabled(InternalTriggerMinExposureParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a ISOSpeed value. The available speeds are defined within the DCU.
        /// </summary>
        public int ISOSpeed
        {
            // Stored as an invariant integer string with 0 as the fallback. The allowed values
            // come from ISOSpeedItems and are not enforced here.
            get { return PropertyConverter.GetInt32FromString(Value(ISOSpeedParameterKey), 0); }
            set { SetValue(ISOSpeedParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets ISOSpeedParameterKey availability.
        /// </summary>
        public bool HasISOSpeed
        {
            // Availability only; IsISOSpeedEnabled must be set separately.
            get { return IsAvailable(ISOSpeedParameterKey); }
            set { SetAvailable(ISOSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ISOSpeedParameterKey 'Enabled' state
        /// </summary>
        public bool IsISOSpeedEnabled
        {
            get { return IsEnabled(ISOSpeedParameterKey); }
            set { SetEnabled(ISOSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid ISO speeds.
        /// </summary>
        public CameraItemCollection ISOSpeedItems
        {
            // Assigning replaces the whole list of allowed ISO speeds on the ISOSpeed key.
            get { return ListItems(ISOSpeedParameterKey); }
            set { SetListItems(ISOSpeedParameterKey, value); }
        }

        /// <summary>
        /// Gets the linear gain.
        /// </summary>
        public double LinearGain
        {
            // Although the summary says only "gets", the setter writes the gain back, and it does
            // not clamp the value to MinLinearGain or MaxLinearGain.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(LinearGainParameterKey), 0.0); }
            set { SetValue(LinearGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets the minimum linear gain factor.
        /// </summary>
        public double MinLinearGain
        {
            // The minimum, maximum and increment all live in the range slots of the single
            // LinearGain key rather than on keys of their own. For example, a minimum of 1.0, a
            // maximum of 16.0 and an increment of 0.5 give (16.0 - 1.0) / 0.5 = 30 steps, which is
            // 31 selectable values.
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(LinearGainParameterKey), 0.0); }
            set { SetMinimum(LinearGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets the maximum linear gain factor.
        /// </summary>
        public double MaxLinearGain
        {
            // Read from the Maximum slot of the LinearGain key, with 0.0 as the fallback, so an
            // unset range reports both limits as 0.0.
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(LinearGainParameterKey), 0.0); }
            set { SetMaximum(LinearGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets the linear gain factor increment.
        /// </summary>
        public double LinearGainIncrement
        {
            // The step size shares the LinearGain key. A fallback of 0.0 means no step is known.
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(LinearGainParameterKey), 0.0); }
            set { SetIncrement(LinearGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Returns or sets whether the camera provides LinearGainParameterKey capabilities.
        /// </summary>
        public bool HasLinearGain
        {
            get { return IsAvailable(LinearGainParameterKey); }
            set { SetAvailable(LinearGainParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets LinearGain 'Enabled' state
        /// </summary>
        public bool IsLinearGainEnabled
        {
            // Enabling is independent of HasLinearGain; a key can be marked enabled while
            // unavailable.
            get { return IsEnabled(LinearGainParameterKey); }
            set { SetEnabled(LinearGainParameterKey, value); }
        }

        /// <summary>
        /// Gets live frame.
        /// </summary>
        public Rect LiveFrame
        {
            // LiveFrame and LiveImageFrame are stored under two different keys, so writing one
            // does not change the other.
            get { return PropertyConverter.GetRectFromString(Value(LiveFrameParameterKey), new Rect()); }
            set { SetValue(LiveFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the live image byte size.
        /// </summary>
        public int LiveImageByteSize
        {
            // The byte size is stored as given; it is not worked out from LiveImageFrame or
            // LiveImagePixelType here.
            get { return PropertyConverter.GetInt32FromString(Value(LiveImageByteSizeParameterKey), 0); }
            set { SetValue(LiveImageByteSizeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the live image pixel accuracy.
        /// </summary>
        public double LiveImagePixelAccuracy
        {
            // This is the live counterpart of ImagePixelAccuracy, with the same 0.0 fallback but a
            // separate key.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(LiveImagePixelAccuracyParameterKey), 0.0); }
            set { SetValue(LiveImagePixelAccuracyParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the image pixel distances in horizontal and vertical direction
        /// </summary>
        public Size LiveImagePixelDistances
        {
            // The live distances are kept apart from ImagePixelDistances, and also fall back to a
            // 0 by 0 Size.
            get { return PropertyConverter.GetSizeFromString(Value(LiveImagePixelDistancesParameterKey), new Size()); }
            set { SetValue(LiveImagePixelDistancesParameterKey, PropertyConverter.GetInvariantStringFromSize(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the live image pixel type
        /// </summary>
        public PixelType LiveImagePixelType
        {
            // Same UnsignedInt8 fallback as ImagePixelType, read from the live key.
            get { return PropertyConverter.GetEnumFromString<PixelType>(Value(LiveImagePixelTypeParameterKey), PixelType.Gray8); }
            set { SetValue(LiveImagePixelTypeParameterKey, PropertyConverter.GetInvariantStringFromEnum(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the live image frame.
        /// </summary>
        public Rect LiveImageFrame
        {
            // The live image frame has its own key, separate from both ImageFrame and LiveFrame.
            get { return PropertyConverter.GetRectFromString(Value(LiveImageFrameParameterKey), new Rect()); }
            set { SetValue(LiveImageFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating the maximum live image frame.
        /// </summary>
        public Rect MaxLiveImageFrame
        {
            // The limit is taken from the Maximum slot of LiveImageFrameParameterKey, not of
            // LiveFrameParameterKey.
            get { return PropertyConverter.GetRectFromString(Maximum(LiveImageFrameParameterKey), new Rect()); }
            set { SetMaximum(LiveImageFrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value)); }
        }

        /// <summary>
        /// Returns or sets the live hardware mode.
        /// </summary>
        public int LiveMode
        {
            // An integer mode code with fallback 0. Its valid codes are listed by LiveModeItems on
            // the same key.
            get { return PropertyConverter.GetInt32FromString(Value(LiveModeParameterKey), 0); }
            set { SetValue(LiveModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets LiveModeParameterKey availability.
        /// </summary>
        public bool HasLiveMode
        {
            get { return IsAvailable(LiveModeParameterKey); }
            set { SetAvailable(LiveModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets LiveMode 'Enabled' state.
        /// </summary>
        public bool IsLiveModeEnabled
        {
            get { return IsEnabled(LiveModeParameterKey); }
            set { SetEnabled(LiveModeParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid live hardware modes.
        /// </summary>
        public CameraItemCollection LiveModeItems
        {
            // Assigning replaces the allowed live modes for LiveModeParameterKey.
            get { return ListItems(LiveModeParameterKey); }
            set { SetListItems(LiveModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the live processing graph.
        /// </summary>
        public string LiveProcessingGraph
        {
            // The graph is held as an opaque string, and there is no enabled flag for it in this
            // class.
            get { return Value(LiveProcessingGraphParameterKey); }
            set { SetValue(LiveProcessingGraphParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets LiveProcessingGraphParameterKey availability.
        /// </summary>
        public bool HasLiveProcessingGraph
        {
            get { return IsAvailable(LiveProcessingGraphParameterKey); }
            set { SetAvailable(LiveProcessingGraphParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the shutter behavior.
        /// </summary>
        public bool LiveShutter
        {
            // Stored as a boolean string. Text that does not convert reads as false.
            get { return PropertyConverter.GetBooleanFromString(Value(LiveShutterParameterKey), false); }
            set { SetValue(LiveShutterParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Returns or sets LiveShutterParameterKey availability.
        /// </summary>
        public bool HasLiveShutter
        {
            get { return IsAvailable(LiveShutterParameterKey); }
            set { SetAvailable(LiveShutterParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the live shutter 'Enabled' state.
        /// </summary>
        public bool IsLiveShutterEnabled
        {
            get { return IsEnabled(LiveShutterParameterKey); }
            set { SetEnabled(LiveShutterParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the live speed.
        /// </summary>
        public int LiveSpeed
        {
            // An integer speed code with fallback 0, chosen from LiveSpeedItems.
            get { return PropertyConverter.GetInt32FromString(Value(LiveSpeedParameterKey), 0); }
            set { SetValue(LiveSpeedParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets LiveSpeedParameterKey availability.
        /// </summary>
        public bool HasLiveSpeed
        {
            get { return IsAvailable(LiveSpeedParameterKey); }
            set { SetAvailable(LiveSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets LiveSpeed 'Enabled' state
        /// </summary>
        public bool IsLiveSpeedEnabled
        {
            get { return IsEnabled(LiveSpeedParameterKey); }
            set { SetEnabled(LiveSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid live speeds.
        /// </summary>
        public CameraItemCollection LiveSpeedItems
        {
            // Assigning replaces the allowed live speeds on the LiveSpeed key.
            get { return ListItems(LiveSpeedParameterKey); }
            set { SetListItems(LiveSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the valid number of bits.
        /// </summary>
        public int LiveValidBits
        {
            // The fallback is 8 rather than 0. With nothing stored, this matches the UnsignedInt8
            // fallback of LiveImagePixelType, so an unset camera reports all 8 bits of an 8-bit
            // pixel as valid.
            get { return PropertyConverter.GetInt32FromString(Value(LiveValidBitsParameterKey), 8); }
            set { SetValue(LiveValidBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Gets or sets a value indicating how many frames of the live image sequence are skipped
        /// </summary>
        public int LostFrames
        {
            // A count of skipped live frames, with fallback 0. The setter accepts negative values
            // unchanged.
            get { return PropertyConverter.GetInt32FromString(Value(LostFramesParameterKey), 0); }
            set { SetValue(LostFramesParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets LostFramesParameterKey availability.
        /// </summary>
        public bool HasLostFrames
        {
            get { return IsAvailable(LostFramesParameterKey); }
            set { SetAvailable(LostFramesParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a MeteringModes value. The available modes are defined within the DCU.
        /// </summary>
        public int MeteringMode
        {
            // The singular key MeteringModeParameterKey backs this property and the plural-named
            // HasMeteringModes, IsMeteringModesEnabled and MeteringModesItems alike.
            get { return PropertyConverter.GetInt32FromString(Value(MeteringModeParameterKey), 0); }
            set { SetValue(MeteringModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets MeteringModesParameterKey availability.
        /// </summary>
        public bool HasMeteringModes
        {
            // Reads the same key as MeteringMode, despite the plural property name.
            get { return IsAvailable(MeteringModeParameterKey); }
            set { SetAvailable(MeteringModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets MeteringModesParameterKey 'Enabled' state.
        /// </summary>
        public bool IsMeteringModesEnabled
        {
            get { return IsEnabled(MeteringModeParameterKey); }
            set { SetEnabled(MeteringModeParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid MeteringModes.
        /// </summary>
        public CameraItemCollection MeteringModesItems
        {
            get { return ListItems(MeteringModeParameterKey); }
            set { SetListItems(MeteringModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the number of cameras in a multi camera setup.
        /// </summary>
        public int MultiCameraSetupSize
        {
            // The fallback of 1 means a collection with nothing stored reports a single camera
            // rather than none.
            get { return PropertyConverter.GetInt32FromString(Value(MultiCameraSetupSizeParameterKey), 1); }
            set { SetValue(MultiCameraSetupSizeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets the NIR mode.
        /// </summary>
        public bool NIRMode
        {
            // A boolean mode that reads false when the stored text does not convert.
            get { return PropertyConverter.GetBooleanFromString(Value(NIRModeParameterKey), false); }
            set { SetValue(NIRModeParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Returns or sets NIRModeParameterKey availability.
        /// </summary>
        public bool HasNIRMode
        {
            get { return IsAvailable(NIRModeParameterKey); }
            set { SetAvailable(NIRModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets NIRMode 'Enabled' state
        /// </summary>
        public bool IsNIRModeEnabled
        {
            get { return IsEnabled(NIRModeParameterKey); }
            set { SetEnabled(NIRModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets whether the camera provides NoiseFilter capabilities.
        /// </summary>
        public bool HasNoiseFilter
        {
            // The getter checks only the NoiseFilter key, even though the setter also changes the
            // threshold key.
            get { return IsAvailable(NoiseFilterParameterKey); }
            set
            {
                // The filter and its threshold are made available or unavailable together. Their
                // enabled flags are not touched, and there is no separate availability property
                // for the threshold in this class.
                SetAvailable(NoiseFilterParameterKey, value);
                // Without this line, NoiseFilterThreshold would keep its old availability after
                // the filter itself was switched on or off.
                SetAvailable(NoiseFilterThresholdParameterKey, value);
            }
        }

        /// <summary>
        /// Returns or sets the NoiseFilter mode.
        /// </summary>
        public bool NoiseFilter
        {
            // The filter switch is read as a boolean, with false as the fallback.
            get { return PropertyConverter.GetBooleanFromString(Value(NoiseFilterParameterKey), false); }
            set { SetValue(NoiseFilterParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Returns or sets NoiseFilter 'Enabled' state
        /// </summary>
        public bool IsNoiseFilterEnabled
        {
            get { return IsEnabled(NoiseFilterParameterKey); }
            set { SetEnabled(NoiseFilterParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a NoiseFilterThreshold value.
        /// </summary>
        public double NoiseFilterThreshold
        {
            // The fallback is 1.5 rather than 0.0, so an unset threshold still yields a usable
            // non-zero value.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(NoiseFilterThresholdParameterKey), 1.5); }
            set { SetValue(NoiseFilterThresholdParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        /// <summary>
        /// Gets or sets the kind of exposure that is output from the camera.
        /// </summary>
        public int OutputTriggerKind
        {
            // An integer code with fallback 0, chosen from OutputTriggerKindItems. The setter
            // stores any value.
            get { return PropertyConverter.GetInt32FromString(Value(OutputTriggerKindParameterKey), 0); }
            set { SetValue(OutputTriggerKindParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets OutputTriggerKindParameterKey availability.
        /// </summary>
        public bool HasOutputTriggerKind
        {
            get { return IsAvailable(OutputTriggerKindParameterKey); }
            set { SetAvailable(OutputTriggerKindParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets OutputTriggerKind 'Enabled' state
        /// </summary>
        public bool IsOutputTriggerKindEnabled
        {
            get { return IsEnabled(OutputTriggerKindParameterKey); }
            set { SetEnabled(OutputTriggerKindParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid trigger kinds.
        /// </summary>
        public CameraItemCollection OutputTriggerKindItems
        {
            // Assigning replaces the allowed output trigger kinds on the same key.
            get { return ListItems(OutputTriggerKindParameterKey); }
            set { SetListItems(OutputTriggerKindParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets whether the camera provides LUT.
        /// </summary>
        public bool HasPreProcessingLUT
        {
            get { return IsAvailable(PreProcessingLUTParameterKey); }
            set { SetAvailable(PreProcessingLUTParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets filename of LUT file.
        /// </summary>
        public string PreProcessingLUT
        {
            // A file name held as a plain string. No path check or file access happens here.
            get { return Value(PreProcessingLUTParameterKey); }
            set { SetValue(PreProcessingLUTParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets PreProcessingLUT 'Enabled' state
        /// </summary>
        public bool IsPreProcessingLUTEnabled
        {
            get { return IsEnabled(PreProcessingLUTParameterKey); }
            set { SetEnabled(PreProcessingLUTParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets the acquisition mode.
        /// </summary>
        public int PhotonImagingMode
        {
            // An integer mode code with fallback 0. The supported codes come from
            // PhotonImagingModeItems on the same key.
            get { return PropertyConverter.GetInt32FromString(Value(PhotonImagingModeParameterKey), 0); }
            set { SetValue(PhotonImagingModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets ImagingModeKey availability.
        /// </summary>
        public bool HasPhotonImagingMode
        {
            get { return IsAvailable(PhotonImagingModeParameterKey); }
            set { SetAvailable(PhotonImagingModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ImagingModeKey Enabled state.
        /// </summary>
        public bool IsPhotonImagingModeEnabled
        {
            get { return IsEnabled(PhotonImagingModeParameterKey); }
            set { SetEnabled(PhotonImagingModeParameterKey, value); }
        }

        /// <summary>
        /// Returns the camera's supported acquisition modes.
        /// </summary>
        public CameraItemCollection PhotonImagingModeItems
        {
            get { return ListItems(PhotonImagingModeParameterKey); }
            set { SetListItems(PhotonImagingModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the QuantView state.
        /// </summary>
        public bool QuantView
        {
            // The on/off state uses QuantViewParameterKey, while the numeric value and its range
            // use QuantViewEPCParameterKey.
            get { return PropertyConverter.GetBooleanFromString(Value(QuantViewParameterKey), false); }
            set { SetValue(QuantViewParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }
        /// <summary>
        /// Gets the maximum QuantView value that is included. All values are shifted to the decimal point.
        /// </summary>
        public int MaxQuantView
        {
            // The upper limit comes from the Maximum slot of the QuantViewEPC key, not from the
            // QuantView key, so it bounds QuantViewEPC.
            get { return PropertyConverter.GetInt32FromString(Maximum(QuantViewEPCParameterKey), 0); }
            set { SetMaximum(QuantViewEPCParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Gets the minimum QuantView value that is included. All values are shifted to the decimal point.
        /// </summary>
        public int MinQuantView
        {
            // The lower limit likewise sits in the Minimum slot of the QuantViewEPC key, with 0 as
            // the fallback.
            get { return PropertyConverter.GetInt32FromString(Minimum(QuantViewEPCParameterKey), 0); }
            set { SetMinimum(QuantViewEPCParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets whether the camera provides QuantView.
        /// </summary>
        public bool HasQuantView
        {
            // Availability of the QuantView switch only; HasQuantViewEPC is tracked separately.
            get { return IsAvailable(QuantViewParameterKey); }
            set { SetAvailable(QuantViewParameterKey, value); }
        }
        /// <summary>
        /// Returns or sets the QuantView Enabled status.
        /// </summary>
        public bool IsQuantViewEnabled
        {
            get { return IsEnabled(QuantViewParameterKey); }
            set { SetEnabled(QuantViewParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the QuantView EPC value.
        /// </summary>
        public int QuantViewEPC
        {
            // The EPC value is written without clamping to MinQuantView or MaxQuantView.
            get { return PropertyConverter.GetInt32FromString(Value(QuantViewEPCParameterKey), 0); }
            set { SetValue(QuantViewEPCParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets the QuantView EPC availability.
        /// </summary>
        public bool HasQuantViewEPC
        {
            get { return IsAvailable(QuantViewEPCParameterKey); }
            set { SetAvailable(QuantViewEPCParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets QuantViewEPC Enabled status.
        /// </summary>
        public bool IsQuantViewEPCEnabled
        {
            get { return IsEnabled(QuantViewEPCParameterKey); }
            set { SetEnabled(QuantViewEPCParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the raw processing graph.
        /// </summary>
        public string RawProcessingGraph
        {
            // The raw graph is an opaque string, paired with LiveProcessingGraph but stored under
            // its own key.
            get { return Value(RawProcessingGraphParameterKey); }
            set { SetValue(RawProcessingGraphParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets RawProcessingGraphParameterKey availability.
        /// </summary>
        public bool HasRawProcessingGraph
        {
            get { return IsAvailable(RawProcessingGraphParameterKey); }
            set { SetAvailable(RawProcessingGraphParameterKey, value); }
        }

        /// <summary>
        /// Returns the currently used read out port.
        /// </summary>
        public int ReadoutPort
        {
            // The setter comes before the getter here, which does not affect behaviour. The value
            // falls back to 0, and there is no enabled flag for the port.
            set { SetValue(ReadoutPortParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
            get { return PropertyConverter.GetInt32FromString(Value(ReadoutPortParameterKey), 0); }
        }

        /// <summary>
        /// Returns the display items for the read out port value.
        /// </summary>
        public CameraItemCollection ReadoutPortListItems
        {
            // Display items for ReadoutPort sit on the same key. Assigning replaces them.
            set { SetListItems(ReadoutPortParameterKey, value); }
            get { return ListItems(ReadoutPortParameterKey); }
        }

        /// <summary>
        /// Returns or sets ReadoutPortParameterKey availability.
        /// </summary>
        public bool HasReadoutPort
        {
            get { return IsAvailable(ReadoutPortParameterKey); }
            set { SetAvailable(ReadoutPortParameterKey, value); }
        }

        /// <summary>
        /// Returns the current the readout speed value.
        /// </summary>
        public int ReadoutSpeed
        {
            // Same pattern as ReadoutPort: the setter writes any integer, and the getter falls
            // back to 0.
            set { SetValue(ReadoutSpeedParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
            get { return PropertyConverter.GetInt32FromString(Value(ReadoutSpeedParameterKey), 0); }
        }

        /// <summary>
        /// Returns the display items for the read out speed value.
        /// </summary>
        public CameraItemCollection ReadoutSpeedListItems
        {
            // Assigning replaces the display items for the readout speed key.
            set { SetListItems(ReadoutSpeedParameterKey, value); }
            get { return ListItems(ReadoutSpeedParameterKey); }
        }

        /// <summary>
        /// Returns or sets ReadoutSpeedParameterKey availability.
        /// </summary>
        public bool HasReadoutSpeed
        {
            get { return IsAvailable(ReadoutSpeedParameterKey); }
            set { SetAvailable(ReadoutSpeedParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ReadoutSpeedParameterKey state.
        /// </summary>
        public bool IsReadoutSpeedEnabled
        {
            get { return IsEnabled(ReadoutSpeedParameterKey); }
            set { SetEnabled(ReadoutSpeedParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating how many reference images will be taken. Information in the reference images used for offset calculation
        /// </summary>
        public int ReferenceImageCount
        {
            // The fallback is 1, so with nothing stored one reference image is reported.
            get { return PropertyConverter.GetInt32FromString(Value(ReferenceImageCountParameterKey), 1); }
            set
            {
                // Values of 0 or below are dropped without an error. For example, writing 0 or -3
                // leaves the previous count in place, so a following read returns the old value,
                // or 1 if none was stored.
                if (value > 0)
                {
                    SetValue(ReferenceImageCountParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
                }
            }
        }

        /// <summary>
        /// Returns or sets ReferenceImageCountParameterKey availability.
        /// </summary>
        public bool HasReferenceImageCount
        {
            get { return IsAvailable(ReferenceImageCountParameterKey); }
            set { SetAvailable(ReferenceImageCountParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ReferenceImageCount 'Enabled' state
        /// </summary>
        public bool IsReferenceImageCountEnabled
        {
            // The enabled flag is separate from the positive-count filter in the setter above.
            get { return IsEnabled(ReferenceImageCountParameterKey); }
            set { SetEnabled(ReferenceImageCountParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a Resolution value. The available Resolutions are defined within the DCU.
        /// </summary>
        public int Resolution
        {
            // An integer resolution code with fallback 0, chosen from ResolutionItems.
            get { return PropertyConverter.GetInt32FromString(Value(ResolutionParameterKey), 0); }
            set { SetValue(ResolutionParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets ResolutionParameterKey availability.
        /// </summary>
        public bool HasResolution
        {
            get { return IsAvailable(ResolutionParameterKey); }
            set { SetAvailable(ResolutionParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ResolutionParameterKey 'Enabled' state
        /// </summary>
        public bool IsResolutionEnabled
        {
            get { return IsEnabled(ResolutionParameterKey); }
            set { SetEnabled(ResolutionParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid resolutions.
        /// </summary>
        public CameraItemCollection ResolutionItems
        {
            // Assigning replaces the allowed resolutions on the Resolution key.
            get { return ListItems(ResolutionParameterKey); }
            set { SetListItems(ResolutionParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the ring shutter state.
        /// </summary>
        public int RingShutter
        {
            get
            {
                // The getter returns whatever integer is stored, with fallback 0. It does not
                // normalise the value.
                return PropertyConverter.GetInt32FromString(Value(RingShutterParameterKey), 0);

            }
            set
            {
                // Any non-zero input is turned into 1 before storing. For example, 5 or -2 is
                // written as 1 and 0 stays 0, so this setter only ever stores 0 or 1.
                if (value != 0)
                    value = 1;
                SetValue(RingShutterParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Gets or sets a value the sensor cooling mode
        /// </summary>
        public int SensorCoolingMode
        {
            get
            {
                // A cooling mode code with fallback 0. Its valid codes are given by
                // SensorCoolingModeItems.
                return PropertyConverter.GetInt32FromString(Value(SensorCoolingModeParameterKey), 0);
            }
            set
            {
                SetValue(SensorCoolingModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Returns the valid sensor cooling modes.
        /// </summary>
        public CameraItemCollection SensorCoolingModeItems
        {
            // Assigning replaces the allowed cooling modes on the same key.
            get { return ListItems(SensorCoolingModeParameterKey); }
            set { SetListItems(SensorCoolingModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets SensorCoolingModeParameterKey availability.
        /// </summary>
        public bool HasSensorCoolingMode
        {
            get { return IsAvailable(SensorCoolingModeParameterKey); }
            set { SetAvailable(SensorCoolingModeParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets SensorCoolingModeParameterKey 'Enabled' state
        /// </summary>
        public bool IsSensorCoolingModeEnabled
        {
            get { return IsEnabled(SensorCoolingModeParameterKey); }
            set { SetEnabled(SensorCoolingModeParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating how many cycles to take in sequence mode
        /// </summary>
        public int SequenceCount
        {
            // The fallback is 0, but the setter never stores 0. A read of 0 therefore means
            // nothing readable is stored, not that 0 cycles were set.
            get { return PropertyConverter.GetInt32FromString(Value(SequenceCountParameterKey), 0); }
            set
            {
                // Only positive counts are written. Setting 3 stores 3, while setting 0 or a
                // negative number keeps the earlier value without raising an error.
                if (value > 0)
                {
                    SetValue(SequenceCountParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
                }
            }
        }

        /// <summary>
        /// Returns or sets SequenceCountParameterKey availability.
        /// </summary>
        public bool HasSequenceCount
        {
            get { return IsAvailable(SequenceCountParameterKey); }
            set { SetAvailable(SequenceCountParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets SequenceCount 'Enabled' state
        /// </summary>
        public bool IsSequenceCountEnabled
        {
            get { return IsEnabled(SequenceCountParameterKey); }
            set { SetEnabled(SequenceCountParameterKey, value); }
        }

        /// <summary>
        /// Gets or sets the availability of SequenceProgress.
        /// </summary>
        public bool HasSequenceProgress
        {
            get { return IsAvailable(SequenceProgressParameterKey); }
            set { SetAvailable(SequenceProgressParameterKey, value); }
        }

        /// <summary>
        /// If set, display progress during sequence cycles.
        /// </summary>
        public bool SequenceProgress
        {
            // Unlike the other boolean properties here, the fallback is true, so progress is shown
            // unless false has been stored.
            get { return PropertyConverter.GetBooleanFromString(Value(SequenceProgressParameterKey), true); }
            set { SetValue(SequenceProgressParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }


        /// <summary>
        /// Gets or sets a value indicating the trigger behavior for camera sequence cycles.
        /// </summary>
        public int SequenceTrigger
        {
            // An integer trigger code with fallback 0. The allowed codes are listed by
            // SequenceTriggerItems.
            get { return PropertyConverter.GetInt32FromString(Value(SequenceTriggerParameterKey), 0); }
            set { SetValue(SequenceTriggerParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        /// <summary>
        /// Returns or sets SequenceTriggerParameterKey availability.
        /// </summary>
        public bool HasSequenceTrigger
        {
            get { return IsAvailable(SequenceTriggerParameterKey); }
            set { SetAvailable(SequenceTriggerParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets SequenceTrigger 'Enabled' state
        /// </summary>
        public bool IsSequenceTriggerEnabled
        {
            get { return IsEnabled(SequenceTriggerParameterKey); }
            set { SetEnabled(SequenceTriggerParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid sequence trigger kinds.
        /// </summary>
        public CameraItemCollection SequenceTriggerItems
        {
            // Assigning replaces the allowed sequence trigger kinds.
            get { return ListItems(SequenceTriggerParameterKey); }
            set { SetListItems(SequenceTriggerParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the shading reference states as a list.
        /// </summary>
        public bool[] ShadingReferences
        {
            get
            {
                // This property and ShadingReference read and write the same stored string. Here
                // it is treated as a list of boolean entries separated by ';'.
                string parameterString = Value(ShadingReferenceParameterKey);
                // For example, "True;False;True" splits into three parts. A string with no ';'
                // gives a one-element array.
                string[] splitParameterArray = parameterString.Split(new char[] { ';' });
                // The array is sized to the number of parts, so there is exactly one flag per
                // part, in stored order.
                bool[] values = new bool[splitParameterArray.Length];
                int index = 0;
                foreach (string singleParameter in splitParameterArray)
                {
                    // A part that does not convert becomes false through the fallback, rather than
                    // being skipped, so positions stay aligned.
                    values[index] = PropertyConverter.GetBooleanFromString(singleParameter, false);
                    ++index;
                }
                return values;
            }
            set
            {
                // The setter builds the same ';'-separated form that the getter splits, with no
                // separator before the first entry or after the last.
                StringBuilder parameter = new StringBuilder();
                // The first entry is written before the loop, so a separator is only ever placed
                // between two entries. For example, {true, false} gives the text for true, then
                // ';', then the text for false.
                if (value.Length > 0)
                {
                    parameter.Append(PropertyConverter.GetInvariantStringFromBoolean(value[0]));
                }
                for (int index = 1; index < value.Length; ++index)
                {
                    parameter.Append(";");
                    parameter.Append(PropertyConverter.GetInvariantStringFromBoolean(value[index]));
                }
                // The whole stored string is replaced, including any single value written through
                // ShadingReference.
                SetValue(ShadingReferenceParameterKey, parameter.ToString());
            }
        }

        /// <summary>
        /// Returns or sets the shading reference state.
        /// </summary>
        public bool ShadingReference
        {
            // This property shares ShadingReferenceParameterKey with ShadingReferences. Reading it
            // hands the whole stored string to the converter. Writing it replaces any list with
            // one entry, after which ShadingReferences returns a one-element array.
            get { return PropertyConverter.GetBooleanFromString(Value(ShadingReferenceParameterKey), false); }
            set { SetValue(ShadingReferenceParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        /// <summary>
        /// Returns or sets ShadingReference availability.
        /// </summary>
        public bool HasShadingReference
        {
            // The getter checks only the ShadingReference key, though the setter also sets the Id
            // key.
            get { return IsAvailable(ShadingReferenceParameterKey); }
            set
            {
                // The reference and its Id are made available or unavailable together. Their
                // enabled flags are not changed.
                SetAvailable(ShadingReferenceParameterKey, value);
                // Because this writes the Id key's availability, setting HasShadingReference after
                // HasShadingReferenceId overwrites the earlier Id setting.
                SetAvailable(ShadingReferenceIdParameterKey, value);
            }
        }

        /// <summary>
        /// Returns or sets ShadingReference 'Enabled' state
        /// </summary>
        public bool IsShadingReferenceEnabled
        {
            get { return IsEnabled(ShadingReferenceParameterKey); }
            set { SetEnabled(ShadingReferenceParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets the active shading reference Id.
        /// </summary>
        public string ShadingReferenceId
        {
            // The raw string may hold several Ids separated by ';'. ShadingReferenceIds splits the
            // same text.
            get { return Value(ShadingReferenceIdParameterKey); }
            set { SetValue(ShadingReferenceIdParameterKey, value); }
        }

        /// <summary>
        /// Returns or sets ShadingReferenceId availability.
        /// </summary>
        public bool HasShadingReferenceId
        {
            get { return IsAvailable(ShadingReferenceIdParameterKey); }
            // The Id key also has its availability written by HasShadingReference, so the last
            // setter called decides the result.
            set { SetAvailable(ShadingReferenceIdParameterKey, value); }
        }

        /// <summary>
        /// Returns the list of valid shading reference Ids.
        /// </summary>
        public string[] ShadingReferenceIds
        {
            get 
            { 
                // This is read-only and splits the same text that ShadingReferenceId returns. For
                // example, "A;B" gives ["A", "B"]. Parts are not trimmed and empty parts are kept,
                // so "A;;B" gives three entries with an empty middle one.
                return Value(ShadingReferenceIdParameterKey).Split(new char[] { ';' });
            }
        }

        /// <summary>
        /// Returns or sets the availability of the shading strength.
        /// </summary>
        public bool HasShadingStrength
        {
            // Only availability and the enabled flag exist for shading strength in this class; no
            // value property is defined for it here.
            get { return IsAvailable(ShadingStrengthParameterKey); }
            set { SetAvailable(ShadingStrengthParameterKey, value); }
        }
        /// <summary>
        /// Returns or sets the ShadingStrength 'Enabled' state
        /// </summary>
        public bool IsShadingStrengthEnabled
        {
            // The enabled flag for shading strength is set apart from HasShadingStrength. Neither
            // setter changes the other.
            get { return IsEnabled(ShadingStrengthParameterKey); }
            set { SetEnabled(ShadingStrengthParameterKey, value); }
        }

        #endregion Public Methods

    }

    #endregion Class CameraParameterCollection

}
