/*
 * Gives typed, per-setting access to camera parameters that live as strings in the shared store of
 * the ParameterCollectionSlim base, each addressed by a parameter key. A getter fetches one slot
 * of a key (Value, Minimum, Maximum, Increment or DefaultValue), converts it with
 * PropertyConverter and passes a per-setting fallback. A setter converts the typed value back to a
 * string and writes the same slot. Has... and Is...Enabled properties read and write the key's
 * availability and enabled flags, and ...Items properties read and write the list of choices
 * stored under the same key as the value. A few setters change two keys at once, and some setters
 * clamp or drop input before it reaches the store.
 */
namespace Zenlelio.Micro.Cameras
{
    using Micro.Devices;
    using System;
    using System.Windows;
    using Utilities;
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {
        #region Contrast

        /// <summary>
        /// Reads and writes the maximum slot of the contrast key, not its value, passing 0 as the
        /// fallback to the converter when the stored maximum cannot be turned into a number.
        /// </summary>
        public double MaxContrast
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(ContrastParameterKey), 0);
            }
            set
            {
                SetMaximum(ContrastParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Step size for the contrast control, kept in the Increment slot of the same key as
        /// MaxContrast, so the two share one availability and enabled state.
        /// </summary>
        public double ContrastIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(ContrastParameterKey), 0);
            }
            set
            {
                SetIncrement(ContrastParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Availability and enablement are separate flags on one key: a setting can be available
        /// but disabled, and each flag is written without touching the other.
        /// </summary>
        public bool HasContrast
        {
            get
            {
                return IsAvailable(ContrastParameterKey);
            }
            set
            {
                SetAvailable(ContrastParameterKey, value);
            }
        }

        public bool IsContrastEnabled
        {
            get
            {
                return IsEnabled(ContrastParameterKey);
            }
            set
            {
                SetEnabled(ContrastParameterKey, value);
            }
        }
        #endregion

        #region Defect Pixel Correction

        /// <summary>
        /// Boolean settings are parsed with GetBooleanFromString but written with
        /// GetInvariantStringFromBoolean; a stored string that does not parse falls back to false
        /// here.
        /// </summary>
        public bool DefectPixelCorrection
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(DefectPixelCorrectionParameterKey), false);
            }
            set
            {
                SetValue(DefectPixelCorrectionParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        public bool HasDefectPixelCorrection
        {
            get
            {
                return IsAvailable(DefectPixelCorrectionParameterKey);
            }
            set
            {
                SetAvailable(DefectPixelCorrectionParameterKey, value);
            }
        }

        public bool IsDefectPixelCorrectionEnabled
        {
            get
            {
                return IsEnabled(DefectPixelCorrectionParameterKey);
            }
            set
            {
                SetEnabled(DefectPixelCorrectionParameterKey, value);
            }
        }

        #endregion

        #region Do Post Processing

        /// <summary>
        /// Availability of post processing is a flag on the same key whose Value slot holds the
        /// DoPostProcessing boolean below.
        /// </summary>
        public bool HasDoPostProcessing
        {
            get
            {
                return IsAvailable(DoPostProcessingParameterKey);
            }
            set
            {
                SetAvailable(DoPostProcessingParameterKey, value);
            }
        }

        /// <summary>
        /// Unlike the other boolean settings in this class, the fallback here is true, so post
        /// processing reads as on whenever the stored value is absent or cannot be parsed.
        /// </summary>
        public bool DoPostProcessing
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(DoPostProcessingParameterKey), true);
            }
            set
            {
                SetValue(DoPostProcessingParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        #endregion

        #region Dual Camera Calibration
        /// <summary>
        /// The calibration flag and its identifier are stored under two different keys; the flag
        /// lives under DualCameraCalibrationParameterKey and the id under
        /// DualCameraCalibrationIdParameterKey.
        /// </summary>
        public bool DualCameraCalibration
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(DualCameraCalibrationParameterKey), false);
            }
            set
            {
                SetValue(DualCameraCalibrationParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        public bool HasDualCameraCalibration
        {
            get
            {
                return IsAvailable(DualCameraCalibrationParameterKey);
            }
            // Setting availability marks both the calibration flag and the calibration id as
            // available or unavailable together, so the two keys never disagree after this setter
            // runs.
            set
            {
                SetAvailable(DualCameraCalibrationParameterKey, value);
                // HasDualCameraCalibrationId has no setter, so in this class the id's availability
                // changes through this line; removing it would leave the id's availability stuck
                // at whatever the store already held.
                SetAvailable(DualCameraCalibrationIdParameterKey, value);
            }
        }

        public bool IsDualCameraCalibrationEnabled
        {
            get
            {
                return IsEnabled(DualCameraCalibrationParameterKey);
            }
            set
            {
                SetEnabled(DualCameraCalibrationParameterKey, value);
            }
        }

        /// <summary>
        /// The identifier is passed through as the raw stored string with no conversion, so
        /// whatever the store holds, including null, comes back unchanged.
        /// </summary>
        public string DualCameraCalibrationId
        {
            get
            {
                return Value(DualCameraCalibrationIdParameterKey);
            }
            set
            {
                SetValue(DualCameraCalibrationIdParameterKey, value);
            }
        }

        /// <summary>
        /// Read-only view of the id's availability, which the HasDualCameraCalibration setter keeps
        /// in step with the calibration flag.
        /// </summary>
        public bool HasDualCameraCalibrationId
        {
            get
            {
                return IsAvailable(DualCameraCalibrationIdParameterKey);
            }
        }
        #endregion

        #region EM Gain
        /// <summary>
        /// The current gain value, parsed as a double with a fallback of 0; MinEMGain, MaxEMGain,
        /// DefaultEMGain and EMGainIncrement read other slots of this same key.
        /// </summary>
        public double EMGain
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(EMGainParameterKey), 0);
            }
            set
            {
                SetValue(EMGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// The lower bound is stored as a string and is not checked against EMGain or MaxEMGain
        /// here, so callers must keep minimum, value and maximum ordered themselves.
        /// </summary>
        public double MinEMGain
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(EMGainParameterKey), 0);
            }
            set
            {
                SetMinimum(EMGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double MaxEMGain
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(EMGainParameterKey), 0);
            }
            set
            {
                SetMaximum(EMGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Reads the DefaultValue slot of the gain key; writing it does not change the current
        /// EMGain value, which lives in the Value slot.
        /// </summary>
        public double DefaultEMGain
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(DefaultValue(EMGainParameterKey), 0);
            }
            set
            {
                SetDefaultValue(EMGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Step size for gain, stored in the Increment slot; a fallback of 0 means an unparsable or
        /// absent increment reads as no step at all.
        /// </summary>
        public double EMGainIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(EMGainParameterKey), 0);
            }
            set
            {
                SetIncrement(EMGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasEMGain
        {
            get
            {
                return IsAvailable(EMGainParameterKey);
            }
            set
            {
                SetAvailable(EMGainParameterKey, value);
            }
        }

        public bool IsEMGainEnabled
        {
            get
            {
                return IsEnabled(EMGainParameterKey);
            }
            set
            {
                SetEnabled(EMGainParameterKey, value);
            }
        }

        /// <summary>
        /// EMGainDirect uses its own key, so its availability and enabled state are managed by
        /// HasEMGainDirect and IsEMGainDirectEnabled further down, not by HasEMGain.
        /// </summary>
        public bool EMGainDirect
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(EMGainDirectParameterKey), false);
            }
            set
            {
                SetValue(EMGainDirectParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        /// <summary>
        /// The mode is an integer kept in the Value slot of the mode key, while EMGainModeItems
        /// holds the list of choices under that same key.
        /// </summary>
        public int EMGainModeListItem
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(EMGainModeParameterKey), 0);
            }
            set
            {
                SetValue(EMGainModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        public bool HasEMGainMode
        {
            get
            {
                return IsAvailable(EMGainModeParameterKey);
            }
            set
            {
                SetAvailable(EMGainModeParameterKey, value);
            }
        }

        public bool IsEMGainModeEnabled
        {
            get
            {
                return IsEnabled(EMGainModeParameterKey);
            }
            set
            {
                SetEnabled(EMGainModeParameterKey, value);
            }
        }

        /// <summary>
        /// Reads and writes the list of choices attached to the mode key; replacing the list leaves
        /// the stored EMGainModeListItem integer as it was.
        /// </summary>
        public CameraItemCollection EMGainModeItems
        {
            get
            {
                return ListItems(EMGainModeParameterKey);
            }
            set
            {
                SetListItems(EMGainModeParameterKey, value);
            }
        }

        /// <summary>
        /// Boolean kept under its own key, with availability and enablement handled by the two
        /// properties that follow.
        /// </summary>
        public bool EMGainProtection
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(EMGainProtectionParameterKey), false);
            }
            set
            {
                SetValue(EMGainProtectionParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        public bool HasEMGainProtection
        {
            get
            {
                return IsAvailable(EMGainProtectionParameterKey);
            }
            set
            {
                SetAvailable(EMGainProtectionParameterKey, value);
            }
        }

        public bool IsEMGainProtectionEnabled
        {
            get
            {
                return IsEnabled(EMGainProtectionParameterKey);
            }
            set
            {
                SetEnabled(EMGainProtectionParameterKey, value);
            }
        }

        public bool HasEMGainDirect
        {
            get
            {
                return IsAvailable(EMGainDirectParameterKey);
            }
            set
            {
                SetAvailable(EMGainDirectParameterKey, value);
            }
        }

        public bool IsEMGainDirectEnabled
        {
            get
            {
                return IsEnabled(EMGainDirectParameterKey);
            }
            set
            {
                SetEnabled(EMGainDirectParameterKey, value);
            }
        }
        #endregion

        #region EM Gain Lock

        /// <summary>
        /// Setting lock availability also sets availability of the lock-gain key, so the lock flag
        /// and its gain value are always shown or hidden together.
        /// </summary>
        public bool HasEMGainLock
        {
            get
            {
                return IsAvailable(EMGainLockParameterKey);
            }
            set
            {
                SetAvailable(EMGainLockParameterKey, value);
                // The lock-gain key has no availability property of its own in this class, so this
                // line is how its availability follows the lock flag.
                SetAvailable(EMGainLockGainParameterKey, value);
            }
        }

        /// <summary>
        /// The lock state is kept separately from the gain it locks to; changing this flag does not
        /// alter EMGainLockGain or EMGain.
        /// </summary>
        public bool EMGainLock
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(EMGainLockParameterKey), false);
            }
            set
            {
                SetValue(EMGainLockParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        /// <summary>
        /// The gain value associated with the lock, parsed with a fallback of 0 from the Value slot
        /// of the lock-gain key, independent of the EMGain value.
        /// </summary>
        public double EMGainLockGain
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(EMGainLockGainParameterKey), 0);
            }
            set
            {
                SetValue(EMGainLockGainParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// A boolean state with its own key, fallback false, and its own availability and enabled
        /// flags below.
        /// </summary>
        public bool EMGainState
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(EMGainStateParameterKey), false);
            }
            set
            {
                SetValue(EMGainStateParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        public bool HasEMGainState
        {
            get
            {
                return IsAvailable(EMGainStateParameterKey);
            }
            set
            {
                SetAvailable(EMGainStateParameterKey, value);
            }
        }

        public bool IsEMGainStateEnabled
        {
            get
            {
                return IsEnabled(EMGainStateParameterKey);
            }
            set
            {
                SetEnabled(EMGainStateParameterKey, value);
            }
        }
        #endregion

        #region Exposure Buffer Size
        /// <summary>
        /// Integer buffer size with fallback 0; this setting has an availability flag but no
        /// enabled flag in this class.
        /// </summary>
        public int ExposureBufferSize
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ExposureBufferSizeParameterKey), 0);
            }
            set
            {
                SetValue(ExposureBufferSizeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }
        public bool HasExposureBufferSize
        {
            get
            {
                return IsAvailable(ExposureBufferSizeParameterKey);
            }
            set
            {
                SetAvailable(ExposureBufferSizeParameterKey, value);
            }
        }
        #endregion

        #region Exposure Delay

        /// <summary>
        /// Single-value view of the delay key; it reads and writes the same string as
        /// ExposureDelays, so writing here replaces any ';'-separated list stored there.
        /// </summary>
        public double ExposureDelay
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(ExposureDelayParameterKey), 0);
            }
            set
            {
                SetValue(ExposureDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// List view of the same delay key: the stored string is split on ';' and each piece is
        /// converted separately with a fallback of 0.
        /// </summary>
        public double[] ExposureDelays
        {
            get
            {
                // Split always returns at least one piece, so a value written through
                // ExposureDelay with no ';' reads back here as a one-element array.
                var values = (Value(ExposureDelayParameterKey) ?? string.Empty).Split(';');
                var result = new double[values.Length];
                int i = 0;
                foreach (var value in values)
                {
                    // A piece that cannot be converted becomes the fallback 0 at its position, so
                    // the array length always equals the number of pieces in the stored string.
                    result[i] = PropertyConverter.GetDoubleFromInvariantString(value, 0);
                    i++;
                }
                return result;
            }
            set
            {
                // Builds the stored string by writing the first element, then a ';' before every
                // later one, so n values give n-1 separators and no trailing ';'; value must not
                // be null because its Length is read directly.
                var strBuilder = new System.Text.StringBuilder();
                if (value.Length > 0)
                {
                    strBuilder.Append(PropertyConverter.GetInvariantStringFromDouble(value[0]));
                    for (int i = 1; i < value.Length; i++)
                    {
                        strBuilder.Append(";");
                        strBuilder.Append(PropertyConverter.GetInvariantStringFromDouble(value[i]));
                    }
                }
                // An empty array leaves the builder empty, so an empty string is written to the
                // Value slot of the delay key.
                SetValue(ExposureDelayParameterKey, strBuilder.ToString());
            }
        }

        /// <summary>
        /// Lower bound for the delay, stored in the Minimum slot and shared by both the single and
        /// the list views of the delay.
        /// </summary>
        public double MinExposureDelay
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(ExposureDelayParameterKey), 0);
            }
            set
            {
                SetMinimum(ExposureDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Upper bound for the delay; nothing here checks each array element against it when
        /// ExposureDelays is set.
        /// </summary>
        public double MaxExposureDelay
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(ExposureDelayParameterKey), 0);
            }
            set
            {
                SetMaximum(ExposureDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double ExposureDelayIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(ExposureDelayParameterKey), 0);
            }
            set
            {
                SetIncrement(ExposureDelayParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasExposureDelay
        {
            get
            {
                return IsAvailable(ExposureDelayParameterKey);
            }
            set
            {
                SetAvailable(ExposureDelayParameterKey, value);
            }
        }

        public bool IsExposureDelayEnabled
        {
            get
            {
                return IsEnabled(ExposureDelayParameterKey);
            }
            set
            {
                SetEnabled(ExposureDelayParameterKey, value);
            }
        }
        #endregion

        #region Exposure Mode

        /// <summary>
        /// Integer mode kept in the Value slot, with the available choices stored under the same
        /// key in ExposureModeItems.
        /// </summary>
        public int ExposureMode
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ExposureModeParameterKey), 0);
            }
            set
            {
                SetValue(ExposureModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        public bool HasExposureMode
        {
            get
            {
                return IsAvailable(ExposureModeParameterKey);
            }
            set
            {
                SetAvailable(ExposureModeParameterKey, value);
            }
        }

        public bool IsExposureModeEnabled
        {
            get
            {
                return IsEnabled(ExposureModeParameterKey);
            }
            set
            {
                SetEnabled(ExposureModeParameterKey, value);
            }
        }

        /// <summary>
        /// List of exposure mode choices under the same key as ExposureMode; setting it does not
        /// change the stored mode integer.
        /// </summary>
        public CameraItemCollection ExposureModeItems
        {
            get
            {
                return ListItems(ExposureModeParameterKey);
            }
            set
            {
                SetListItems(ExposureModeParameterKey, value);
            }
        }
        #endregion

        #region Exposure Time

        /// <summary>
        /// Single-value view of the exposure time key; it shares its stored string with
        /// ExposureTimes, just as ExposureDelay shares with ExposureDelays.
        /// </summary>
        public double ExposureTime
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(ExposureTimeParameterKey), 0);
            }
            set
            {
                SetValue(ExposureTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Splits the stored time string on ';' and converts each piece with a fallback of 0, so a
        /// value written by ExposureTime reads back as a one-element array.
        /// </summary>
        public double[] ExposureTimes
        {
            get
            {
                var values = (Value(ExposureTimeParameterKey) ?? string.Empty).Split(';');
                var result = new double[values.Length];
                int i = 0;
                foreach (var value in values)
                {
                    result[i] = PropertyConverter.GetDoubleFromInvariantString(value, 0);
                    i++;
                }
                return result;
            }
            set
            {
                // Joins the times with ';' between elements and none after the last; two times
                // produce one separator, and an empty array stores an empty string.
                var strBuilder = new System.Text.StringBuilder();
                if (value.Length > 0)
                {
                    strBuilder.Append(PropertyConverter.GetInvariantStringFromDouble(value[0]));
                    for (int i = 1; i < value.Length; i++)
                    {
                        strBuilder.Append(";");
                        strBuilder.Append(PropertyConverter.GetInvariantStringFromDouble(value[i]));
                    }
                }
                SetValue(ExposureTimeParameterKey, strBuilder.ToString());
            }
        }

        /// <summary>
        /// Lower bound for exposure time, read from the Minimum slot with a fallback of 0 when
        /// absent or unparsable.
        /// </summary>
        public double MinExposureTime
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(ExposureTimeParameterKey), 0);
            }
            set
            {
                SetMinimum(ExposureTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double MaxExposureTime
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(ExposureTimeParameterKey), 0);
            }
            set
            {
                SetMaximum(ExposureTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Step size for manual exposure time, kept in the Increment slot of the exposure time key.
        /// </summary>
        public double ExposureTimeIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(ExposureTimeParameterKey), 0);
            }
            set
            {
                SetIncrement(ExposureTimeParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Unlike ExposureTimeIncrement, this step lives in the Value slot of a separate key, so it
        /// has its own availability flag and no range.
        /// </summary>
        public double AutoExposureTimeIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(AutoExposureTimeIncrementParameterKey), 0);
            }
            set
            {
                SetValue(AutoExposureTimeIncrementParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasAutoExposureTimeIncrement
        {
            get
            {
                return IsAvailable(AutoExposureTimeIncrementParameterKey);
            }
            set
            {
                SetAvailable(AutoExposureTimeIncrementParameterKey, value);
            }
        }

        public bool HasExposureTime
        {
            get
            {
                return IsAvailable(ExposureTimeParameterKey);
            }
            set
            {
                SetAvailable(ExposureTimeParameterKey, value);
            }
        }

        public bool IsExposureTimeEnabled
        {
            get
            {
                return IsEnabled(ExposureTimeParameterKey);
            }
            set
            {
                SetEnabled(ExposureTimeParameterKey, value);
            }
        }
        #endregion

        #region Extra Live Shutter

        /// <summary>
        /// The Extra... settings address the store by string literals rather than ParameterKey
        /// constants, so each literal must match the key used wherever the store is filled.
        /// </summary>
        public bool ExtraLiveShutter
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value("ExtraLiveShutter"), false);
            }
            set
            {
                SetValue("ExtraLiveShutter", PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        /// <summary>
        /// Availability of the extra live shutter, read and written under the same literal key as
        /// its value.
        /// </summary>
        public bool HasExtraLiveShutter
        {
            get
            {
                return IsAvailable("ExtraLiveShutter");
            }
            set
            {
                SetAvailable("ExtraLiveShutter", value);
            }
        }

        public bool IsExtraLiveShutterEnabled
        {
            get
            {
                return IsEnabled("ExtraLiveShutter");
            }
            set
            {
                SetEnabled("ExtraLiveShutter", value);
            }
        }
        #endregion

        #region Extra Shutter Mode

        /// <summary>
        /// Integer mode under a literal key; its choices are stored under the same key in
        /// ExtraShutterModeItems.
        /// </summary>
        public int ExtraShutterMode
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value("ExtraShutterMode"), 0);
            }
            set
            {
                SetValue("ExtraShutterMode", PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        public bool HasExtraShutterMode
        {
            get
            {
                return IsAvailable("ExtraShutterMode");
            }
            set
            {
                SetAvailable("ExtraShutterMode", value);
            }
        }

        public bool IsExtraShutterModeEnabled
        {
            get
            {
                return IsEnabled("ExtraShutterMode");
            }
            set
            {
                SetEnabled("ExtraShutterMode", value);
            }
        }

        /// <summary>
        /// Choice list for the extra shutter mode; it uses the same literal key as
        /// ExtraShutterMode, so renaming one literal without the other splits them onto different
        /// entries.
        /// </summary>
        public CameraItemCollection ExtraShutterModeItems
        {
            get
            {
                return ListItems("ExtraShutterMode");
            }
            set
            {
                SetListItems("ExtraShutterMode", value);
            }
        }
        #endregion

        #region Extra Snap Shutter

        /// <summary>
        /// Boolean under a literal key with fallback false, paired with the availability and
        /// enabled flags below.
        /// </summary>
        public bool ExtraSnapShutter
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value("ExtraSnapShutter"), false);
            }
            set
            {
                SetValue("ExtraSnapShutter", PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }

        public bool HasExtraSnapShutter
        {
            get
            {
                return IsAvailable("ExtraSnapShutter");
            }
            set
            {
                SetAvailable("ExtraSnapShutter", value);
            }
        }

        public bool IsExtraSnapShutterEnabled
        {
            get
            {
                return IsEnabled("ExtraSnapShutter");
            }
            set
            {
                SetEnabled("ExtraSnapShutter", value);
            }
        }
        #endregion

        #region Fan Mode
        /// <summary>
        /// Integer fan mode with a fallback of 0; its choice list is kept under the same key in
        /// FanModeItems.
        /// </summary>
        public int FanMode
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(FanModeParameterKey), 0);
            }
            set
            {
                SetValue(FanModeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        public CameraItemCollection FanModeItems
        {
            get
            {
                return ListItems(FanModeParameterKey);
            }
            set
            {
                SetListItems(FanModeParameterKey, value);
            }
        }

        public bool HasFanMode
        {
            get
            {
                return IsAvailable(FanModeParameterKey);
            }
            set
            {
                SetAvailable(FanModeParameterKey, value);
            }
        }

        public bool IsFanModeEnabled
        {
            get
            {
                return IsEnabled(FanModeParameterKey);
            }
            set
            {
                SetEnabled(FanModeParameterKey, value);
            }
        }
        #endregion

        #region Frame

        /// <summary>
        /// The frame region, with a fallback rectangle at the origin that is 10000 wide and 10000
        /// high when the stored string does not convert.
        /// </summary>
        public Rect Frame
        {
            get
            {
                return PropertyConverter.GetRectFromString(Value(FrameParameterKey), new Rect(0, 0, 10000, 10000));
            }
            set
            {
                SetValue(FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value));
            }
        }

        /// <summary>
        /// Get/Set list of predefined ROIs.
        /// </summary>
        public CameraItemCollection PredefinedFrameItems
        {
            // The predefined regions are stored as the list items of the frame key, beside the
            // current Frame value in the Value slot.
            get
            {
                return ListItems(FrameParameterKey);
            }
            set
            {
                SetListItems(FrameParameterKey, value);
            }
        }

        /// <summary>
        /// The largest allowed frame, with a fallback of new Rect(), which has zero width and
        /// height, unlike Frame's 10000 by 10000 fallback.
        /// </summary>
        public Rect MaxFrame
        {
            get
            {
                return PropertyConverter.GetRectFromString(Maximum(FrameParameterKey), new Rect());
            }
            set
            {
                // Writing the maximum does not clip the current Frame, so a stored Frame may lie
                // outside MaxFrame until a caller resets it.
                SetMaximum(FrameParameterKey, PropertyConverter.GetInvariantStringFromRect(value));
            }
        }

        public bool HasFrame
        {
            get
            {
                return IsAvailable(FrameParameterKey);
            }
            set
            {
                SetAvailable(FrameParameterKey, value);
            }
        }

        public bool IsFrameEnabled
        {
            get
            {
                return IsEnabled(FrameParameterKey);
            }
            set
            {
                SetEnabled(FrameParameterKey, value);
            }
        }
        #endregion

        #region Frame Rate

        /// <summary>
        /// Frame rate as a double with a fallback of 0; this setting has an availability flag but
        /// no enabled flag in this class.
        /// </summary>
        public double FrameRate
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(FrameRateParameterKey), 0);
            }
            set
            {
                SetValue(FrameRateParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasFrameRate
        {
            get
            {
                return IsAvailable(FrameRateParameterKey);
            }
            set
            {
                SetAvailable(FrameRateParameterKey, value);
            }
        }

        /// <summary>
        /// The target rate is kept under its own key, so it can be set and made available apart
        /// from the FrameRate value.
        /// </summary>
        public double FrameRateTarget {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(FrameRateTargetParameterKey), 0);
            }
            set
            {
                SetValue(FrameRateTargetParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasFrameRateTarget
        {
            get
            {
                return IsAvailable(FrameRateTargetParameterKey);
            }
            set
            {
                SetAvailable(FrameRateTargetParameterKey, value);
            }
        }
        #endregion

        #region Gamma

        /// <summary>
        /// Gamma value in the Value slot of the gamma key, with range and step in the Minimum,
        /// Maximum and Increment slots below.
        /// </summary>
        public double Gamma
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(GammaParameterKey), 0);
            }
            set
            {
                SetValue(GammaParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        /// <summary>
        /// Minimum gamma, written without any check against Gamma or MaxGamma.
        /// </summary>
        public double MinGamma
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(GammaParameterKey), 0);
            }
            set
            {
                SetMinimum(GammaParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double MaxGamma
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(GammaParameterKey), 0);
            }
            set
            {
                SetMaximum(GammaParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double GammaIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(GammaParameterKey), 0);
            }
            set
            {
                SetIncrement(GammaParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasGamma
        {
            get
            {
                return IsAvailable(GammaParameterKey);
            }
            set
            {
                SetAvailable(GammaParameterKey, value);
            }
        }

        public bool IsGammaEnabled
        {
            get
            {
                return IsEnabled(GammaParameterKey);
            }
            set
            {
                SetEnabled(GammaParameterKey, value);
            }
        }
        #endregion

        #region HDR Bits

        /// <summary>
        /// HDR bit count stored as an integer string, with a fallback of 0 when the stored string
        /// is absent or unparsable.
        /// </summary>
        public int HDRBits
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(HDRBitsParameterKey), 0);
            }
            set
            {
                // do not allow negative HDR Bits
                if (value < 0)
                    value = 0;

                // After the clamp, any negative input is written as 0; for example, setting -3
                // stores the same string as setting 0.
                SetValue(HDRBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Minimum HDR bits read as an integer with fallback 0; the setter clamps negative input to
        /// 0 before storing.
        /// </summary>
        public int MinHDRBits
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Minimum(HDRBitsParameterKey), 0);
            }
            set
            {
                // do not allow negative HDR Bits
                if (value < 0)
                    value = 0;

                // No check against MaxHDRBits is made here, so a minimum above the maximum can be
                // stored.
                SetMinimum(HDRBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Maximum HDR bits, with the same clamp, so -1 is stored as 0.
        /// </summary>
        public int MaxHDRBits
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Maximum(HDRBitsParameterKey), 0);
            }
            set
            {
                // do not allow negative HDR Bits
                if (value < 0)
                    value = 0;

                SetMaximum(HDRBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// Step size for HDR bits, clamped to 0 on negative input; a stored step of 0 means no step
        /// at all.
        /// </summary>
        public int HDRBitsIncrement
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Increment(HDRBitsParameterKey), 0);
            }
            set
            {
                // do not allow negative HDR Bits
                if (value < 0)
                    value = 0;

                SetIncrement(HDRBitsParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        public bool HasHDRBits
        {
            get
            {
                return IsAvailable(HDRBitsParameterKey);
            }
            set
            {
                SetAvailable(HDRBitsParameterKey, value);
            }
        }

        public bool IsHDRBitsEnabled
        {
            get
            {
                return IsEnabled(HDRBitsParameterKey);
            }
            set
            {
                SetEnabled(HDRBitsParameterKey, value);
            }
        }
        #endregion

        #region High Dynamic

        /// <summary>
        /// Boolean with fallback false; in this class the key has no availability or enabled
        /// property.
        /// </summary>
        public bool HighDynamic
        {
            get
            {
                return PropertyConverter.GetBooleanFromString(Value(HighDynamicParameterKey), false);
            }
            set
            {
                SetValue(HighDynamicParameterKey, PropertyConverter.GetInvariantStringFromBoolean(value));
            }
        }
        #endregion

        #region Hue

        /// <summary>
        /// Hue value in the Value slot, with its range and step in the Minimum, Maximum and
        /// Increment slots below.
        /// </summary>
        public double Hue
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Value(HueParameterKey), 0);
            }
            set
            {
                SetValue(HueParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double MinHue
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Minimum(HueParameterKey), 0);
            }
            set
            {
                SetMinimum(HueParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double MaxHue
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Maximum(HueParameterKey), 0);
            }
            set
            {
                SetMaximum(HueParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public double HueIncrement
        {
            get
            {
                return PropertyConverter.GetDoubleFromInvariantString(Increment(HueParameterKey), 0);
            }
            set
            {
                SetIncrement(HueParameterKey, PropertyConverter.GetInvariantStringFromDouble(value));
            }
        }

        public bool HasHue
        {
            get
            {
                return IsAvailable(HueParameterKey);
            }
            set
            {
                SetAvailable(HueParameterKey, value);
            }
        }

        public bool IsHueEnabled
        {
            get
            {
                return IsEnabled(HueParameterKey);
            }
            set
            {
                SetEnabled(HueParameterKey, value);
            }
        }
        #endregion

        #region ICC Profiles

        /// <summary>
        /// The selected profile is an integer in the Value slot, with the profile choices kept
        /// under the same key in ICCProfilesItems.
        /// </summary>
        public int ICCProfile
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ICCProfileParameterKey), 0);
            }
            set
            {
                SetValue(ICCProfileParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }

        /// <summary>
        /// The availability and enabled properties use the plural name, but they act on the same
        /// single key as ICCProfile.
        /// </summary>
        public bool HasICCProfiles
        {
            get
            {
                return IsAvailable(ICCProfileParameterKey);
            }
            set
            {
                SetAvailable(ICCProfileParameterKey, value);
            }
        }

        public bool IsICCProfilesEnabled
        {
            get
            {
                return IsEnabled(ICCProfileParameterKey);
            }
            set
            {
                SetEnabled(ICCProfileParameterKey, value);
            }
        }
        /// <summary>
        /// List of profile choices under the same key as the ICCProfile integer; replacing the list
        /// leaves the stored selection as it was.
        /// </summary>
        public CameraItemCollection ICCProfilesItems
        {
            get
            {
                return ListItems(ICCProfileParameterKey);
            }
            set
            {
                SetListItems(ICCProfileParameterKey, value);
            }
        }
        #endregion

        #region ImageByteSize

        /// <summary>
        /// Image size in bytes held as an Int32 string with a fallback of 0, so any value must fit
        /// in the Int32 range when stored.
        /// </summary>
        public int ImageByteSize
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ImageByteSizeParameterKey), 0);
            }
            set
            {
                SetValue(ImageByteSizeParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }
        #endregion

        #region ImageCount

        /// <summary>
        /// Number of images to take, with a fallback of 1 rather than 0, so an absent or unparsable
        /// count reads as a single image.
        /// </summary>
        public int ImageCount
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ImageCountParameterKey), 1);
            }
            set
            {
                // Zero and negative counts are silently ignored, so the stored count stays at its
                // last positive value; for example, setting 0 after 5 still reads back as 5.
                if (value > 0)
                {
                    SetValue(ImageCountParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
                }
            }
        }

        public bool HasImageCount
        {
            get
            {
                return IsAvailable(ImageCountParameterKey);
            }
            set
            {
                SetAvailable(ImageCountParameterKey, value);
            }
        }

        public bool IsImageCountEnabled
        {
            get
            {
                return IsEnabled(ImageCountParameterKey);
            }
            set
            {
                SetEnabled(ImageCountParameterKey, value);
            }
        }
        #endregion

        #region ImageDeliveryBufferCount

        /// <summary>
        /// Buffer count stored as an integer string with a fallback of 0; the setter writes any
        /// value, including zero or negative numbers, without a check.
        /// </summary>
        public int ImageDeliveryBufferCount
        {
            get
            {
                return PropertyConverter.GetInt32FromString(Value(ImageDeliveryBufferCountParameterKey), 0);
            }
            set
            {
                SetValue(ImageDeliveryBufferCountParameterKey, PropertyConverter.GetInvariantStringFromInt32(value));
            }
        }
        #endregion

        #region ImageOrientation

        /// <summary>
        /// Orientation is stored as the enum's string form and parsed back with Unknown as the
        /// fallback, so a stored name that does not match any member reads as Unknown.
        /// </summary>
        public CyriTix.ImageOrientation ImageOrientation
        {
            get
            {
                return PropertyConverter.GetEnumFromString<CyriTix.ImageOrientation>(Value(ImageOrientationParameterKey), CyriTix.ImageOrientation.Unknown);
            }
            set
            {
                SetValue(ImageOrientationParameterKey, PropertyConverter.GetInvariantStringFromEnum<CyriTix.ImageOrientation>(value));
            }
        }
        #endregion
    }
}
