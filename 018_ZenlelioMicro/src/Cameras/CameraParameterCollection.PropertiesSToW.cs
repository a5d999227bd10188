/*
 * Exposes each camera setting as typed properties over the string-keyed parameter store inherited
 * from ParameterCollectionSlim. Getters read the stored text for a parameter key and convert it
 * with PropertyConverter, passing a fallback value. Setters convert back to an invariant-culture
 * string before storing it. Most settings also keep minimum, maximum, increment, availability,
 * enabled state and, for choice settings, a list of items, all in separate slots under the same
 * key. White balance values and calibrations are parsed and formatted by their own types. Static
 * helpers supply localized section titles with English fallbacks.
 */
using System.Text;
using System.Windows;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.LM;

namespace Zenlelio.Micro.Cameras
{
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {
        // ShadingStrength
        public double ShadingStrength
        {
            // The fallback passed here is 1, while the other double settings in this class pass 0.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(ShadingStrengthParameterKey), 1d); }
            // Formatting with the invariant culture keeps the stored text independent of the
            // user's culture, so the invariant parse in the getter reads it back. For example, 0.5
            // is stored with a period even when the current culture uses a decimal comma.
            set { SetValue(ShadingStrengthParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }

        // ShadingUseBias
        public bool HasShadingUseBias
        {
            // Availability (Has…) and enabled state (Is…Enabled) are two separate flags stored
            // under the same key, so a setting can be available yet disabled. The same pair recurs
            // for most settings below.
            get { return IsAvailable(ShadingUseBiasParameterKey); }
            set { SetAvailable(ShadingUseBiasParameterKey, value); }
        }
        public bool IsShadingUseBiasEnabled
        {
            get { return IsEnabled(ShadingUseBiasParameterKey); }
            set { SetEnabled(ShadingUseBiasParameterKey, value); }
        }
        public bool ShadingUseBias
        {
            // Booleans are written through GetInvariantStringFromBoolean and read back through
            // GetBooleanFromString, with false as the fallback.
            get { return PropertyConverter.GetBooleanFromString(Value(ShadingUseBiasParameterKey), false); }
            set { SetValue(ShadingUseBiasParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        // Sharpness
        public double Sharpness
        {
            // The value, Min, Max and Increment all use SharpnessParameterKey but live in
            // different slots (Value, Minimum, Maximum, Increment), so setting one leaves the
            // others untouched.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(SharpnessParameterKey), 0d); }
            set { SetValue(SharpnessParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MinSharpness
        {
            // Each range slot passes 0 as its fallback, so a setting with no stored range reads as
            // 0 to 0 with an increment of 0.
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(SharpnessParameterKey), 0d); }
            set { SetMinimum(SharpnessParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MaxSharpness
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(SharpnessParameterKey), 0d); }
            set { SetMaximum(SharpnessParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double SharpnessIncrement
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(SharpnessParameterKey), 0d); }
            set { SetIncrement(SharpnessParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasSharpness
        {
            get { return IsAvailable(SharpnessParameterKey); }
            set { SetAvailable(SharpnessParameterKey, value); }
        }
        public bool IsSharpnessEnabled
        {
            get { return IsEnabled(SharpnessParameterKey); }
            set { SetEnabled(SharpnessParameterKey, value); }
        }

        // ShutterCloseDelay
        public double ShutterCloseDelay
        {
            // Uses the same value, range, increment and flag layout as Sharpness, with its own
            // key.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(ShutterCloseDelayParameterKey), 0d); }
            set { SetValue(ShutterCloseDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MinShutterCloseDelay
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(ShutterCloseDelayParameterKey), 0d); }
            set { SetMinimum(ShutterCloseDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MaxShutterCloseDelay
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(ShutterCloseDelayParameterKey), 0d); }
            set { SetMaximum(ShutterCloseDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double ShutterCloseDelayIncrement
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(ShutterCloseDelayParameterKey), 0d); }
            set { SetIncrement(ShutterCloseDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasShutterCloseDelay
        {
            get { return IsAvailable(ShutterCloseDelayParameterKey); }
            set { SetAvailable(ShutterCloseDelayParameterKey, value); }
        }
        public bool IsShutterCloseDelayEnabled
        {
            get { return IsEnabled(ShutterCloseDelayParameterKey); }
            set { SetEnabled(ShutterCloseDelayParameterKey, value); }
        }

        // ShutterMode
        public int ShutterMode
        {
            // Choice settings store the selected entry as an integer string, and the candidates
            // come separately from ShutterModeItems. Nothing in this class checks that the stored
            // number matches one of the items.
            get { return PropertyConverter.GetInt32FromString(Value(ShutterModeParameterKey), 0); }
            set { SetValue(ShutterModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasShutterMode
        {
            get { return IsAvailable(ShutterModeParameterKey); }
            set { SetAvailable(ShutterModeParameterKey, value); }
        }
        public bool IsShutterModeEnabled
        {
            get { return IsEnabled(ShutterModeParameterKey); }
            set { SetEnabled(ShutterModeParameterKey, value); }
        }
        public CameraItemCollection ShutterModeItems
        {
            // The item list is a further slot under the same key as the selected value, read and
            // written as a CameraItemCollection.
            get { return ListItems(ShutterModeParameterKey); }
            set { SetListItems(ShutterModeParameterKey, value); }
        }

        // ShutterOpenDelay
        public double ShutterOpenDelay
        {
            // Same layout as ShutterCloseDelay: a double value with its own Min, Max and
            // Increment, each falling back to 0.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(ShutterOpenDelayParameterKey), 0d); }
            set { SetValue(ShutterOpenDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MinShutterOpenDelay
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(ShutterOpenDelayParameterKey), 0d); }
            set { SetMinimum(ShutterOpenDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MaxShutterOpenDelay
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(ShutterOpenDelayParameterKey), 0d); }
            set { SetMaximum(ShutterOpenDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double ShutterOpenDelayIncrement
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(ShutterOpenDelayParameterKey), 0d); }
            set { SetIncrement(ShutterOpenDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasShutterOpenDelay
        {
            get { return IsAvailable(ShutterOpenDelayParameterKey); }
            set { SetAvailable(ShutterOpenDelayParameterKey, value); }
        }
        public bool IsShutterOpenDelayEnabled
        {
            get { return IsEnabled(ShutterOpenDelayParameterKey); }
            set { SetEnabled(ShutterOpenDelayParameterKey, value); }
        }

        // ShutterTime
        public int ShutterTime
        {
            // ShutterTime is an integer picked from ShutterTimeItems instead of a numeric range
            // like the delays, so it has no Min, Max or Increment properties.
            get { return PropertyConverter.GetInt32FromString(Value(ShutterTimeParameterKey), 0); }
            set { SetValue(ShutterTimeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasShutterTime
        {
            get { return IsAvailable(ShutterTimeParameterKey); }
            set { SetAvailable(ShutterTimeParameterKey, value); }
        }
        public bool IsShutterTimeEnabled
        {
            get { return IsEnabled(ShutterTimeParameterKey); }
            set { SetEnabled(ShutterTimeParameterKey, value); }
        }
        public CameraItemCollection ShutterTimeItems
        {
            get { return ListItems(ShutterTimeParameterKey); }
            set { SetListItems(ShutterTimeParameterKey, value); }
        }

        // SnapMode
        public int SnapMode
        {
            // Same integer-plus-items pattern as ShutterMode, with 0 as the fallback.
            get { return PropertyConverter.GetInt32FromString(Value(SnapModeParameterKey), 0); }
            set { SetValue(SnapModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasSnapMode
        {
            get { return IsAvailable(SnapModeParameterKey); }
            set { SetAvailable(SnapModeParameterKey, value); }
        }
        public bool IsSnapModeEnabled
        {
            get { return IsEnabled(SnapModeParameterKey); }
            set { SetEnabled(SnapModeParameterKey, value); }
        }
        public CameraItemCollection SnapModeItems
        {
            get { return ListItems(SnapModeParameterKey); }
            set { SetListItems(SnapModeParameterKey, value); }
        }

        // SnapProcessingGraph
        public string SnapProcessingGraph
        {
            // The stored string is returned as is, with no conversion or fallback, so an unset key
            // yields whatever Value returns for it.
            get { return Value(SnapProcessingGraphParameterKey); }
            set { SetValue(SnapProcessingGraphParameterKey, value); }
        }

        /// <summary>
        /// Only availability is kept for this setting; it has no enabled flag.
        /// </summary>
        public bool HasSnapProcessingGraph
        {
            get { return IsAvailable(SnapProcessingGraphParameterKey); }
            set { SetAvailable(SnapProcessingGraphParameterKey, value); }
        }
        // SnapShutter
        public bool   SnapShutter
        {
            // Boolean value with false as the fallback, plus availability and enabled flags, like
            // ShadingUseBias.
            get { return PropertyConverter.GetBooleanFromString(Value(SnapShutterParameterKey),false); }
            set { SetValue(SnapShutterParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }
        public bool HasSnapShutter
        {
            get { return IsAvailable(SnapShutterParameterKey); }
            set { SetAvailable(SnapShutterParameterKey, value); }
        }
        public bool IsSnapShutterEnabled
        {
            get { return IsEnabled(SnapShutterParameterKey); }
            set { SetEnabled(SnapShutterParameterKey, value); }
        }

        // TargetTemperature
        public double TargetTemperature
        {
            // TargetTemperature has a full range (Min, Max, Increment) and Temperature below has
            // only a value and flags. The two use different keys, so writing one never changes the
            // other.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(TargetTemperatureParameterKey), 0d); }
            set { SetValue(TargetTemperatureParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MinTargetTemperature
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(TargetTemperatureParameterKey), 0d); }
            set { SetMinimum(TargetTemperatureParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MaxTargetTemperature
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(TargetTemperatureParameterKey), 0d); }
            set { SetMaximum(TargetTemperatureParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double TargetTemperatureIncrement
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(TargetTemperatureParameterKey), 0d); }
            set { SetIncrement(TargetTemperatureParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasTargetTemperature
        {
            get { return IsAvailable(TargetTemperatureParameterKey); }
            set { SetAvailable(TargetTemperatureParameterKey, value); }
        }
        public bool IsTargetTemperatureEnabled
        {
            get { return IsEnabled(TargetTemperatureParameterKey); }
            set { SetEnabled(TargetTemperatureParameterKey, value); }
        }

        // Temperature
        public double Temperature
        {
            // Read and written with the same invariant double conversion as TargetTemperature,
            // falling back to 0.
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(TemperatureParameterKey), 0d); }
            set { SetValue(TemperatureParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasTemperature
        {
            get { return IsAvailable(TemperatureParameterKey); }
            set { SetAvailable(TemperatureParameterKey, value); }
        }
        public bool IsTemperatureEnabled
        {
            get { return IsEnabled(TemperatureParameterKey); }
            set { SetEnabled(TemperatureParameterKey, value); }
        }
        // TemperatureState
        public string TemperatureState
        {
            // Free text with no conversion, so any string the store holds is passed through
            // unchanged.
            get { return Value(TemperatureStateParameterKey); }
            set { SetValue(TemperatureStateParameterKey, value); }
        }
        public bool HasTemperatureState
        {
            get { return IsAvailable(TemperatureStateParameterKey); }
            set { SetAvailable(TemperatureStateParameterKey, value); }
        }
        public bool IsTemperatureStateEnabled
        {
            get { return IsEnabled(TemperatureStateParameterKey); }
            set { SetEnabled(TemperatureStateParameterKey, value); }
        }

        // TopLockEnabled
        public bool TopLockEnabled
        {
            // TopLockEnabled is an ordinary boolean value under its own key, not the enabled flag
            // of TopLock. TopLock itself has no Has or Is…Enabled properties.
            get { return PropertyConverter.GetBooleanFromString(Value(TopLockEnabledParameterKey), false); }
            set { SetValue(TopLockEnabledParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }
        // TopLock
        public int TopLock
        {
            // TopLock and its range are integers parsed by GetInt32FromString, unlike the double
            // ranges above. Each passes 0 as its fallback.
            get { return PropertyConverter.GetInt32FromString(Value(TopLockParameterKey), 0); }
            set { SetValue(TopLockParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public int MinTopLock
        {
            get { return PropertyConverter.GetInt32FromString(Minimum(TopLockParameterKey), 0); }
            set { SetMinimum(TopLockParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public int MaxTopLock
        {
            get { return PropertyConverter.GetInt32FromString(Maximum(TopLockParameterKey), 0); }
            set { SetMaximum(TopLockParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        // Trigger
        public bool Trigger
        {
            // Trigger is an on/off value, and the kind of triggering is the separate integer
            // TriggerMode chosen from TriggerModeItems.
            get { return PropertyConverter.GetBooleanFromString(Value(TriggerParameterKey), false); }
            set { SetValue(TriggerParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }
        public bool HasTrigger
        {
            get { return IsAvailable(TriggerParameterKey); }
            set { SetAvailable(TriggerParameterKey, value); }
        }
        public bool IsTriggerEnabled
        {
            get { return IsEnabled(TriggerParameterKey); }
            set { SetEnabled(TriggerParameterKey, value); }
        }

        // TriggerMode
        public int TriggerMode
        {
            get { return PropertyConverter.GetInt32FromString(Value(TriggerModeParameterKey), 0); }
            set { SetValue(TriggerModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasTriggerMode
        {
            get { return IsAvailable(TriggerModeParameterKey); }
            set { SetAvailable(TriggerModeParameterKey, value); }
        }
        public bool IsTriggerModeEnabled
        {
            get { return IsEnabled(TriggerModeParameterKey); }
            set { SetEnabled(TriggerModeParameterKey, value); }
        }
        public CameraItemCollection TriggerModeItems
        {
            get { return ListItems(TriggerModeParameterKey); }
            set { SetListItems(TriggerModeParameterKey, value); }
        }

        // UnsharpMask
        public bool HasUnsharpMask
        {
            get { return IsAvailable(UnsharpMaskParameterKey); }
            // Setting availability also sets it for UnsharpMaskStateParameterKey, so the state
            // text is offered together with the mask. The getter reads only the mask key, so the
            // two flags can differ if the state key is changed elsewhere.
            set { SetAvailable(UnsharpMaskParameterKey, value); SetAvailable(UnsharpMaskStateParameterKey, value); }
        }
        public bool IsUnsharpMaskEnabled
        {
            // The enabled flag applies only to UnsharpMaskParameterKey; the state key's enabled
            // flag is not touched here.
            get { return IsEnabled(UnsharpMaskParameterKey); }
            set { SetEnabled(UnsharpMaskParameterKey, value); }
        }
        public bool UnsharpMask
        {
            get { return PropertyConverter.GetBooleanFromString(Value(UnsharpMaskParameterKey), false); }
            set { SetValue(UnsharpMaskParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }
        // UnsharpMaskState
        public string UnsharpMaskState
        {
            // UnsharpMaskState has no flag properties of its own. Its availability is set only
            // through HasUnsharpMask.
            get { return Value(UnsharpMaskStateParameterKey); }
            set { SetValue(UnsharpMaskStateParameterKey, value); }
        }

        // ValidBits
        public int ValidBits
        {
            // Falls back to 16 when no usable bit count is stored.
            get { return PropertyConverter.GetInt32FromString(Value(ValidBitsParameterKey), 16); }
            set { SetValue(ValidBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        // ValidPixelMaximum
        public int ValidPixelMaximum
        {
            // 65535 equals 2^16 − 1, consistent with the fallback of 16 for ValidBits. The two
            // values are stored under separate keys, so nothing here keeps them in step when one
            // is set.
            get { return PropertyConverter.GetInt32FromString(Value(ValidPixelMaximumParameterKey), 65535); }
            set { SetValue(ValidPixelMaximumParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }

        // VariBits
        public bool HasVariBits
        {
            // VariBits and VariBitsEnabled have separate keys, each with its own availability
            // flag.
            get { return IsAvailable(VariBitsParameterKey); }
            set { SetAvailable(VariBitsParameterKey, value); }
        }
        public int VariBits
        {
            // Falls back to 16, the same fallback used by ValidBits.
            get { return PropertyConverter.GetInt32FromString(Value(VariBitsParameterKey), 16); }
            set { SetValue(VariBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasVariBitsEnabled
        {
            get { return IsAvailable(VariBitsEnabledParameterKey); }
            set { SetAvailable(VariBitsEnabledParameterKey, value); }
        }
        /// <summary>
        /// This is a stored boolean value, not the IsEnabled flag of VariBitsParameterKey.
        /// </summary>
        public bool VariBitsEnabled
        {
            get { return PropertyConverter.GetBooleanFromString(Value(VariBitsEnabledParameterKey), false); }
            set { SetValue(VariBitsEnabledParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value)); }
        }

        // WhiteBalance
        public CameraWhiteBalanceValues WhiteBalance
        {
            // Parsing and formatting are done by CameraWhiteBalanceValues. The setter stores
            // value.ToString() and the getter passes the raw stored string to Parse, so those two
            // methods must round-trip. This getter substitutes nothing for an empty value.
            get { return CameraWhiteBalanceValues.Parse(Value(WhiteBalanceParameterKey)); }
            set { SetValue(WhiteBalanceParameterKey, value.ToString()); }
        }
        public CameraWhiteBalanceValues DefaultWhiteBalance
        {
            get
            {
                // The default lives in the DefaultValue slot of the same key, separate from the
                // current value.
                string defaultWhiteBalance = DefaultValue(WhiteBalanceParameterKey);
                // A null or empty stored default is replaced by CameraWhiteBalanceValues.Default()
                // and is never passed to Parse. WhiteBalance above always goes to Parse.
                return string.IsNullOrEmpty(defaultWhiteBalance) ? CameraWhiteBalanceValues.Default() : CameraWhiteBalanceValues.Parse(defaultWhiteBalance);
            }
            set { SetDefaultValue(WhiteBalanceParameterKey, value.ToString()); }
        }
        public bool HasWhiteBalance
        {
            get { return IsAvailable(WhiteBalanceParameterKey); }
            set { SetAvailable(WhiteBalanceParameterKey, value); }
        }
        public bool IsWhiteBalanceEnabled
        {
            get { return IsEnabled(WhiteBalanceParameterKey); }
            set { SetEnabled(WhiteBalanceParameterKey, value); }
        }
        public CameraWhiteBalanceCalibrations WhiteBalanceCalibrations
        {
            // Each read constructs a new CameraWhiteBalanceCalibrations around the key's list
            // items. Writing stores value.Items back into the same list slot, so calibrations
            // share WhiteBalanceParameterKey with the white balance value.
            get { return new CameraWhiteBalanceCalibrations(ListItems(WhiteBalanceParameterKey)); }
            set { SetListItems(WhiteBalanceParameterKey, value.Items); }
        }

        // WhiteBalanceMeasurementPoint
        public Point WhiteBalanceMeasurementPoint
        {
            // The fallback new Point() is (0, 0). The point is stored as an invariant-culture
            // string, like the doubles.
            get { return PropertyConverter.GetPointFromString(Value(WhiteBalanceMeasurementPointParameterKey), new Point()); }
            set { SetValue(WhiteBalanceMeasurementPointParameterKey, PropertyConverter.GetInvariantStringFromPoint(value)); }
        }

        // WhiteBalanceOffset
        public double WhiteBalanceOffset
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Value(WhiteBalanceOffsetParameterKey), 0d); }
            set { SetValue(WhiteBalanceOffsetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MinWhiteBalanceOffset
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Minimum(WhiteBalanceOffsetParameterKey), 0d); }
            set { SetMinimum(WhiteBalanceOffsetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double MaxWhiteBalanceOffset
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Maximum(WhiteBalanceOffsetParameterKey), 0d); }
            set { SetMaximum(WhiteBalanceOffsetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public double WhiteBalanceOffsetIncrement
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(Increment(WhiteBalanceOffsetParameterKey), 0d); }
            set { SetIncrement(WhiteBalanceOffsetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        /// <summary>
        /// Reads the DefaultValue slot rather than Value, with 0 as the fallback, like
        /// DefaultWhiteBalance does for the white balance itself.
        /// </summary>
        public double DefaultWhiteBalanceOffset
        {
            get { return PropertyConverter.GetDoubleFromInvariantString(DefaultValue(WhiteBalanceOffsetParameterKey), 0d); }
            set { SetDefaultValue(WhiteBalanceOffsetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value)); }
        }
        public bool HasWhiteBalanceOffset
        {
            get { return IsAvailable(WhiteBalanceOffsetParameterKey); }
            set { SetAvailable(WhiteBalanceOffsetParameterKey, value); }
        }
        public bool IsWhiteBalanceOffsetEnabled
        {
            get { return IsEnabled(WhiteBalanceOffsetParameterKey); }
            set { SetEnabled(WhiteBalanceOffsetParameterKey, value); }
        }

        // WhiteBalancePresets
        public int WhiteBalancePreset
        {
            // The singular WhiteBalancePreset reads the plural WhiteBalancePresetsParameterKey, so
            // the selected preset number and the preset list (WhiteBalancePresetsItems) share that
            // key.
            get { return PropertyConverter.GetInt32FromString(Value(WhiteBalancePresetsParameterKey), 0); }
            set { SetValue(WhiteBalancePresetsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value)); }
        }
        public bool HasWhiteBalancePresets
        {
            get { return IsAvailable(WhiteBalancePresetsParameterKey); }
            set { SetAvailable(WhiteBalancePresetsParameterKey, value); }
        }
        public bool IsWhiteBalancePresetsEnabled
        {
            get { return IsEnabled(WhiteBalancePresetsParameterKey); }
            set { SetEnabled(WhiteBalancePresetsParameterKey, value); }
        }
        public CameraItemCollection WhiteBalancePresetsItems
        {
            get { return ListItems(WhiteBalancePresetsParameterKey); }
            set { SetListItems(WhiteBalancePresetsParameterKey, value); }
        }

        /// <summary>
        /// A single logger shared by all instances, created once when the type is initialized.
        /// </summary>
        static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(CameraParameterCollection));
        /// <summary>
        /// Color mode numbers are 0 for black-and-white and 1 for RGB. Because they are static
        /// readonly rather than const, they are read at run time and cannot be used as switch case
        /// labels.
        /// </summary>
        public static readonly int BWColorMode = 0;
        public static readonly int RGBColorMode = 1;

        // Section names
        public static string AcquireSectionKey()
        {
           // Each section title is looked up by its resource key, with the English text passed as
           // the fallback argument. Despite the …Key names, these methods return display text.
           return Localizer.Instance.GetString("CameraControl_Acquire", "Acquire");
        }
        public static string EMGainSectionKey()
        {
            return Localizer.Instance.GetString("CameraControl_EMGain", "EM Gain");
        }
        public static string ModeSectionKey()
        {
            return Localizer.Instance.GetString("CameraControl_Mode", "Mode");
        }
        public static string PostProcessingSectionKey()
        {
            return Localizer.Instance.GetString("CameraControl_PostProcessing", "Post Processing");
        }
        public static string TemperatureSectionKey()
        {
            // Here the fallback argument is TemperatureParameterKey itself rather than a literal,
            // so the fallback title is whatever text that key constant holds.
            return Localizer.Instance.GetString("CameraControl_Temperature", CameraParameterCollection.TemperatureParameterKey);
        }
    }
}
