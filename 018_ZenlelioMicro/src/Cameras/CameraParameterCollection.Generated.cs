/*
 * Each property gives a typed view of one string-keyed slot in the ParameterCollectionSlim base. A
 * getter fetches the slot's text through Value, Minimum, Maximum, Increment or DefaultValue. It
 * then turns that text into a Double, Int32, Boolean, Size, Rect, enum or String with
 * PropertyConverter, handing it a per-property fallback. A setter does the reverse: it converts
 * the value to invariant text and stores it through the matching Set method. One key constant
 * carries several facets of a setting at once: its value, bounds, step, default, availability
 * flag, enabled flag and, for lists, its choice collection. The availability and enabled flags,
 * and the list collections, pass straight through the base without conversion, while a few setters
 * also clear the dirty mark or switch the enabled flag.
 */
namespace Zenlelio.Micro.Cameras
{
    using Zenlelio.Micro.Utilities;
    using CyriTix;
    using Zenlelio.Micro.Devices;
    using System.Windows;
    using System;
    public partial class CameraParameterCollection : ParameterCollectionSlim
    {
    /// <summary>
    /// Upper bound for analog gain, held as the Maximum facet of AnalogGainParameterKey rather than
    /// under a key of its own. Reads pass 0 to the converter as the fallback.
    /// </summary>
    public Double MaxAnalogGain
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.AnalogGainParameterKey), 0);
      }
      set
      {
        // The double goes through GetInvariantStringFromDouble, the counterpart of the
        // GetDoubleFromInvariantString call in the getter. Text written here is therefore meant to
        // be parsed back by that same pair, whatever the current culture.
        SetMaximum(
           CameraParameterCollection.AnalogGainParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// Step size for analog gain, stored as the Increment facet of the same key as the bound. It
    /// uses the same double conversion and the same 0 fallback as MaxAnalogGain.
    /// </summary>
    public Double AnalogGainIncrement
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Increment(CameraParameterCollection.AnalogGainParameterKey), 0);
      }
      set
      {
        SetIncrement(
           CameraParameterCollection.AnalogGainParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// Availability and the enabled state below are two separate flags on AnalogGainParameterKey.
    /// Setting one never touches the other, so a parameter can be available yet disabled.
    /// </summary>
    public Boolean HasAnalogGain
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AnalogGainParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AnalogGainParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Passes straight through IsEnabled and SetEnabled with no conversion. Unlike the numeric
    /// facets, it has no fallback value supplied here.
    /// </summary>
    public Boolean IsAnalogGainEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.AnalogGainParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.AnalogGainParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The lock lives on its own key, AnalogGainLockParameterKey, so none of the analog gain flags
    /// or bounds govern it. It reads with false as the fallback and is written back as invariant
    /// boolean text.
    /// </summary>
    public Boolean AnalogGainLock
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.AnalogGainLockParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.AnalogGainLockParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// The selected entry of the analog gain mode list is stored as integer text on
    /// AnalogGainModeListParameterKey. The choices in AnalogGainModeListItems share that same key,
    /// and the two are written independently, so nothing here checks that the stored number matches
    /// an entry.
    /// </summary>
    public Int32 AnalogGainModeListItem
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.AnalogGainModeListParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.AnalogGainModeListParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    /// <summary>
    /// Availability of the mode list is tracked on the list key itself, separate from
    /// HasAnalogGain, which reads AnalogGainParameterKey.
    /// </summary>
    public Boolean HasAnalogGainModeList
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AnalogGainModeListParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AnalogGainModeListParameterKey, 
          value);
      }
    }
    public Boolean IsAnalogGainModeListEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.AnalogGainModeListParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.AnalogGainModeListParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The whole choice collection is read and replaced through ListItems and SetListItems as a
    /// CameraItemCollection. Unlike the scalar properties, it involves no text conversion.
    /// </summary>
    public Zenlelio.Micro.Devices.CameraItemCollection AnalogGainModeListItems
    {
      get
      {
        return ListItems(CameraParameterCollection.AnalogGainModeListParameterKey);
      }
      set
      {
        SetListItems(
           CameraParameterCollection.AnalogGainModeListParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Analog offset carries the full facet set on one key: this value, then minimum, maximum,
    /// increment, availability and enabled state. Every numeric facet reads with 0 as the fallback.
    /// </summary>
    public Double AnalogOffset
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.AnalogOffsetParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// None of the setters here compares the minimum with MaxAnalogOffset or with the current
    /// value. The bounds can therefore be written in either order, and nothing here rejects a
    /// minimum above the maximum.
    /// </summary>
    public Double MinAnalogOffset
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.AnalogOffsetParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MaxAnalogOffset
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.AnalogOffsetParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double AnalogOffsetIncrement
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Increment(CameraParameterCollection.AnalogOffsetParameterKey), 0);
      }
      set
      {
        SetIncrement(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Boolean HasAnalogOffset
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AnalogOffsetParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          value);
      }
    }
    public Boolean IsAnalogOffsetEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.AnalogOffsetParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.AnalogOffsetParameterKey, 
          value);
      }
    }
    /// <summary>
    /// A plain boolean on ApplyCameraProfileParameterKey, which is a different key from
    /// CameraProfileParameterKey. Switching it therefore changes neither HasCameraProfile nor
    /// IsCameraProfileEnabled.
    /// </summary>
    public Boolean ApplyCameraProfile
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.ApplyCameraProfileParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ApplyCameraProfileParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// Stored on its own key, apart from CameraOrientation, so turning it on or off leaves the
    /// stored orientation value as it is.
    /// </summary>
    public Boolean ApplyImageOrientation
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.ApplyImageOrientationParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ApplyImageOrientationParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// The switch itself is a value on AutoExposureParameterKey, while HasAutoExposure and
    /// IsAutoExposureEnabled are flags on that same key. The value can thus be true while the
    /// parameter is unavailable or disabled.
    /// </summary>
    public Boolean AutoExposure
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.AutoExposureParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.AutoExposureParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    public Boolean HasAutoExposure
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AutoExposureParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AutoExposureParameterKey, 
          value);
      }
    }
    public Boolean IsAutoExposureEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.AutoExposureParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.AutoExposureParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The region is kept as Rect text on its own key, with Rect.Empty as the fallback. In WPF,
    /// Rect.Empty reports IsEmpty as true and has negative-infinite width and height, so callers
    /// can tell it apart from a real zero-sized frame.
    /// </summary>
    public System.Windows.Rect AutoExposureFrame
    {
      get
      {
        return PropertyConverter.GetRectFromString(Value(CameraParameterCollection.AutoExposureFrameParameterKey), System.Windows.Rect.Empty);
      }
      set
      {
        // Written back through GetInvariantStringFromRect, which pairs with GetRectFromString in
        // the getter.
        SetValue(
           CameraParameterCollection.AutoExposureFrameParameterKey, 
          PropertyConverter.GetInvariantStringFromRect(value));
      }
    }
    public Boolean HasAutoExposureFrame
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AutoExposureFrameParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AutoExposureFrameParameterKey, 
          value);
      }
    }
    public Boolean IsAutoExposureFrameEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.AutoExposureFrameParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.AutoExposureFrameParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Only availability and the value exist for automatic trigger control here; no enabled flag is
    /// exposed for this key.
    /// </summary>
    public Boolean HasAutomaticTriggerControl
    {
      get
      {
        return IsAvailable(CameraParameterCollection.AutomaticTriggerControlParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.AutomaticTriggerControlParameterKey, 
          value);
      }
    }
    public Boolean AutomaticTriggerControl
    {
      get
      {
        // This is the only boolean value in these properties whose fallback is true rather than
        // false. Automatic trigger control therefore reads as on when the converter falls back,
        // while the other switches read as off.
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.AutomaticTriggerControlParameterKey), true);
      }
      set
      {
        SetValue(
           CameraParameterCollection.AutomaticTriggerControlParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// Bert has its own key, with its own availability and enabled flags. BertThreshold uses a
    /// separate key, so flags set here do not carry over to the threshold.
    /// </summary>
    public Boolean Bert
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.BertParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BertParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    public Boolean HasBert
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BertParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BertParameterKey, 
          value);
      }
    }
    public Boolean IsBertEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BertParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BertParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The threshold has value, bounds, availability and enabled state on
    /// BertThresholdParameterKey, but no increment facet is exposed for it.
    /// </summary>
    public Double BertThreshold
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.BertThresholdParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BertThresholdParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Boolean HasBertThreshold
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BertThresholdParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BertThresholdParameterKey, 
          value);
      }
    }
    public Boolean IsBertThresholdEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BertThresholdParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BertThresholdParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The maximum and minimum threshold both fall back to 0 and are stored independently of the
    /// threshold value.
    /// </summary>
    public Double MaxBertThreshold
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.BertThresholdParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.BertThresholdParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MinBertThreshold
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.BertThresholdParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.BertThresholdParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// Bias is an integer with minimum and maximum facets on BiasParameterKey. It goes through
    /// GetInt32FromString, so fractional text is not part of its contract the way it is for the
    /// Double properties.
    /// </summary>
    public Int32 Bias
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.BiasParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BiasParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 MinBias
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Minimum(CameraParameterCollection.BiasParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.BiasParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 MaxBias
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Maximum(CameraParameterCollection.BiasParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.BiasParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    /// <summary>
    /// BiasEnabled is a boolean value on BiasEnabledParameterKey, not the IsEnabled flag of
    /// BiasParameterKey. Writing it leaves the bias key's own flags untouched.
    /// </summary>
    public Boolean BiasEnabled
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.BiasEnabledParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BiasEnabledParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// HasBinning reports on BinningParameterKey, while the binning list has its own key and
    /// availability flag. A free size and a list of choices can therefore be offered independently.
    /// </summary>
    public Boolean HasBinning
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BinningParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BinningParameterKey, 
          value);
      }
    }
    public System.Windows.Size Binning
    {
      get
      {
        // Binning is read as a WPF Size, with new Size() as the fallback, which is 0 by 0.
        return PropertyConverter.GetSizeFromString(Value(CameraParameterCollection.BinningParameterKey), new System.Windows.Size());
      }
      set
      {
        SetValue(
           CameraParameterCollection.BinningParameterKey, 
          PropertyConverter.GetInvariantStringFromSize(value));
      }
    }
    /// <summary>
    /// The selected binning entry is stored as integer text on BinningListParameterKey, the same
    /// key that holds BinningListItems. It is separate from the Size value stored under
    /// BinningParameterKey.
    /// </summary>
    public Int32 BinningListItem
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.BinningListParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BinningListParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean HasBinningList
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BinningListParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BinningListParameterKey, 
          value);
      }
    }
    public Boolean IsBinningListEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BinningListParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BinningListParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Replacing the binning choices does not rewrite BinningListItem. A stored selection stays as
    /// it was after SetListItems.
    /// </summary>
    public Zenlelio.Micro.Devices.CameraItemCollection BinningListItems
    {
      get
      {
        return ListItems(CameraParameterCollection.BinningListParameterKey);
      }
      set
      {
        SetListItems(
           CameraParameterCollection.BinningListParameterKey, 
          value);
      }
    }
    /// <summary>
    /// A boolean value only, with no availability or enabled facet exposed for
    /// BlackoutModeParameterKey here.
    /// </summary>
    public Boolean BlackoutMode
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.BlackoutModeParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BlackoutModeParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// The black reference switch reads with false as the fallback. Its availability and enabled
    /// flags follow on the same key.
    /// </summary>
    public Boolean BlackReference
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.BlackReferenceParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BlackReferenceParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    public Boolean HasBlackReference
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BlackReferenceParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BlackReferenceParameterKey, 
          value);
      }
    }
    public Boolean IsBlackReferenceEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BlackReferenceParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BlackReferenceParameterKey, 
          value);
      }
    }
    /// <summary>
    /// BlackLockEnabled is a boolean value on its own key, distinct from any enabled flag of
    /// BlackLockParameterKey. It does not gate the BlackLock value in these properties.
    /// </summary>
    public Boolean BlackLockEnabled
    {
      get
      {
        return PropertyConverter.GetBooleanFromString(Value(CameraParameterCollection.BlackLockEnabledParameterKey), false);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BlackLockEnabledParameterKey, 
          PropertyConverter.GetInvariantStringFromBoolean(value));
      }
    }
    /// <summary>
    /// Black lock is an integer with minimum and maximum facets on one key. It has no increment
    /// facet, and all three read with 0 as the fallback.
    /// </summary>
    public Int32 BlackLock
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.BlackLockParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BlackLockParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 MinBlackLock
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Minimum(CameraParameterCollection.BlackLockParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.BlackLockParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 MaxBlackLock
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Maximum(CameraParameterCollection.BlackLockParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.BlackLockParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    /// <summary>
    /// Brightness has the complete facet set: value, bounds, increment, availability and enabled
    /// state, with every numeric read falling back to 0.
    /// </summary>
    public Double Brightness
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.BrightnessParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BrightnessParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MinBrightness
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.BrightnessParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.BrightnessParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MaxBrightness
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.BrightnessParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.BrightnessParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double BrightnessIncrement
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Increment(CameraParameterCollection.BrightnessParameterKey), 0);
      }
      set
      {
        SetIncrement(
           CameraParameterCollection.BrightnessParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Boolean HasBrightness
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BrightnessParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BrightnessParameterKey, 
          value);
      }
    }
    public Boolean IsBrightnessEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BrightnessParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BrightnessParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Bus speed is a double with bounds, increment, availability and enabled state on
    /// BusSpeedParameterKey.
    /// </summary>
    public Double BusSpeed
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.BusSpeedParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.BusSpeedParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// The bus speed bounds fall back to 1, while BusSpeed and BusSpeedIncrement fall back to 0. If
    /// the converter falls back for all of them, the range reads 1 to 1 while the value reads 0.
    /// </summary>
    public Double MinBusSpeed
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.BusSpeedParameterKey), 1);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.BusSpeedParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MaxBusSpeed
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.BusSpeedParameterKey), 1);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.BusSpeedParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double BusSpeedIncrement
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Increment(CameraParameterCollection.BusSpeedParameterKey), 0);
      }
      set
      {
        SetIncrement(
           CameraParameterCollection.BusSpeedParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Boolean HasBusSpeed
    {
      get
      {
        return IsAvailable(CameraParameterCollection.BusSpeedParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.BusSpeedParameterKey, 
          value);
      }
    }
    public Boolean IsBusSpeedEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.BusSpeedParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.BusSpeedParameterKey, 
          value);
      }
    }
    /// <summary>
    /// CameraBias uses CameraBiasParameterKey, apart from Bias and its bounds. Neither property's
    /// setter affects the other.
    /// </summary>
    public Boolean HasCameraBias
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraBiasParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraBiasParameterKey, 
          value);
      }
    }
    public Int32 CameraBias
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.CameraBiasParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraBiasParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean HasCameraDisplayName
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraDisplayNameParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraDisplayNameParameterKey, 
          value);
      }
    }
    public String CameraDisplayName
    {
      get
      {
        // Strings are stored and returned as they are, with no converter and no fallback. Whatever
        // Value yields for this key comes straight through the cast.
        return (String)(Value(CameraParameterCollection.CameraDisplayNameParameterKey));
      }
      set
      {
        // The string is passed to SetValue unchanged, so no invariant-culture formatting applies
        // to names and identifiers.
        SetValue(
           CameraParameterCollection.CameraDisplayNameParameterKey, 
          value);
      }
    }
    public Boolean HasCameraGeometry
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraGeometryParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraGeometryParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Camera geometry is kept as raw text like the display name. Any structure inside the string
    /// is left to its readers.
    /// </summary>
    public String CameraGeometry
    {
      get
      {
        return (String)(Value(CameraParameterCollection.CameraGeometryParameterKey));
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraGeometryParameterKey, 
          value);
      }
    }
    public Boolean HasCameraIdentifier
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraIdentifierParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraIdentifierParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Identifier text is stored unconverted, with availability tracked on the same key.
    /// </summary>
    public String CameraIdentifier
    {
      get
      {
        return (String)(Value(CameraParameterCollection.CameraIdentifierParameterKey));
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraIdentifierParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The image stream id is an integer read with 0 as the fallback.
    /// </summary>
    public Int32 CameraImageStreamId
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.CameraImageStreamIdParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraImageStreamIdParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
        // ResetDirty on this key runs straight after SetValue, so the key leaves this setter with
        // its dirty mark cleared, even though the stored value has changed.
        ResetDirty(CameraParameterCollection.CameraImageStreamIdParameterKey);
      }
    }
    public CyriTix.ImageOrientation CameraOrientation
    {
      get
      {
        // The orientation is stored as enum text and read back through GetEnumFromString, with
        // ImageOrientation.Unknown as the fallback.
        return PropertyConverter.GetEnumFromString<ImageOrientation>(Value(CameraParameterCollection.CameraOrientationParameterKey), ImageOrientation.Unknown);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraOrientationParameterKey, 
          PropertyConverter.GetInvariantStringFromEnum<ImageOrientation>(value));
      }
    }
    public Boolean HasCameraOrientation
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraOrientationParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraOrientationParameterKey, 
          value);
        // Switching availability on also enables the parameter. Switching it off leaves the
        // enabled flag as it was, so setting it true again re-enables the parameter.
        if (value)
        {
          SetEnabled(
           CameraParameterCollection.CameraOrientationParameterKey, 
          value);
        }
      }
    }
    public Double CameraPixelAccuracy
    {
      get
      {
        // Pixel accuracy falls back to 1 rather than 0.
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.CameraPixelAccuracyParameterKey), 1);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraPixelAccuracyParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public System.Windows.Size CameraPixelDistances
    {
      get
      {
        // Pixel distances are stored as Size text, falling back to a 0 by 0 Size.
        return PropertyConverter.GetSizeFromString(Value(CameraParameterCollection.CameraPixelDistancesParameterKey), new System.Windows.Size());
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraPixelDistancesParameterKey, 
          PropertyConverter.GetInvariantStringFromSize(value));
      }
    }
    public Int32 CameraPixelMaximum
    {
      get
      {
        // The pixel maximum reads with 65535 as the fallback.
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.CameraPixelMaximumParameterKey), 65535);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraPixelMaximumParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 CameraPixelMinimum
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.CameraPixelMinimumParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraPixelMinimumParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public CyriTix.PixelType CameraPixelType
    {
      get
      {
        // The pixel type is kept as enum text, with PixelType.Gray8 as the fallback.
        return PropertyConverter.GetEnumFromString<PixelType>(Value(CameraParameterCollection.CameraPixelTypeParameterKey), PixelType.Gray8);
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraPixelTypeParameterKey, 
          PropertyConverter.GetInvariantStringFromEnum<PixelType>(value));
      }
    }
    /// <summary>
    /// The profile name is raw text on CameraProfileParameterKey. ApplyCameraProfile is a separate
    /// boolean on a different key.
    /// </summary>
    public String CameraProfile
    {
      get
      {
        return (String)(Value(CameraParameterCollection.CameraProfileParameterKey));
      }
      set
      {
        SetValue(
           CameraParameterCollection.CameraProfileParameterKey, 
          value);
      }
    }
    public Boolean HasCameraProfile
    {
      get
      {
        return IsAvailable(CameraParameterCollection.CameraProfileParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.CameraProfileParameterKey, 
          value);
        // As with orientation, only a true value also enables the profile. Setting availability to
        // false leaves IsCameraProfileEnabled unchanged.
        if (value)
        {
          SetEnabled(
           CameraParameterCollection.CameraProfileParameterKey, 
          value);
        }
      }
    }
    /// <summary>
    /// The enabled flag can still be switched off on its own after HasCameraProfile has turned it
    /// on.
    /// </summary>
    public Boolean IsCameraProfileEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.CameraProfileParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.CameraProfileParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Clear count is an integer with bounds, an enabled flag and an availability flag, all on
    /// ClearCountParameterKey.
    /// </summary>
    public Int32 ClearCount
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.ClearCountParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ClearCountParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean IsClearCountEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ClearCountParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ClearCountParameterKey, 
          value);
      }
    }
    public Int32 MinClearCount
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Minimum(CameraParameterCollection.ClearCountParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.ClearCountParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Int32 MaxClearCount
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Maximum(CameraParameterCollection.ClearCountParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.ClearCountParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean HasClearCount
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ClearCountParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ClearCountParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The clear mode is a bare integer with no list items exposed for it. Any meaning of the
    /// number is left to the callers.
    /// </summary>
    public Int32 ClearMode
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.ClearModeParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ClearModeParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean IsClearModeEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ClearModeParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ClearModeParameterKey, 
          value);
      }
    }
    public Boolean HasClearMode
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ClearModeParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ClearModeParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The clock mode is stored as integer text in the same way, with its own enabled and
    /// availability flags.
    /// </summary>
    public Int32 ClockMode
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.ClockModeParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ClockModeParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean IsClockModeEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ClockModeParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ClockModeParameterKey, 
          value);
      }
    }
    public Boolean HasClockMode
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ClockModeParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ClockModeParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The colour mode follows the same integer pattern: 0 as the fallback and invariant text on
    /// write.
    /// </summary>
    public Int32 ColorMode
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.ColorModeParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ColorModeParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean IsColorModeEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ColorModeParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ColorModeParameterKey, 
          value);
      }
    }
    public Boolean HasColorMode
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ColorModeParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ColorModeParameterKey, 
          value);
      }
    }
    /// <summary>
    /// Colour saturation has value, bounds, increment, flags and a default facet, all on
    /// ColorSaturationParameterKey.
    /// </summary>
    public Double ColorSaturation
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.ColorSaturationParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ColorSaturationParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MinColorSaturation
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.ColorSaturationParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.ColorSaturationParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double MaxColorSaturation
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Maximum(CameraParameterCollection.ColorSaturationParameterKey), 0);
      }
      set
      {
        SetMaximum(
           CameraParameterCollection.ColorSaturationParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Double ColorSaturationIncrement
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Increment(CameraParameterCollection.ColorSaturationParameterKey), 0);
      }
      set
      {
        SetIncrement(
           CameraParameterCollection.ColorSaturationParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    public Boolean HasColorSaturation
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ColorSaturationParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ColorSaturationParameterKey, 
          value);
      }
    }
    public Boolean IsColorSaturationEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ColorSaturationParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ColorSaturationParameterKey, 
          value);
      }
    }
    public Double DefaultColorSaturation
    {
      get
      {
        // The default is the DefaultValue facet of the saturation key. Its setter only calls
        // SetDefaultValue, so writing a default does not change ColorSaturation through this
        // property.
        return PropertyConverter.GetDoubleFromInvariantString(DefaultValue(CameraParameterCollection.ColorSaturationParameterKey), 0);
      }
      set
      {
        SetDefaultValue(
           CameraParameterCollection.ColorSaturationParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// The continuous acquisition mode is an integer value with enabled and availability flags on
    /// the same key.
    /// </summary>
    public Int32 ContinuousAcquisitionMode
    {
      get
      {
        return PropertyConverter.GetInt32FromString(Value(CameraParameterCollection.ContinuousAcquisitionModeParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ContinuousAcquisitionModeParameterKey, 
          PropertyConverter.GetInvariantStringFromInt32(value));
      }
    }
    public Boolean IsContinuousAcquisitionModeEnabled
    {
      get
      {
        return IsEnabled(CameraParameterCollection.ContinuousAcquisitionModeParameterKey);
      }
      set
      {
        SetEnabled(
           CameraParameterCollection.ContinuousAcquisitionModeParameterKey, 
          value);
      }
    }
    public Boolean HasContinuousAcquisitionMode
    {
      get
      {
        return IsAvailable(CameraParameterCollection.ContinuousAcquisitionModeParameterKey);
      }
      set
      {
        SetAvailable(
           CameraParameterCollection.ContinuousAcquisitionModeParameterKey, 
          value);
      }
    }
    /// <summary>
    /// The trigger event name is raw text, with no converter and no fallback.
    /// </summary>
    public String ContinuousAcquisitionTriggerEventName
    {
      get
      {
        return (String)(Value(CameraParameterCollection.ContinuousAcquisitionTriggerEventNameParameterKey));
      }
      set
      {
        SetValue(
           CameraParameterCollection.ContinuousAcquisitionTriggerEventNameParameterKey, 
          value);
        // As with CameraImageStreamId, the dirty mark is cleared right after the value is stored,
        // so the new name is not left marked as a change.
        ResetDirty(CameraParameterCollection.ContinuousAcquisitionTriggerEventNameParameterKey);
      }
    }
    public Boolean HasContinuousAcquisitionTriggerEventName
    {
      get
      {
        // This read-only check is true only when the key is available and its value is neither
        // null nor empty. For example, an available key holding "" gives false, and so does an
        // unavailable key holding a name.
        return IsAvailable(CameraParameterCollection.ContinuousAcquisitionTriggerEventNameParameterKey) && !string.IsNullOrEmpty(Value(CameraParameterCollection.ContinuousAcquisitionTriggerEventNameParameterKey));
      }
    }
    /// <summary>
    /// Contrast is a double value on ContrastParameterKey, read with 0 as the fallback.
    /// </summary>
    public Double Contrast
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Value(CameraParameterCollection.ContrastParameterKey), 0);
      }
      set
      {
        SetValue(
           CameraParameterCollection.ContrastParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    /// <summary>
    /// The lower contrast bound is the Minimum facet of the same key and also falls back to 0.
    /// </summary>
    public Double MinContrast
    {
      get
      {
        return PropertyConverter.GetDoubleFromInvariantString(Minimum(CameraParameterCollection.ContrastParameterKey), 0);
      }
      set
      {
        SetMinimum(
           CameraParameterCollection.ContrastParameterKey, 
          PropertyConverter.GetInvariantStringFromDouble(value));
      }
    }
    }
}
