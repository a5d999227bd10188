/*
 * Keeps the histogram panel's black point, white point, gamma, spline curve and auto-mapping
 * options in step with the viewer's display setting. It works on one selected channel or, when
 * none is selected, on all channels at once. Edits flow from the bound properties into the
 * ChannelSetting objects through the Update...InDataMapping helpers, and changes raised by the
 * viewer, the document, the display setting and each channel flow back through the event handlers.
 * Several boolean guard fields break these two-way loops so that echoed events are ignored, the
 * range is not written back, and reactive updates neither mark the document modified nor turn
 * auto-apply off. Integer images get a histogram range from their bit depth, float images from
 * measured minimum and maximum intensities, and thumbnail refreshes are batched through a
 * dispatcher timer.
 */
using Zenlelio.Micro;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Point = System.Windows.Point;
using PointCollection = System.Windows.Media.PointCollection;

namespace CyriTix.ViewModels
{
    /// <summary>
    /// Bound to the histogram panel. Most members do nothing until Viewer is set, because the
    /// display setting, the document and the channel list are all reached through it.
    /// </summary>
    public class HistogramViewModel : BindableObject
    {
        private ImageViewModel imageView;
        /// <summary>
        /// Cached result of the Document getter. The getter moves the DataChanged subscription
        /// whenever the resolved document changes.
        /// </summary>
        private ImageDocument document;
        /// <summary>
        /// Null means merged state, in which every edit is spread over all channels of
        /// currentDisplaySetting.
        /// </summary>
        private ChannelSetting selectedChannel;
        private bool isLogEnabled;
        private bool isSkipEnabled;
        private bool isSplineMode;
        /// <summary>
        /// Kept as a clone of the channel's collection (see SetSplinePoints), so edits made here
        /// reach channels only through UpdateSplinePointsInDataMapping.
        /// </summary>
        private PointCollection splinePoints;

        private double gamma = 1;
        /// <summary>
        /// Normalized to the histogram range 0..1, as is high. LowValue and HighValue convert them
        /// to intensities using minValue and maxValue.
        /// </summary>
        private double low;
        /// <summary>
        /// Intensity span used by the value conversions. Integer images take maxValue from the
        /// pixel type's maximum with minValue 0; float images take both from measured histograms.
        /// </summary>
        private double maxValue;
        private double minValue;
        private bool isAutoApplyEnabled;
        private AutoMappingMode selectedAutoMode = AutoMappingMode.MinMax;
        /// <summary>
        /// Default thresholds, restored by Reset.
        /// </summary>
        private double lowerBestFitThreshold = 2;
        private double upperBestFitThreshold = 0.01;
        private double high = 1;
        private ObservableCollection<AutoMappingModeItem> autoMappingModeItems;
        private MetadataListItemCollection referenceSubsetListItems;
        private ReferenceDimensionalitySubset selectedReferenceSubset;
        /// <summary>
        /// Cleared by NotifyForDataChanges so that the list is rebuilt for the current document's Z
        /// and T dimensions.
        /// </summary>
        private bool isReferenceSubsetListValid;
        /// <summary>
        /// Set while MappingModeItem_PropertyChanged adjusts the items, so its own IsSelected
        /// writes do not re-enter it.
        /// </summary>
        private bool isAutoSelectionLocked;
        /// <summary>
        /// While set, the Low and High setters leave auto-apply enabled, because the change comes
        /// from an auto-apply, mode or threshold update.
        /// </summary>
        private bool isAutoApplyPending;
        /// <summary>
        /// While set, both channel PropertyChanged handlers return at once, so values this class
        /// writes into channels are not read back into it.
        /// </summary>
        private bool isChannelPropertyChangedLocked;
        /// <summary>
        /// While set, IsMergedState does not select all channels and Range does not write into the
        /// display setting. It is used when the change itself comes from the display setting.
        /// </summary>
        private bool isDisplaySettingLocked;
        /// <summary>
        /// True once the histogram range has been computed for the current data. Clearing it forces
        /// a recomputation, and for float images a rescan of all planes.
        /// </summary>
        private bool isHistogramRangeEqualized;
        /// <summary>
        /// True while a channel event is being mirrored into this class. The Low and High setters
        /// then neither mark the document modified nor disable auto-apply.
        /// </summary>
        private bool isChannelPropertyChangedPending;
        /// <summary>
        /// Created on demand and discarded after each tick, so a refresh of the thumbnail never
        /// repeats.
        /// </summary>
        private DispatcherTimer timer;
        private bool timerPending;
        private DisplaySetting currentDisplaySetting;
        /// <summary>
        /// Gate for SetDocumentMetadataModified. It is cleared while state is loaded from a viewer,
        /// channel or document, so that loading does not count as an edit.
        /// </summary>
        private bool isSetDocumentModifiedEnabled;
        /// <summary>
        /// Caches the result of the auto range scan. The cache stays valid until the resolved
        /// document changes or a Units or Attachment data change arrives.
        /// </summary>
        private bool isAutoRangeHighValid;
        private double autoRangeHigh = 1;
        /// <summary>
        /// Either a bit depth label such as "8" or "16", or "Auto". It mirrors the display
        /// setting's HistogramRange.
        /// </summary>
        private string range = "8";

        public HistogramViewModel()
        {
            // Builds the Min/Max and Best Fit items and selects Min/Max. No viewer is attached
            // yet, so nothing is written to channels.
            InitializeAutoMappingModeItems();
        }

        #region Properties bound to UI

        /// <summary>
        /// Localized label with an English fallback; the other static text properties below work
        /// the same way.
        /// </summary>
        public static string MinMaxString
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_MinMax", "Min/Max    "); }
        }

        public static string BestFitString
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_BestFit", "Best Fit"); }
        }

        public static string MinMaxToolTipText
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_MinMaxToolTip", "Set Black to minimum and White to maximum occuring intensity."); }
        }

        public static string BestFitToolTipText
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_BestFitToolTip", "Skip Black and White areas according to thresholds."); }
        }

        public static string ReferenceSubsetToolTipText
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_ReferenceSubsetToolTip", "Subset from which to get the values for Min/Max."); }
        }

        public static string LinearToolTipText
        {
            get { return Localizer.Instance.GetString("HistogramViewModel_LinearToolTip", "Set linear from minimum to maximum intensity."); }
        }

        /// <summary>
        /// Constant flags that the view binds to; they never change at run time.
        /// </summary>
        public static bool IsCopyPasteEnabled
        {
            get { return true; }
        }

        public static bool IsAutoRangeAvailable
        {
            get { return true; }
        }

        public ImageViewModel Viewer
        {
            get { return imageView; }
            // Swapping viewers moves the PropertyChanged subscription, rebinds to the new display
            // setting and reselects its channel. NotifyForDataChanges then refreshes every derived
            // property, and it also runs when the viewer becomes null.
            set
            {
                if (imageView != value)
                {
                    if (imageView != null)
                    {
                        imageView.PropertyChanged -= Viewer_PropertyChanged;
                    }

                    imageView = value;
                    OnPropertyChanged("Viewer");
                    OnPropertyChanged("Document");

                    if (imageView != null)
                    {
                        imageView.PropertyChanged += Viewer_PropertyChanged;
                        UpdateCurrentDisplaySettingFromViewer();
                        // UpdateCurrentDisplaySettingFromViewer re-enables modified marking as it
                        // finishes, so the flag is cleared again here. Selecting the channel below
                        // copies the channel's values through setters, and that copying must not
                        // flag the document as changed.
                        isSetDocumentModifiedEnabled = false;
                        SetSelectedChannelFromCurrentDisplaySetting();
                    }

                    NotifyForDataChanges();
                }
            }
        }

        public DisplaySetting DisplaySetting
        {
            get { return currentDisplaySetting; }
        }

        public ChannelSetting SelectedChannel
        {
            get { return selectedChannel; }
            // Setting null enters merged state. A non-null value is also recorded as the display
            // setting's SelectedChannel, and the panel's values are reloaded from it.
            set
            {
                if (selectedChannel != value)
                {
                    if (selectedChannel != null)
                    {
                        selectedChannel.PropertyChanged -= SelectedChannel_PropertyChanged;
                    }

                    // The thumbnail is refreshed only when moving from one channel to another;
                    // entering or leaving merged state does not schedule it.
                    bool isPreviousSelectedChannelNotNull = selectedChannel != null;
                    selectedChannel = value;

                    if (currentDisplaySetting != null && selectedChannel != null)
                    {
                        // Channel events raised while the display setting records the selection
                        // are ignored through the lock, so they cannot feed back into this setter.
                        isChannelPropertyChangedLocked = true;
                        currentDisplaySetting.SelectedChannel = selectedChannel;
                        isChannelPropertyChangedLocked = false;
                    }

                    if (selectedChannel != null)
                    {
                        selectedChannel.PropertyChanged += SelectedChannel_PropertyChanged;
                    }

                    // Runs after the new channel is subscribed and before SelectedChannel is
                    // raised, so bindings see Low, High, gamma and the auto options of the new
                    // selection.
                    UpdatePropertiesFromChannelSelection();

                    if (isPreviousSelectedChannelNotNull && selectedChannel != null)
                    {
                        ScheduleInvalidateThumbnail();
                    }

                    OnPropertyChanged("SelectedChannel");
                }
            }
        }

        /// <summary>
        /// True exactly when no channel is selected.
        /// </summary>
        public bool IsMergedState
        {
            get { return selectedChannel == null; }
            set
            {
                if (value)
                {
                    // Clearing the selection first makes SelectedChannel reload the merged
                    // aggregate values from all channels.
                    SelectedChannel = null;

                    // When the merge comes from the display setting itself, the lock stops
                    // SelectAllChannels from setting MergeChannels again and re-entering
                    // DisplaySetting_PropertyChanged.
                    if (!isDisplaySettingLocked)
                    {
                        SelectAllChannels();
                    }
                }
                else
                {
                    // Leaving merged state takes whatever channel the display setting holds as
                    // selected.
                    SetSelectedChannelFromCurrentDisplaySetting();
                }
            }
        }

        public bool IsLogEnabled
        {
            get { return isLogEnabled; }
            set
            {
                if (isLogEnabled != value)
                {
                    isLogEnabled = value;
                    OnPropertyChanged("IsLogEnabled");
                    // The log-scale choice is stored in the display setting, which
                    // UpdateCurrentDisplaySettingFromViewer reads back when a viewer is attached.
                    UpdateIsHistogramLogScaledInDisplaySetting();
                }
            }
        }


        /// <summary>
        /// Only kept for binding; this class does not read the flag anywhere else.
        /// </summary>
        public bool IsSkipEnabled
        {
            get { return isSkipEnabled; }
            set
            {
                if (isSkipEnabled != value)
                {
                    isSkipEnabled = value;
                    OnPropertyChanged("IsSkipEnabled");
                }
            }
        }

        public double Gamma
        {
            get { return gamma; }
            set
            {
                // The field is updated before the value is pushed to channels. If a channel raises
                // Gamma back, this setter sees an equal value and stops the round trip.
                if (gamma != value)
                {
                    gamma = value;
                    UpdateGammaInDataMapping();
                    OnPropertyChanged("Gamma");
                    SetDocumentMetadataModified();
                }
            }
        }

        /// <summary>
        /// Normalized black point. In merged state the whole window of every channel is rescaled,
        /// not just its lower edge.
        /// </summary>
        public double Low
        {
            get { return low; }
            set
            {
                if (low != value)
                {
                    double previousLow = this.low;

                    low = value;
                    // In merged state both helpers receive the old low and the current high, so
                    // each channel's low and high are remapped from the old merged window onto the
                    // new one. For example, with old window 0.2..0.8 and new low 0.4, the factor
                    // is 0.4/0.6 ≈ 0.667; a channel low of 0.3 becomes 0.467 and a channel high of
                    // 0.8 stays 0.8.
                    UpdateLowInDataMapping(previousLow, high);

                    if (selectedChannel == null)
                    {
                        UpdateHighInDataMapping(previousLow, high);
                    }

                    OnPropertyChanged("Low");
                    OnPropertyChanged("LowValue");
                    OnPropertyChanged("LowValueString");
                    OnPropertyChanged("CurrentMinHighValue");

                    // Values mirrored from a channel are not user edits, so they neither mark the
                    // document nor cancel auto-apply.
                    if (!isChannelPropertyChangedPending)
                    {
                        SetDocumentMetadataModified();

                        // A manual move of the black point cancels automatic mapping unless the
                        // move comes from auto-apply itself.
                        if (!isAutoApplyPending)
                        {
                            IsAutoApplyEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Low for the white point. In merged state it remaps both edges of every channel
        /// using the old high and the current low.
        /// </summary>
        public double High
        {
            get { return high; }
            set
            {
                if (high != value)
                {
                    double previousHigh = high;

                    high = value;
                    UpdateHighInDataMapping(low, previousHigh);

                    if (selectedChannel == null)
                    {
                        UpdateLowInDataMapping(low, previousHigh);
                    }

                    OnPropertyChanged("High");
                    OnPropertyChanged("HighValue");
                    OnPropertyChanged("HighValueString");
                    OnPropertyChanged("CurrentMaxLowValue");

                    if (!isChannelPropertyChangedPending)
                    {
                        SetDocumentMetadataModified();

                        if (!isAutoApplyPending)
                        {
                            IsAutoApplyEnabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the normalized low to an intensity. For example, with minValue -1, maxValue 1
        /// and low 0.25 it gives 0.25 × 2 - 1 = -0.5; with minValue 0 and maxValue 4095, a low of
        /// 0.5 gives 2047.5.
        /// </summary>
        public double LowValue
        {
            get
            {
                return minValue != 0
                    ? low * (maxValue - minValue) + minValue
                    : low * maxValue;
            }
            set
            {
                // The setter inverts the getter. A zero span forces Low to 0. With minValue 0 and
                // maxValue 0 the assignment is skipped entirely, so Low keeps its value.
                if (minValue != 0)
                {
                    var difference = (maxValue - minValue);
                    if (difference == 0)
                    {
                        Low = 0;
                    }
                    else
                    {
                        Low = (value - minValue) / difference;
                    }
                }
                else
                {
                    if (maxValue != 0)
                    {
                        Low = value / maxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Same conversion as LowValue, applied to the white point.
        /// </summary>
        public double HighValue
        {
            get
            {
                return minValue != 0
                    ? high * (maxValue - minValue) + minValue
                    : high * maxValue;
            }
            set
            {
                if (minValue != 0)
                {
                    double difference = (maxValue - minValue);

                    // A zero span sets High to 0, the same handling LowValue uses for Low.
                    if (difference == 0)
                    {
                        High = 0;
                    }
                    else
                    {
                        High = (value - minValue) / difference;
                    }
                }
                else
                {
                    if (maxValue != 0)
                    {
                        High = value / maxValue;
                    }
                }
            }
        }

        /// <summary>
        /// Upper limit for the black point slider, one step below the white point. The step is 1
        /// for integer images and a hundred-thousandth of the value span for float images.
        /// </summary>
        public double CurrentMaxLowValue
        {
            get { return IsFloat ? HighValue - ((MaxValue - MinValue) / 100000) : HighValue - 1; }
        }

        /// <summary>
        /// Lower limit for the white point slider, one step above the black point.
        /// </summary>
        public double CurrentMinHighValue
        {
            get { return IsFloat ? LowValue + ((MaxValue - MinValue) / 100000) : LowValue + 1; }
        }

        /// <summary>
        /// Shows at most five significant digits in the current culture.
        /// </summary>
        public string LowValueString
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:g5}", LowValue); }
        }

        public string HighValueString
        {
            get { return string.Format(CultureInfo.CurrentCulture, "{0:g5}", HighValue); }
        }

        public double MaxValue
        {
            get { return maxValue; }
        }

        public double MinValue
        {
            get { return minValue; }
        }

        /// <summary>
        /// Largest MaxRangeHigh of any channel. It is 0 without a display setting, and 1 when every
        /// channel reports 0 or there are no channels.
        /// </summary>
        public double MaxRangeHigh
        {
            get
            {
                if (currentDisplaySetting == null)
                {
                    return 0;
                }

                double result = 0;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (channel.Histogram.MaxRangeHigh > result)
                    {
                        result = channel.Histogram.MaxRangeHigh;
                    }
                }
                return result == 0 ? 1 : result;
            }
        }

        public bool IsSplineMode
        {
            get { return isSplineMode; }
            set
            {
                if (isSplineMode != value)
                {
                    isSplineMode = value;
                    // The flag is written into the selected channel or into all channels before
                    // bindings are told of the change.
                    UpdateIsSplineModeInDataMapping();
                    OnPropertyChanged("IsSplineMode");
                }
            }
        }

        /// <summary>
        /// Assigning a collection subscribes to its Changed event, so point edits made in place are
        /// also pushed to channels and mark the document.
        /// </summary>
        public PointCollection SplinePoints
        {
            get { return splinePoints; }
            set
            {
                if (splinePoints != value)
                {
                    splinePoints = value;
                    OnPropertyChanged("SplinePoints");

                    if (splinePoints != null)
                    {
                        splinePoints.Changed += SplinePoints_Changed;
                    }

                    // Pushes the same collection instance to every channel in merged state.
                    UpdateSplinePointsInDataMapping();
                    SetDocumentMetadataModified();
                }
            }
        }

        /// <summary>
        /// Enabling auto-apply in merged state first gives every channel the current mode, plus the
        /// thresholds when the mode is BestFit, so that all channels fit the same way.
        /// </summary>
        public bool IsAutoApplyEnabled
        {
            get { return isAutoApplyEnabled; }
            set
            {
                if (isAutoApplyEnabled != value)
                {
                    // Channels that re-fit when auto-apply changes can move Low and High; the
                    // pending flag keeps those moves from switching auto-apply straight off again.
                    isAutoApplyPending = true;
                    try
                    {
                        isAutoApplyEnabled = value;

                        if (IsMergedState && isAutoApplyEnabled && currentDisplaySetting != null)
                        {
                            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                            {
                                if (selectedAutoMode == AutoMappingMode.BestFit)
                                {
                                    channel.SetLowerBestFitThreshold(lowerBestFitThreshold);
                                    channel.SetUpperBestFitThreshold(upperBestFitThreshold);
                                }

                                channel.SetAutoApplyMode(selectedAutoMode);
                            }
                        }

                        // The flag is written into the channels after the mode and thresholds
                        // above, so they are in place when the channels start applying.
                        UpdateIsAutoApplyEnabledInDataMapping();
                        OnPropertyChanged("IsAutoApplyEnabled");
                        OnPropertyChanged("IsThresholdApplicable");
                        SetDocumentMetadataModified();
                    }
                    finally
                    {
                        isAutoApplyPending = false;
                    }
                }
            }
        }

        public ObservableCollection<AutoMappingModeItem> AutoMappingModeItems
        {
            get { return autoMappingModeItems; }
        }

        /// <summary>
        /// Changing the mode in merged state with auto-apply on, and BestFit chosen, pushes the
        /// thresholds to every channel before the mode itself.
        /// </summary>
        public AutoMappingMode SelectedAutoMode
        {
            get { return selectedAutoMode; }
            set
            {
                if (selectedAutoMode != value)
                {
                    isAutoApplyPending = true;
                    try
                    {
                        selectedAutoMode = value;
                        OnPropertyChanged("SelectedAutoMode");
                        OnPropertyChanged("IsThresholdApplicable");

                        if (IsMergedState && isAutoApplyEnabled && value == AutoMappingMode.BestFit && currentDisplaySetting != null)
                        {
                            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                            {
                                channel.SetLowerBestFitThreshold(lowerBestFitThreshold);
                                channel.SetUpperBestFitThreshold(upperBestFitThreshold);
                            }
                        }

                        UpdateAutoApplyModeInDataMapping();

                        // Marks the matching item as selected. This does nothing while the items
                        // are the source of the change (see MappingModeItem_PropertyChanged).
                        UpdateAutoMappingModeItems();
                        SetDocumentMetadataModified();
                    }
                    finally
                    {
                        isAutoApplyPending = false;
                    }
                }
            }
        }

        /// <summary>
        /// Percent threshold used by Best Fit at the dark end. Its maximum depends on
        /// UpperBestFitThreshold, so both limits are re-announced.
        /// </summary>
        public double LowerBestFitThreshold
        {
            get { return lowerBestFitThreshold; }
            set
            {
                if (lowerBestFitThreshold != value)
                {
                    // Only with auto-apply on can a threshold change trigger a re-fit, so only
                    // then are the Low and High updates it causes shielded from cancelling
                    // auto-apply.
                    if (isAutoApplyEnabled)
                    {
                        isAutoApplyPending = true;
                    }

                    try
                    {
                        lowerBestFitThreshold = value;
                        OnPropertyChanged("LowerBestFitThreshold");
                        OnPropertyChanged("UpperBestFitThresholdMaximum");
                        UpdateLowerBestFitThresholdInDataMapping();
                        SetDocumentMetadataModified();
                    }
                    finally
                    {
                        // Cleared whether or not it was set above.
                        isAutoApplyPending = false;
                    }
                }
            }
        }

        public double UpperBestFitThreshold
        {
            get { return upperBestFitThreshold; }
            set
            {
                if (upperBestFitThreshold != value)
                {
                    if (isAutoApplyEnabled)
                    {
                        isAutoApplyPending = true;
                    }

                    try
                    {
                        upperBestFitThreshold = value;
                        OnPropertyChanged("UpperBestFitThreshold");
                        OnPropertyChanged("LowerBestFitThresholdMaximum");
                        UpdateUpperBestFitThresholdInDataMapping();
                        SetDocumentMetadataModified();
                    }
                    finally
                    {
                        isAutoApplyPending = false;
                    }
                }
            }
        }

        /// <summary>
        /// Caps the two thresholds so their sum stays at most 99. With the upper threshold at 0.01,
        /// the lower one may go up to 98.99.
        /// </summary>
        public double LowerBestFitThresholdMaximum
        {
            get { return 99 - upperBestFitThreshold; }
        }

        public double UpperBestFitThresholdMaximum
        {
            get { return 99 - lowerBestFitThreshold; }
        }

        /// <summary>
        /// True when auto-apply is off, or when it is on with BestFit; Min/Max auto-apply has no
        /// thresholds to edit.
        /// </summary>
        public bool IsThresholdApplicable
        {
            get { return !isAutoApplyEnabled || (isAutoApplyEnabled && selectedAutoMode == AutoMappingMode.BestFit); }
        }

        /// <summary>
        /// Built lazily and cached until isReferenceSubsetListValid is cleared. Entries alternate a
        /// subset value and its label, and the offered subsets depend on whether the document is a
        /// Z stack, a time lapse, both or neither. Returns null without a document.
        /// </summary>
        public MetadataListItemCollection ReferenceSubsetListItems
        {
            get
            {
                if (Document == null)
                {
                    return null;
                }

                if (referenceSubsetListItems == null || !isReferenceSubsetListValid)
                {
                    if (Document.Bounds.IsZStack && Document.Bounds.IsTimeLapse)
                    {
                        referenceSubsetListItems = new MetadataListItemCollection(
                            new object[]
                                {
                                    ReferenceDimensionalitySubset.Current2D,
                                    "@HistogramViewModel_ApplyFor2D|2D",
                                    ReferenceDimensionalitySubset.AllZ,
                                    "@HistogramViewModel_ApplyForAllT|All T",
                                    ReferenceDimensionalitySubset.AllT,
                                    "@HistogramViewModel_ApplyForAllZ|All Z",
                                    ReferenceDimensionalitySubset.AllTAndZ,
                                    "@HistogramViewModel_ApplyForAllT+Z|All T+Z"
                                });
                    }
                    else if (Document.Bounds.IsZStack)
                    {
                        referenceSubsetListItems = new MetadataListItemCollection(
                            new object[]
                                {
                                    ReferenceDimensionalitySubset.Current2D,
                                    "@HistogramViewModel_ApplyFor2D|2D",
                                    ReferenceDimensionalitySubset.AllT,
                                    "@HistogramViewModel_ApplyForAllZ|All Z",
                                });
                    }
                    else if (Document.Bounds.IsTimeLapse)
                    {
                        referenceSubsetListItems = new MetadataListItemCollection(
                            new object[]
                                {
                                    ReferenceDimensionalitySubset.Current2D,
                                     "@HistogramViewModel_ApplyFor2D|2D",
                                    ReferenceDimensionalitySubset.AllZ,
                                    "@HistogramViewModel_ApplyForAllT|All T",
                                });
                    }
                    else
                    {
                        referenceSubsetListItems = new MetadataListItemCollection(
                            new object[]
                                {
                                    ReferenceDimensionalitySubset.Current2D,
                                    "@HistogramViewModel_ApplyFor2D|2D"
                                });
                    }

                    isReferenceSubsetListValid = true;
                    // Raised here because IsReferenceSubsetValid depends on the list that was just
                    // rebuilt.
                    OnPropertyChanged("IsReferenceSubsetValid");
                }

                return referenceSubsetListItems;
            }
        }

        public ReferenceDimensionalitySubset SelectedReferenceSubset
        {
            get { return selectedReferenceSubset; }
            set
            {
                if (selectedReferenceSubset != value)
                {
                    selectedReferenceSubset = value;
                    OnPropertyChanged("SelectedReferenceSubset");
                }
            }
        }

        public bool IsReferenceSubsetValid
        {
            get { return referenceSubsetListItems != null && referenceSubsetListItems.Count > 0; }
        }

        /// <summary>
        /// Float images never allow a bit range choice. In merged state a single channel whose
        /// ComponentHighValue is 255 disables it for all.
        /// </summary>
        public bool CanChangeBitRange
        {
            get
            {
                if (IsFloat)
                {
                    return false;
                }

                if (SelectedChannel == null)
                {
                    bool result = true;

                    if (currentDisplaySetting != null)
                    {
                        foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                        {
                            if (channel.ComponentHighValue == 255)
                            {
                                result = false;
                                break;
                            }
                        }
                    }

                    return result;
                }

                return selectedChannel.ComponentHighValue != 255;
            }
        }

        public bool CanPaste
        {
            get { return Viewer != null && Viewer.CanPasteDisplaySetting; }
        }

        public bool CanPasteDisplaySettingIncludingColor
        {
            get { return Viewer != null && Viewer.CanPasteDisplaySettingIncludingColor; }
        }

        /// <summary>
        /// Reads the pixel type through GetPixelType, so metadata with fewer than 8 bits per
        /// component falls back to the document's own pixel type. Returns false without a document.
        /// </summary>
        public bool IsFloat
        {
            get { return document != null && !PixelHelper.GetIsInteger(GetPixelType(document)); }
        }

        /// <summary>
        /// The getter has side effects. It prefers the document behind the viewer plugin's render
        /// accessor for the current bounds and moves the DataChanged subscription when the result
        /// changes. It also invalidates the cached auto range and re-announces IsFloat and
        /// CanChangeBitRange.
        /// </summary>
        public ImageDocument Document
        {
            get
            {
                if (imageView != null)
                {
                    var result = imageView.Data as ImageDocument;
                    var viewerPlugin = imageView.ViewerPlugin as ViewerPlugin;
                    if (viewerPlugin != null && result != null)
                    {
                        ImageAccessor accessor = viewerPlugin.GetRenderImageAccessor(result.Bounds);

                        if (accessor != null)
                        {
                            var documentFromAccessor = accessor.Container as ImageDocument;

                            if (documentFromAccessor != null)
                            {
                                result = documentFromAccessor;
                            }
                        }
                    }

                    // A new document makes the cached auto range stale, because its data or bit
                    // depth may differ.
                    if (document != result)
                    {
                        if (document != null)
                        {
                            document.DataChanged -= Document_DataChanged;
                        }

                        document = result;

                        if (document != null)
                        {
                            document.DataChanged += Document_DataChanged;
                        }

                        isAutoRangeHighValid = false;
                        OnPropertyChanged("IsFloat");
                        OnPropertyChanged("CanChangeBitRange");
                    }

                    return document;
                }

                // Without a viewer the subscription is dropped and the cache cleared, so a later
                // viewer starts fresh.
                if (document != null)
                {
                    document.DataChanged -= Document_DataChanged;
                }

                document = null;
                return null;
            }
        }

        public bool IsMultiChannel
        {
            get { return currentDisplaySetting != null && currentDisplaySetting.IsMultiChannel; }
        }

        /// <summary>
        /// The selected channel's histogram upper bound. In merged state it is the largest bound of
        /// any channel (0 with no channels), and 1 without a display setting.
        /// </summary>
        public double HistogramRangeHigh
        {
            get
            {
                if (SelectedChannel != null)
                {
                    return SelectedChannel.Histogram.RangeHigh;
                }

                if (currentDisplaySetting != null)
                {
                    double result = 0;

                    foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                    {
                        if (result < channel.Histogram.RangeHigh)
                        {
                            result = channel.Histogram.RangeHigh;
                        }
                    }

                    return result;
                }

                return 1;
            }
        }

        public double HistogramRangeLow
        {
            get { return 0; }
        }

        /// <summary>
        /// Writing the range also stores it in the display setting and marks the document, unless
        /// isDisplaySettingLocked says the value came from there.
        /// </summary>
        public string Range
        {
            get { return range; }
            set
            {
                if (range != value)
                {
                    range = value;
                    OnPropertyChanged("Range");

                    if (!isDisplaySettingLocked && currentDisplaySetting != null)
                    {
                        currentDisplaySetting.HistogramRange = range;
                        SetDocumentMetadataModified();
                    }

                    // Choosing "Auto" computes the range at once. SetAutoRange then finds Range
                    // already "Auto" and does not assign it again.
                    if (range.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                    {
                        SetAutoRange();
                    }
                }
            }
        }

        #endregion

        public static void ShowWindowDisplaySettingManager()
        {
            ApplicationContext.ShowWindow("DisplaySettingManager");
        }

        /// <summary>
        /// With a channel selected, the channel applies the gamma itself, and the change returns
        /// through SelectedChannel_PropertyChanged. In merged state only channels not already at
        /// 0.45 are changed.
        /// </summary>
        public void SetGamma045()
        {
            if (selectedChannel != null)
            {
                selectedChannel.SetGamma045();
            }
            else if (currentDisplaySetting != null)
            {
                bool isModified = false;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (channel.Gamma != 0.45)
                    {
                        isModified = true;
                        channel.SetGamma045();
                    }
                }

                // The field is set directly so that the Gamma setter does not push the value to
                // every channel a second time and mark the document.
                gamma = 0.45;
                OnPropertyChanged("Gamma");

                // SetModified is called only when at least one channel actually changed.
                if (isModified)
                {
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Same pattern as SetGamma045, with a gamma of 1.
        /// </summary>
        public void SetGamma1()
        {
            if (selectedChannel != null)
            {
                selectedChannel.SetGamma1();
            }
            else if (currentDisplaySetting != null)
            {
                bool isModified = false;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (channel.Gamma != 1)
                    {
                        isModified = true;
                        channel.SetGamma1();
                    }
                }

                gamma = 1;
                OnPropertyChanged("Gamma");

                if (isModified)
                {
                    SetModified();
                }
            }
        }

        /// <summary>
        /// Restores the panel defaults, then resets each affected channel to the window
        /// 0..maxRangeHigh and picks a bit range to match.
        /// </summary>
        public void Reset()
        {
            IsSkipEnabled = false;
            IsAutoApplyEnabled = false;
            LowerBestFitThreshold = 2;
            UpperBestFitThreshold = 0.01;
            // Log scaling returns to the application-wide option rather than to a fixed value.
            IsLogEnabled = ApplicationOptions.IsHistogramLogScaled;

            if (currentDisplaySetting == null)
            {
                return;
            }

            double maxRangeHigh = MaxRangeHigh;

            ImageDocument doc = Document;

            // For integer images the reset window is the document's data bit range rather than the
            // channel maximum. For example, 12-bit data in a 16-bit pixel type gives 4096/65536 =
            // 0.0625.
            if (doc != null && !IsFloat)
            {
                maxRangeHigh = GetMaxRangeHigh(doc);
            }

            if (selectedChannel != null)
            {
                selectedChannel.Reset(0, maxRangeHigh);
            }
            else
            {
                ChannelSetting channel = null;

                for (int i = 0, count = currentDisplaySetting.Channels.Count; i < count; i++)
                {
                    channel = currentDisplaySetting.Channels[i];
                    channel.Reset(0, maxRangeHigh);
                }

                // After the loop, channel holds the last channel, whose reset gamma is taken as
                // the merged gamma; with no channels it is 1.
                gamma = channel != null ? channel.Gamma : 1;
                OnPropertyChanged("Gamma");

                // Fields are set directly, so the cleared spline state is not pushed back into the
                // channels that were just reset.
                isSplineMode = false;
                OnPropertyChanged("IsSplineMode");

                splinePoints = null;
                OnPropertyChanged("SplinePoints");
            }

            // Not locked, so the chosen Range is also written into the display setting.
            UpdateRangeMode(maxRangeHigh);
            ScheduleInvalidateThumbnail();
            SetModified();
        }

        /// <summary>
        /// In merged state only channels with a spline or with a gamma other than 1 are changed.
        /// The panel gamma becomes 1 in every case, even without a display setting.
        /// </summary>
        public void SetLinear()
        {
            if (selectedChannel != null)
            {
                selectedChannel.SetLinear();
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (channel.SplinePoints != null || channel.Gamma != 1)
                    {
                        channel.SetLinear();
                    }
                }
            }

            gamma = 1;
            OnPropertyChanged("Gamma");
        }

        /// <summary>
        /// Sets black and white to the occurring intensity extremes. The document is marked only if
        /// some window moved or, in merged state, some channel lost auto-apply.
        /// </summary>
        public void SetMinMax()
        {
            if (selectedChannel != null)
            {
                bool isSetMinMax = SetMinMax(selectedChannel);

                if (isSetMinMax)
                {
                    SetDocumentMetadataModified();
                }
            }
            else if (currentDisplaySetting != null)
            {
                bool isSetMinMax;
                bool result = false;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    // Channels that are not available are skipped and keep their window and
                    // auto-apply flag.
                    if (channel.IsAvailable)
                    {
                        isSetMinMax = SetMinMax(channel);

                        // A manual Min/Max in merged state switches per-channel auto-apply off,
                        // and that alone counts as a change.
                        if (channel.IsAutoApplyEnabled)
                        {
                            channel.IsAutoApplyEnabled = false;
                            isSetMinMax = true;
                        }

                        if (isSetMinMax)
                        {
                            result = true;
                        }
                    }
                }

                if (result)
                {
                    SetDocumentMetadataModified();
                }
            }
        }

        /// <summary>
        /// Like SetMinMax, but skips dark and bright areas by threshold. In merged state the panel
        /// thresholds are copied into each channel first, while a single selected channel keeps its
        /// own.
        /// </summary>
        public void SetBestFit()
        {
            if (selectedChannel != null)
            {
                bool isSetBestFit = SetBestFit(selectedChannel, false);

                if (isSetBestFit)
                {
                    SetDocumentMetadataModified();
                }
            }
            else if (currentDisplaySetting != null)
            {
                bool isSetBestFit;
                bool result = false;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (channel.IsAvailable)
                    {
                        isSetBestFit = SetBestFit(channel, true);

                        if (channel.IsAutoApplyEnabled)
                        {
                            channel.IsAutoApplyEnabled = false;
                            isSetBestFit = true;
                        }

                        if (isSetBestFit)
                        {
                            result = true;
                        }
                    }
                }

                if (result)
                {
                    SetDocumentMetadataModified();
                }
            }
        }

        /// <summary>
        /// Sets every channel's histogram range to 0..autoRangeHigh. For integer images the value
        /// is the highest normalized intensity found in the whole document, computed once and
        /// cached.
        /// </summary>
        public void SetAutoRange()
        {
            if (imageView == null || currentDisplaySetting == null)
            {
                return;
            }

            bool isFloat = IsFloat;

            if (!isAutoRangeHighValid)
            {
                // Float images start from 1 and are then raised per channel in the loop below, so
                // the cache only holds the starting point.
                if (isFloat)
                {
                    autoRangeHigh = 1;
                }
                else
                {
                    autoRangeHigh = GetAutoRangeHigh();
                }

                isAutoRangeHighValid = true;
            }

            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
            {
                if (isFloat)
                {
                    autoRangeHigh = Math.Max(autoRangeHigh, 63 / channel.ComponentHighValue);
                }

                channel.SetHistogramRange(0, autoRangeHigh);
            }

            // Records the choice. The Range setter calls back here, but this check keeps that from
            // happening when Range is already "Auto".
            if (!Range.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                Range = "Auto";
            }
        }

        public void Copy()
        {
            if (Viewer != null)
            {
                Viewer.CopyDisplaySetting();
            }
        }


        public void Paste()
        {
            if (Viewer != null)
            {
                Viewer.PasteDisplaySetting();
            }
        }

        public void PasteDisplaySettingIncludingColor()
        {
            if (Viewer != null)
            {
                Viewer.PasteDisplaySettingIncludingColor();
            }
        }

        public void ExportDisplaySetting()
        {
            if (Viewer != null)
            {
                Viewer.ExportDisplaySetting();
            }
        }

        public void ImportDisplaySetting()
        {
            if (Viewer != null)
            {
                Viewer.ImportDisplaySetting();
            }
        }

        public void ImportDisplaySettingIncludingColor()
        {
            if (Viewer != null)
            {
                Viewer.ImportDisplaySettingIncludingColor();
            }
        }


        /// <summary>
        /// Returns the channel only when exactly one is marked selected; none or several yield
        /// null.
        /// </summary>
        private static ChannelSetting GetSingleSelectedChannel(ChannelSettingCollection channelCollection)
        {
            int count = 0;
            ChannelSetting channel = null;

            foreach (ChannelSetting ch in channelCollection)
            {
                if (ch.IsSelected)
                {
                    count++;
                    channel = ch;
                }
            }

            if (count == 1)
            {
                return channel;
            }

            return null;
        }

        /// <summary>
        /// Metadata that reports fewer than 8 bits per component is not used for the pixel type;
        /// the document's own pixel type is used instead.
        /// </summary>
        private static PixelType GetPixelType(ImageDocument imageDocument)
        {
            InformationImageMetadata image = imageDocument.Metadata.Information.Image;

            if (image.ComponentBitCount < 8)
            {
                return imageDocument.PixelType;
            }

            return image.PixelType;
        }

        /// <summary>
        /// The data bit count from metadata. Below 8 it falls back to the bit count of the
        /// document's pixel type.
        /// </summary>
        private static int GetComponentBitCount(ImageDocument imageDocument)
        {
            InformationImageMetadata image = imageDocument.Metadata.Information.Image;

            int result = image.ComponentBitCount;

            if (result < 8)
            {
                result = PixelHelper.GetComponentBitCount(imageDocument.PixelType);
            }

            return result;
        }

        /// <summary>
        /// Returns the data bits as a fraction of the pixel type's full range, 2^cbc / 2^typeBits.
        /// A new pixel type maximum also resets minValue to 0, sets maxValue, and re-announces the
        /// values that depend on them.
        /// </summary>
        private double GetMaxRangeHigh(ImageDocument imageDocument)
        {
            int cbc = GetComponentBitCount(imageDocument);
            PixelType pixelType = GetPixelType(imageDocument);

            double newMaxValue = PixelHelper.GetMaxValue(pixelType);

            if (maxValue != newMaxValue)
            {
                minValue = 0;
                maxValue = newMaxValue;

                OnPropertyChanged("MaxValue");
                OnPropertyChanged("LowValue");
                OnPropertyChanged("HighValue");
                OnPropertyChanged("CurrentMaxLowValue");
                OnPropertyChanged("CurrentMinHighValue");
            }

            int pixelTypeBitCount = PixelHelper.GetComponentBitCount(pixelType);

            // For example, 12 data bits in a 16-bit type give 4096/65536 = 0.0625, and
            // UpdateRangeMode maps that to "12".
            return (1 << cbc) / (double)(1 << pixelTypeBitCount);
        }

        /// <summary>
        /// Scans every channel over every T and Z plane of the document and returns the largest
        /// ratio of the highest occurring intensity to the channel's ComponentHighValue, capped at
        /// 1.
        /// </summary>
        private double GetAutoRangeHigh()
        {
            var doc = imageView.Data as ImageDocument;

            if (doc == null)
            {
                return 1;
            }

            double result = 0;
            SubsetBounds doc_bounds = doc.Bounds;
            // A clone, so stepping StartC, StartT and StartZ below does not change the viewer's
            // bounds.
            SubsetBounds vw_bounds = imageView.ImageAccessorBounds.Clone();
            int vw_startT = vw_bounds.StartT;
            int vw_startZ = vw_bounds.StartZ;
            var histogram = new ChannelHistogram();

            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
            {
                int ch = currentDisplaySetting.Channels.IndexOf(channel);
                vw_bounds.StartC = ch;
                vw_bounds.SizeC = 1;

                vw_bounds.StartT = doc_bounds.StartT;

                // T and Z are walked by incrementing the start indices from the document origin,
                // one plane per step.
                for (int t = 0; t < doc_bounds.SizeT; t++)
                {
                    vw_bounds.StartZ = doc_bounds.StartZ;

                    for (int z = 0; z < doc_bounds.SizeZ; z++)
                    {
                        // For the plane the viewer already shows, the channel's existing
                        // full-range histogram is reused instead of reading the plane again.
                        if (vw_bounds.StartT == vw_startT && vw_bounds.StartZ == vw_startZ)
                        {
                            // Comparing against result × ComponentHighValue avoids dividing before
                            // the value is known to be larger.
                            if (channel.FullRangeHistogram.MaxComponentValueWithNonZeroFrequency >
                                result * channel.ComponentHighValue)
                            {
                                result = channel.FullRangeHistogram.MaxComponentValueWithNonZeroFrequency / channel.ComponentHighValue;
                            }
                        }
                        else
                        {
                            ImageAccessor accessor = doc.CreateAccessor(vw_bounds);

                            // One ChannelHistogram instance is reused for every plane, and each
                            // Update refills it from the plane's accessor.
                            histogram.Update(accessor, 0, 1, channel.ComponentLowValue, channel.ComponentHighValue);

                            if (histogram.MaxComponentValueWithNonZeroFrequency >
                                result * channel.ComponentHighValue)
                            {
                                result = histogram.MaxComponentValueWithNonZeroFrequency / channel.ComponentHighValue;
                            }
                        }

                        // A ratio of 1 is the full range, so the Z scan for this T stops.
                        if (result >= 1)
                        {
                            result = 1;
                            break;
                        }

                        vw_bounds.StartZ++;
                    }

                    vw_bounds.StartT++;
                }
            }

            return result;
        }

        /// <summary>
        /// Reacts to the three viewer properties this class depends on; other property changes are
        /// ignored.
        /// </summary>
        private void Viewer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (imageView == null)
            {
                return;
            }

            if (e.PropertyName.Equals("Data", StringComparison.Ordinal))
            {
                NotifyForDataChanges();
            }
            else if (e.PropertyName.Equals("DisplaySetting", StringComparison.Ordinal))
            {
                // Rebinds only when the instance changes, so a repeated notification for the same
                // display setting does not reset the selection.
                if (currentDisplaySetting != imageView.DisplaySetting)
                {
                    UpdateCurrentDisplaySettingFromViewer();
                    SetSelectedChannelFromCurrentDisplaySetting();
                }
            }
            else if (e.PropertyName.Equals("ImageDocumentBounds", StringComparison.Ordinal))
            {
                // New bounds can show other data, so the range is recomputed from scratch.
                isHistogramRangeEqualized = false;
                UpdateHistogramRange();
            }
        }

        /// <summary>
        /// A Units or Attachment change can alter the bit depth or reference subsets, so it drops
        /// the cached auto range and refreshes everything. A Data change only needs the range
        /// recomputed. Both can apply to one event.
        /// </summary>
        private void Document_DataChanged(object sender, EventArgs eventArgs)
        {
            DataChangedEventArgs e = eventArgs as DataChangedEventArgs ?? new DataChangedEventArgs(DataChangeHints.All);
            if (((DataChangeHints.Units | DataChangeHints.Attachment) & e.Hints) != DataChangeHints.None)
            {
                isAutoRangeHighValid = false;

                if (IsFloat)
                {
                    isHistogramRangeEqualized = false;
                    UpdateHistogramRange();
                }

                NotifyForDataChanges();
            }

            if ((e.Hints & DataChangeHints.Data) != DataChangeHints.None)
            {
                isHistogramRangeEqualized = false;
                UpdateHistogramRange();
            }
        }

        /// <summary>
        /// Mirrors a changed property of the selected channel into the matching panel property. The
        /// pending flag makes those setters treat the change as coming from the channel.
        /// </summary>
        private void SelectedChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (isChannelPropertyChangedLocked)
            {
                return;
            }

            isChannelPropertyChangedPending = true;

            try
            {
                if (e.PropertyName.Equals("ModificationId", StringComparison.Ordinal))
                {
                    // A ModificationId change re-announces the whole channel so that bindings on
                    // SelectedChannel refresh.
                    OnPropertyChanged("SelectedChannel");
                }
                else if (selectedChannel != null)
                {
                    if (e.PropertyName.Equals("Gamma", StringComparison.Ordinal))
                    {
                        Gamma = selectedChannel.Gamma;
                    }
                    else if (e.PropertyName.Equals("Low", StringComparison.Ordinal))
                    {
                        Low = selectedChannel.Low;
                    }
                    else if (e.PropertyName.Equals("High", StringComparison.Ordinal))
                    {
                        High = selectedChannel.High;
                    }
                    else if (e.PropertyName.Equals("IsSplineMode", StringComparison.Ordinal))
                    {
                        IsSplineMode = selectedChannel.IsSplineMode;
                    }
                    else if (e.PropertyName.Equals("SplinePoints", StringComparison.Ordinal))
                    {
                        // Goes through SetSplinePoints, so the panel gets its own clone of the
                        // channel's points.
                        SetSplinePoints(selectedChannel.SplinePoints);
                    }
                    else if (e.PropertyName.Equals("LowerBestFitThreshold", StringComparison.Ordinal))
                    {
                        LowerBestFitThreshold = selectedChannel.LowerBestFitThreshold;
                    }
                    else if (e.PropertyName.Equals("UpperBestFitThreshold", StringComparison.Ordinal))
                    {
                        UpperBestFitThreshold = selectedChannel.UpperBestFitThreshold;
                    }
                    else if (e.PropertyName.Equals("IsAutoApplyEnabled", StringComparison.Ordinal))
                    {
                        IsAutoApplyEnabled = selectedChannel.IsAutoApplyEnabled;
                    }
                    else if (e.PropertyName.Equals("AutoApplyMode", StringComparison.Ordinal))
                    {
                        SelectedAutoMode = selectedChannel.AutoApplyMode;
                    }
                    else if (e.PropertyName.Equals("HistogramRange", StringComparison.Ordinal))
                    {
                        OnPropertyChanged("HistogramRangeHigh");
                        OnPropertyChanged("HistogramRangeLow");
                    }
                }
            }
            finally
            {
                isChannelPropertyChangedPending = false;
            }
        }

        /// <summary>
        /// Reacts to display setting changes. The handler is attached and detached through
        /// RegisterToDisplaySetting and UnregisterFromDisplaySetting.
        /// </summary>
        private void DisplaySetting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (currentDisplaySetting == null)
            {
                return;
            }

            if (e.PropertyName.Equals("SelectedChannel", StringComparison.Ordinal))
            {
                SetSelectedChannelFromCurrentDisplaySetting();
            }
            else if (e.PropertyName.Equals("MergeChannels", StringComparison.Ordinal))
            {
                // The lock keeps IsMergedState from calling SelectAllChannels, which would set
                // MergeChannels again and loop back here.
                isDisplaySettingLocked = true;

                try
                {
                    if (currentDisplaySetting.MergeChannels)
                    {
                        // A merge with exactly one channel marked selected behaves as
                        // single-channel editing of that channel.
                        ChannelSetting channel = GetSingleSelectedChannel(currentDisplaySetting.Channels);

                        if (channel != null)
                        {
                            SelectedChannel = channel;
                        }
                        else
                        {
                            IsMergedState = true;
                        }
                    }
                    else
                    {
                        IsMergedState = false;
                    }
                }
                finally
                {
                    isDisplaySettingLocked = false;
                }
            }
            else if (e.PropertyName.Equals("CurrentImageAccessor", StringComparison.Ordinal))
            {
                // Float ranges depend on the current image accessor's data, so they are
                // recomputed; integer ranges do not change here.
                if (IsFloat)
                {
                    UpdateHistogramRange();
                }
            }
            else if (e.PropertyName.Equals("IsMultiChannel", StringComparison.Ordinal))
            {
                OnPropertyChanged("IsMultiChannel");
            }
            else if (e.PropertyName.Equals("HistogramRange", StringComparison.Ordinal))
            {
                // Adopts the stored range under the lock, so it is not written back.
                SetRangeFromCurrentDisplaySetting();
            }
        }

        /// <summary>
        /// Handles events from every channel of the display setting. It keeps the merged aggregates
        /// current and follows the IsSelected changes that drive selection in merge mode.
        /// </summary>
        private void Channel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (isChannelPropertyChangedLocked)
            {
                return;
            }

            isChannelPropertyChangedPending = true;

            try
            {
                if (e.PropertyName.Equals("IsSelected", StringComparison.Ordinal))
                {
                    if (currentDisplaySetting != null)
                    {
                        if (currentDisplaySetting.MergeChannels)
                        {
                            // In merge mode, one selected channel becomes SelectedChannel; any
                            // other count yields null, which is merged state.
                            ChannelSetting channel =
                                GetSingleSelectedChannel(currentDisplaySetting.Channels);
                            SelectedChannel = channel;
                        }
                    }
                }
                else if (e.PropertyName.Equals("Low", StringComparison.Ordinal))
                {
                    // SetLowFromChannels writes the field directly, so the Low setter does not
                    // rescale channels here. SetModified is called only in merged state when the
                    // aggregate low stayed the same.
                    double lowValue = low;
                    SetLowFromChannels();

                    if (IsMergedState && low == lowValue)
                    {
                        SetModified();
                    }
                }
                else if (e.PropertyName.Equals("High", StringComparison.Ordinal))
                {
                    double highValue = high;
                    SetHighFromChannels();

                    if (IsMergedState && high == highValue)
                    {
                        SetModified();
                    }
                }
                else if (e.PropertyName.Equals("Gamma", StringComparison.Ordinal))
                {
                    if (IsMergedState)
                    {
                        SetModified();
                    }
                }
                else if (SelectedChannel == null)
                {
                    if (e.PropertyName.Equals("HistogramRange", StringComparison.Ordinal))
                    {
                        OnPropertyChanged("HistogramRangeHigh");
                        OnPropertyChanged("HistogramRangeLow");
                    }
                }
            }
            finally
            {
                isChannelPropertyChangedPending = false;
            }

            // Runs after the try block, so color and palette changes mark the document even while
            // a channel event is pending; a locked event has already returned above.
            switch (e.PropertyName)
            {
                case "ColorMode":
                case "Color":
                case "PaletteName":
                    {
                        SetDocumentMetadataModified();
                        break;
                    }
            }
        }

        /// <summary>
        /// Makes the mode items behave like radio buttons: selecting one clears the others and sets
        /// SelectedAutoMode. The lock ignores the IsSelected events this handler raises itself.
        /// </summary>
        private void MappingModeItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (isAutoSelectionLocked)
            {
                return;
            }

            isAutoSelectionLocked = true;

            try
            {
                var item = sender as AutoMappingModeItem;

                if (item != null && (e.PropertyName.Equals("IsSelected", StringComparison.Ordinal)))
                {
                    foreach (AutoMappingModeItem mappingModeItem in autoMappingModeItems)
                    {
                        if (mappingModeItem != item)
                        {
                            mappingModeItem.IsSelected = false;
                        }
                    }

                    item.IsSelected = true;
                    SelectedAutoMode = item.AutoMode;
                }
            }
            finally
            {
                isAutoSelectionLocked = false;
            }
        }

        /// <summary>
        /// Only marks the matching item. The item's event handler then clears the others, and this
        /// method does nothing while that handler runs.
        /// </summary>
        private void UpdateAutoMappingModeItems()
        {
            if (isAutoSelectionLocked)
            {
                return;
            }

            foreach (AutoMappingModeItem mappingModeItem in autoMappingModeItems)
            {
                if (mappingModeItem.AutoMode == selectedAutoMode)
                {
                    mappingModeItem.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Re-announces range and type properties and reloads Low and High from the selection.
        /// Merged state derives auto-apply from all channels; a selected channel's settings are
        /// copied through the setters, which write back the same values.
        /// </summary>
        private void UpdatePropertiesFromChannelSelection()
        {
            OnPropertyChanged("IsMergedState");
            OnPropertyChanged("MaxValue");
            OnPropertyChanged("MinValue");
            OnPropertyChanged("CanChangeBitRange");
            OnPropertyChanged("IsFloat");
            OnPropertyChanged("HistogramRangeLow");
            OnPropertyChanged("HistogramRangeHigh");

            SetLowFromChannels();
            SetHighFromChannels();

            if (selectedChannel == null)
            {
                if (currentDisplaySetting != null)
                {
                    bool isAutoApply = true;

                    foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                    {
                        if (!channel.IsAutoApplyEnabled)
                        {
                            isAutoApply = false;
                            break;
                        }
                    }

                    // Auto-apply counts as on in merged state only if every channel has it on;
                    // with no channels the result is true.
                    isAutoApplyEnabled = isAutoApply ? true : false;
                    OnPropertyChanged("IsAutoApplyEnabled");
                    OnPropertyChanged("IsThresholdApplicable");
                    OnPropertyChanged("CurrentMaxLowValue");
                    OnPropertyChanged("CurrentMinHighValue");
                }
            }
            else
            {
                // Modified marking is off while copying, so loading a channel's values does not
                // flag the document. The flag is left enabled afterwards whatever it was before.
                isSetDocumentModifiedEnabled = false;
                LowerBestFitThreshold = selectedChannel.LowerBestFitThreshold;
                UpperBestFitThreshold = selectedChannel.UpperBestFitThreshold;
                SelectedAutoMode = selectedChannel.AutoApplyMode;
                IsAutoApplyEnabled = selectedChannel.IsAutoApplyEnabled;
                Gamma = selectedChannel.Gamma;
                IsSplineMode = selectedChannel.IsSplineMode;
                SetSplinePoints(selectedChannel.SplinePoints);
                isSetDocumentModifiedEnabled = true;
            }
        }

        /// <summary>
        /// Stores a clone from CloneCurrentValue, so the panel never shares the channel's
        /// PointCollection instance.
        /// </summary>
        private void SetSplinePoints(PointCollection splinePoints)
        {
            if (splinePoints != null)
            {
                SplinePoints = splinePoints.CloneCurrentValue();
            }
            else
            {
                SplinePoints = null;
            }
        }

        /// <summary>
        /// Merged black point is the smallest channel low, starting from 1, so an empty channel
        /// list gives 1. The field is written directly, so no channel is rescaled.
        /// </summary>
        private void SetLowFromChannels()
        {
            if (selectedChannel != null)
            {
                low = selectedChannel.Low;
            }
            else if (currentDisplaySetting != null)
            {
                double result = 1;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (result > channel.Low)
                    {
                        result = channel.Low;
                    }
                }

                low = result;
            }

            OnPropertyChanged("Low");
            OnPropertyChanged("LowValue");
            OnPropertyChanged("LowValueString");
            OnPropertyChanged("CurrentMinHighValue");
        }

        /// <summary>
        /// Merged white point is the largest channel high, starting from 0, so an empty channel
        /// list gives 0.
        /// </summary>
        private void SetHighFromChannels()
        {
            if (selectedChannel != null)
            {
                high = selectedChannel.High;
            }
            else if (currentDisplaySetting != null)
            {
                double result = 0;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    if (result < channel.High)
                    {
                        result = channel.High;
                    }
                }

                high = result;
            }

            OnPropertyChanged("High");
            OnPropertyChanged("HighValue");
            OnPropertyChanged("HighValueString");
            OnPropertyChanged("CurrentMaxLowValue");
        }

        private void UpdateIsHistogramLogScaledInDisplaySetting()
        {
            if (currentDisplaySetting != null)
            {
                currentDisplaySetting.IsHistogramLogScaled = isLogEnabled;
            }
        }


        private void UpdateGammaInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.Gamma = gamma;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.Gamma = gamma;
                }
            }
        }

        /// <summary>
        /// Marks the document's metadata modified and schedules a thumbnail refresh. This is
        /// skipped while loading state, without a viewer or image document, or while the document
        /// has an update pending.
        /// </summary>
        private void SetDocumentMetadataModified()
        {
            if (!isSetDocumentModifiedEnabled)
            {
                return;
            }

            if (imageView != null)
            {
                var doc = imageView.Data as ImageDocument;

                if (doc != null && !doc.IsUpdatePending)
                {
                    doc.IsMetadataModified = true;
                    ScheduleInvalidateThumbnail();
                }
            }
        }

        /// <summary>
        /// Starts the 500 ms timer on first use. Later calls before the tick reuse the same timer
        /// instead of creating another.
        /// </summary>
        private void ScheduleInvalidateThumbnail()
        {
            if (!timerPending)
            {
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Tick += Timer_Tick;
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                }

                timer.Start();
            }
        }

        /// <summary>
        /// Stops and discards the timer before invalidating the viewer's current document
        /// thumbnail, so the next ScheduleInvalidateThumbnail builds a new one.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();
            timer.Tick -= Timer_Tick;

            ImageDocument doc = imageView != null ? imageView.Data as ImageDocument : null;

            if (doc != null)
            {
                doc.InvalidateThumbnail();
            }

            timerPending = false;
            timer = null;
        }

        /// <summary>
        /// Writes the new black point under the channel lock. In merged state each channel low is
        /// remapped linearly from the old merged window oldLow..oldHigh onto the current low..high,
        /// which keeps its relative position.
        /// </summary>
        private void UpdateLowInDataMapping(double oldLow, double oldHigh)
        {
            isChannelPropertyChangedLocked = true;

            try
            {
                if (selectedChannel != null)
                {
                    selectedChannel.Low = low;
                }
                else if (currentDisplaySetting != null)
                {
                    // Scale of the window change. For example, an old window of 0..1 narrowed to
                    // 0..0.5 gives 0.5, so a channel low of 0.2 becomes 0.1.
                    double factor = (high - low) / (oldHigh - oldLow);

                    foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                    {
                        channel.Low = factor * (channel.Low - oldLow) + Low;
                    }
                }
            }
            finally
            {
                isChannelPropertyChangedLocked = false;
            }
        }

        /// <summary>
        /// Counterpart for channel highs, using the same factor and offset. For example, with old
        /// window 0..1 and new 0..0.5, a channel high of 0.8 becomes 0.4.
        /// </summary>
        private void UpdateHighInDataMapping(double oldLow, double oldHigh)
        {
            isChannelPropertyChangedLocked = true;

            try
            {
                if (selectedChannel != null)
                {
                    selectedChannel.High = high;
                }
                else if (currentDisplaySetting != null)
                {
                    double factor = (high - low) / (oldHigh - oldLow);

                    foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                    {
                        channel.High = factor * (channel.High - oldLow) + Low;
                    }
                }
            }
            finally
            {
                isChannelPropertyChangedLocked = false;
            }
        }

        /// <summary>
        /// Fires on in-place edits of the current collection and pushes the same instance to the
        /// channels.
        /// </summary>
        private void SplinePoints_Changed(object sender, EventArgs e)
        {
            UpdateSplinePointsInDataMapping();
            OnPropertyChanged("SplinePoints");
            SetDocumentMetadataModified();
        }

        private void UpdateAutoApplyModeInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.AutoApplyMode = selectedAutoMode;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.AutoApplyMode = selectedAutoMode;
                }
            }
        }


        private void UpdateIsAutoApplyEnabledInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.IsAutoApplyEnabled = isAutoApplyEnabled;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.IsAutoApplyEnabled = isAutoApplyEnabled;
                }
            }
        }

        private void UpdateIsSplineModeInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.IsSplineMode = isSplineMode;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.IsSplineMode = isSplineMode;
                }
            }
        }

        private void UpdateSplinePointsInDataMapping()
        {
            // Locked because assigning SplinePoints to a channel would otherwise return through
            // SelectedChannel_PropertyChanged, and SetSplinePoints would replace the collection
            // being edited with a clone.
            isChannelPropertyChangedLocked = true;

            try
            {
                if (selectedChannel != null)
                {
                    selectedChannel.SplinePoints = splinePoints;
                }
                else if (currentDisplaySetting != null)
                {
                    foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                    {
                        channel.SplinePoints = splinePoints;
                    }
                }
            }
            finally
            {
                isChannelPropertyChangedLocked = false;
            }
        }


        private void UpdateLowerBestFitThresholdInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.LowerBestFitThreshold = lowerBestFitThreshold;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.LowerBestFitThreshold = lowerBestFitThreshold;
                }
            }
        }

        private void UpdateUpperBestFitThresholdInDataMapping()
        {
            if (selectedChannel != null)
            {
                selectedChannel.UpperBestFitThreshold = upperBestFitThreshold;
            }
            else if (currentDisplaySetting != null)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.UpperBestFitThreshold = upperBestFitThreshold;
                }
            }
        }

        /// <summary>
        /// Rebinds to the viewer's display setting. Handlers are removed from the old setting
        /// before the swap and added to the new one afterwards, and modified marking is off
        /// throughout.
        /// </summary>
        private void UpdateCurrentDisplaySettingFromViewer()
        {
            isSetDocumentModifiedEnabled = false;
            UnregisterFromDisplaySetting();

            if (imageView == null)
            {
                currentDisplaySetting = null;
            }
            else
            {
                currentDisplaySetting = imageView.DisplaySetting;

                if (currentDisplaySetting != null)
                {
                    // An unset log scale flag is filled from the application option, so Value is
                    // never read on an empty nullable.
                    if (currentDisplaySetting.IsHistogramLogScaled == null)
                    {
                        currentDisplaySetting.IsHistogramLogScaled = ApplicationOptions.IsHistogramLogScaled;
                    }

                    isLogEnabled = currentDisplaySetting.IsHistogramLogScaled.Value;
                    OnPropertyChanged("IsLogEnabled");

                    // The range is always recomputed for a new display setting.
                    isHistogramRangeEqualized = false;
                    UpdateHistogramRange();
                }
            }

            RegisterToDisplaySetting();

            OnPropertyChanged("MaxRangeHigh");
            OnPropertyChanged("DisplaySetting");
            OnPropertyChanged("IsMultiChannel");

            isSetDocumentModifiedEnabled = true;
        }

        /// <summary>
        /// Subscribes to the display setting, its channel collection and every current channel, so
        /// channels added later are handled by Channels_CollectionChanged.
        /// </summary>
        private void RegisterToDisplaySetting()
        {
            if (currentDisplaySetting != null)
            {
                currentDisplaySetting.PropertyChanged += DisplaySetting_PropertyChanged;
                currentDisplaySetting.Channels.CollectionChanged += Channels_CollectionChanged;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.PropertyChanged += Channel_PropertyChanged;
                }
            }
        }
        private void UnregisterFromDisplaySetting()
        {
            if (currentDisplaySetting != null)
            {
                currentDisplaySetting.PropertyChanged -= DisplaySetting_PropertyChanged;
                currentDisplaySetting.Channels.CollectionChanged -= Channels_CollectionChanged;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.PropertyChanged -= Channel_PropertyChanged;
                }
            }
        }

        private void Channels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // After a Reset the channel list is re-subscribed. Removing first keeps a channel that
            // was already subscribed from getting the handler twice.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    channel.PropertyChanged -= Channel_PropertyChanged;
                    channel.PropertyChanged += Channel_PropertyChanged;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems != null)
                {
                    foreach (object o in e.OldItems)
                    {
                        var channel = o as ChannelSetting;

                        if (o != null)
                        {
                            channel.PropertyChanged -= Channel_PropertyChanged;
                        }
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (object o in e.NewItems)
                    {
                        var channel = o as ChannelSetting;

                        if (o != null)
                        {
                            channel.PropertyChanged += Channel_PropertyChanged;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Marks every channel selected and sets MergeChannels with this class unsubscribed, so
        /// those changes do not come back through Channel_PropertyChanged or
        /// DisplaySetting_PropertyChanged.
        /// </summary>
        private void SelectAllChannels()
        {
            if (currentDisplaySetting == null)
            {
                return;
            }

            UnregisterFromDisplaySetting();

            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
            {
                channel.IsSelected = true;
            }

            currentDisplaySetting.MergeChannels = true;
            RegisterToDisplaySetting();
        }

        private void InitializeAutoMappingModeItems()
        {
            autoMappingModeItems = new ObservableCollection<AutoMappingModeItem>();

            var item = new AutoMappingModeItem(MinMaxString, AutoMappingMode.MinMax,
                                                     MinMaxToolTipText);
            // Subscribed before IsSelected is set, so the handler runs while the collection holds
            // only this item. Its SelectedAutoMode assignment matches the default and changes
            // nothing.
            item.PropertyChanged += MappingModeItem_PropertyChanged;
            autoMappingModeItems.Add(item);
            item.IsSelected = true;

            item = new AutoMappingModeItem(BestFitString, AutoMappingMode.BestFit,
                                                     BestFitToolTipText);
            item.PropertyChanged += MappingModeItem_PropertyChanged;
            autoMappingModeItems.Add(item);
            selectedAutoMode = AutoMappingMode.MinMax;

            OnPropertyChanged("SelectedAutoMode");
            OnPropertyChanged("IsThresholdApplicable");
        }

        /// <summary>
        /// Applies Min/Max from the current plane when that subset is chosen or when auto-apply is
        /// on; otherwise it uses the chosen reference subset. Returns whether the channel's window
        /// moved.
        /// </summary>
        private bool SetMinMax(ChannelSetting channel)
        {
            double previousLow = channel.Low;
            double previousHigh = channel.High;

            if (selectedReferenceSubset == ReferenceDimensionalitySubset.Current2D || isAutoApplyEnabled)
            {
                channel.SetMinMax();
            }
            else
            {
                ApplyMinMaxForReferenceSubset(channel);
            }

            if (channel.Low != previousLow || channel.High != previousHigh)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Best Fit counterpart of SetMinMax. When updateThreshold is set, the panel thresholds are
        /// copied into the channel first.
        /// </summary>
        private bool SetBestFit(ChannelSetting channel, bool updateThreshold)
        {
            double previousLow = channel.Low;
            double previousHigh = channel.High;

            if (updateThreshold)
            {
                channel.LowerBestFitThreshold = lowerBestFitThreshold;
                channel.UpperBestFitThreshold = upperBestFitThreshold;
            }

            if (selectedReferenceSubset == ReferenceDimensionalitySubset.Current2D || isAutoApplyEnabled)
            {
                channel.SetBestFit();
            }
            else
            {
                ApplyBestFitForReferenceSubset(channel);
            }

            if (channel.Low != previousLow || channel.High != previousHigh)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Normalizes the subset's intensity extremes into 0..1 using the channel's component
        /// range. For example, with components 0..4095 and extremes 100 and 3000, Low becomes
        /// 100/4095 ≈ 0.024 and High becomes 3000/4095 ≈ 0.733.
        /// </summary>
        private void ApplyMinMaxForReferenceSubset(ChannelSetting channel)
        {
            ImageDocument doc = Document;

            if (doc != null)
            {
                ChannelHistogram histogram = channel.GetHistogramForReferenceSubset(selectedReferenceSubset,
                                                                                    doc);

                if (histogram != null)
                {
                    double maximum = histogram.MaxComponentValueWithNonZeroFrequency;
                    double minimum = histogram.MinComponentValueWithNonZeroFrequency;
                    double factor = 1.0 / (channel.ComponentHighValue - channel.ComponentLowValue);

                    channel.Low = factor * (minimum - channel.ComponentLowValue);
                    channel.High = factor * (maximum - channel.ComponentLowValue);
                }
            }
        }

        /// <summary>
        /// Lets the channel fit its window to the histogram of the reference subset. Nothing
        /// happens without a document or a histogram.
        /// </summary>
        private void ApplyBestFitForReferenceSubset(ChannelSetting channel)
        {
            ImageDocument doc = Document;

            if (doc != null)
            {
                ChannelHistogram histogram = channel.GetHistogramForReferenceSubset(selectedReferenceSubset,
                                                                                    doc);

                if (histogram != null)
                {
                    channel.SetBestFit(histogram);
                }
            }
        }

        /// <summary>
        /// Re-announces the type flags, then picks the float or integer path. Reading Document here
        /// also refreshes the cached document first.
        /// </summary>
        private void UpdateHistogramRange()
        {
            if (Document == null)
            {
                return;
            }

            bool isFloat = IsFloat;

            OnPropertyChanged("IsFloat");
            OnPropertyChanged("CanChangeBitRange");

            if (isFloat)
            {
                UpdateHistogramRangeForFloatImages();
            }
            else
            {
                UpdateHistogramRangeForIntegerImages();
            }
        }

        /// <summary>
        /// For integer images, uses the smaller of the channel maximum and the document's data bit
        /// ratio. A range stored in the display setting takes priority over that result.
        /// </summary>
        private void UpdateHistogramRangeForIntegerImages()
        {
            if (currentDisplaySetting == null || currentDisplaySetting.Channels.Count == 0)
            {
                return;
            }

            double maximum = MaxRangeHigh;

            ImageDocument doc = Document;

            if (doc != null)
            {
                double docMaximum = GetMaxRangeHigh(doc);

                maximum = Math.Min(maximum, docMaximum);
            }

            if (!string.IsNullOrEmpty(currentDisplaySetting.HistogramRange))
            {
                // A stored range that differs from the panel is adopted. Through the Range setter
                // this can also run SetAutoRange when the stored value is "Auto".
                if (range != currentDisplaySetting.HistogramRange)
                {
                    SetRangeFromCurrentDisplaySetting();
                    return;
                }

                if (range.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                {
                    SetAutoRange();
                    return;
                }

                // Apart from "Auto", the stored range must be a whole number of bits, because
                // int.Parse throws for any other text.
                int intRange = int.Parse(range);
                currentDisplaySetting.SetHistogramRange(intRange);
                // The early returns skip setting isHistogramRangeEqualized below.
                return;
            }
            else
            {
                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    double channelMaximum = channel.Histogram.RangeHigh;

                    if (channelMaximum != maximum)
                    {
                        channel.SetHistogramRange(0, maximum);
                    }

                    // maxValue grows to the largest channel ComponentHighValue, so value
                    // conversions cover every channel.
                    if(maxValue < channel.ComponentHighValue)
                    {
                        maxValue = channel.ComponentHighValue;
                        OnPropertyChanged("MaxValue");
                    }
                }

                // Locked so that the chosen Range is not written into the display setting, which
                // here had no range stored.
                UpdateRangeMode(maximum, true);
            }

            isHistogramRangeEqualized = true;
        }

        /// <summary>
        /// Chooses the bit range label from the normalized maximum; a maxValue of 255 always gives
        /// "8". For example, 0.25 is not above 1/4 but is above 1/16, so it gives "14". The lock
        /// flag decides whether Range is also written into the display setting.
        /// </summary>
        private void UpdateRangeMode(double maximum, bool isDisplaySettingLocked)
        {
          
                this.isDisplaySettingLocked = isDisplaySettingLocked;

                try
                {
                    if (maxValue == 255)
                    {
                        Range = "8";
                    }
                    else if (maximum > (1.0 / 4))
                    {
                        Range = "16";
                    }
                    else if (maximum > (1.0 / 16))
                    {
                        Range = "14";
                    }
                    else if (maximum > (1.0 / 64))
                    {
                        Range = "12";
                    }
                    else if (maximum > (1.0 / 256))
                    {
                        Range = "10";
                    }
                    else
                    {
                        Range = "8";
                    }
                }
                finally
                {
                    this.isDisplaySettingLocked = false;
                }
            
        }

        private void UpdateRangeMode(double maximum)
        {
            UpdateRangeMode(maximum, false);
        }

        /// <summary>
        /// For float images, measures the smallest and largest intensity over all planes of all
        /// channels, sets every channel's valid pixel range to that span, and shows the full
        /// normalized range. Nothing happens if any channel lacks a current image accessor.
        /// </summary>
        private void UpdateHistogramRangeForFloatImages()
        {
            if (imageView == null || currentDisplaySetting == null || Document == null || Document.CreateAccessor() == null)
            {
                return;
            }

            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
            {
                if (!channel.CurrentImageAccessorExists)
                {
                    return;
                }

                ChannelHistogram histogram = channel.Histogram;

                histogram = channel.FullRangeHistogram;
            }

            const bool computeChecksum = false;
            SubsetBounds bounds = imageView.ImageDocumentBounds.Clone();
            // One channel at a time; StartC is set per channel below.
            bounds.SizeC = 1;
            ImageDimension[] dimensions = bounds.GetContainedDimensions(false);

            // The full scan runs only when the range is not yet equalized. It starts from channel
            // 0's current histogram extremes and widens them with each channel's freshly computed
            // histogram.
            if (!isHistogramRangeEqualized && currentDisplaySetting.Channels.Count > 0)
            {
                ChannelSetting channel0 = currentDisplaySetting.Channels[0];
                minValue = channel0.Histogram.MinComponentValueWithNonZeroFrequency;
                maxValue = channel0.Histogram.MaxComponentValueWithNonZeroFrequency;

                foreach (ChannelSetting channel in currentDisplaySetting.Channels)
                {
                    bounds.StartC = currentDisplaySetting.Channels.IndexOf(channel);
                    // Splits the channel's data into 2D planes over the contained dimensions, so
                    // the histogram covers every plane in the bounds.
                    ImageAccessorCollection accessors = Document.CreateAccessor().Split2d(bounds, dimensions);
                    bool sameChecksum = false;

                    ChannelHistogram fullRangeHistogram = channel.Histogram;
                    fullRangeHistogram.Update(accessors, 0, 1, 0, 255, sameChecksum, computeChecksum);

                    if (minValue > fullRangeHistogram.MinComponentValueWithNonZeroFrequency)
                    {
                        minValue = fullRangeHistogram.MinComponentValueWithNonZeroFrequency;
                    }

                    if (maxValue < fullRangeHistogram.MaxComponentValueWithNonZeroFrequency)
                    {
                        maxValue = fullRangeHistogram.MaxComponentValueWithNonZeroFrequency;
                    }

                    channel.UpdateFactorAndOffset();
                }
            }

            bool doInvalidateHistogram = !isHistogramRangeEqualized;

            foreach (ChannelSetting channel in currentDisplaySetting.Channels)
            {
                // A zero span would make the value mapping empty, so the valid range is kept as it
                // is in that case.
                if (minValue != maxValue)
                {
                    channel.ResetValidPixelRange(minValue, maxValue, doInvalidateHistogram);
                }

                channel.InvalidateHistogram();
                channel.SetHistogramRange(0, 1, true);
            }

            isHistogramRangeEqualized = true;
            // The field is set directly, so "Auto" is neither stored in the display setting nor
            // sent through SetAutoRange.
            range = "Auto";
            OnPropertyChanged("Range");
        }

        /// <summary>
        /// Without merge, or with a single channel, the display setting's selected channel is
        /// taken; a merged multi-channel setting only reloads the merged aggregates.
        /// </summary>
        private void SetSelectedChannelFromCurrentDisplaySetting()
        {
            if (currentDisplaySetting == null)
            {
                return;
            }

            if (!currentDisplaySetting.MergeChannels || !currentDisplaySetting.IsMultiChannel)
            {
                SelectedChannel = currentDisplaySetting.SelectedChannel;
            }
            else
            {
                UpdatePropertiesFromChannelSelection();
            }
        }

        /// <summary>
        /// An empty stored range is ignored. Otherwise it is applied under the lock, so the Range
        /// setter does not write it back.
        /// </summary>
        private void SetRangeFromCurrentDisplaySetting()
        {
            if (currentDisplaySetting != null && !string.IsNullOrEmpty(currentDisplaySetting.HistogramRange))
            {
                isDisplaySettingLocked = true;

                try
                {
                    Range = currentDisplaySetting.HistogramRange;
                }
                finally
                {
                    isDisplaySettingLocked = false;
                }
            }
        }

        /// <summary>
        /// Refreshes everything that depends on the viewer's data with modified marking off. It
        /// also rebuilds the reference subset list and selects its last entry, for example
        /// VolumeAcrossTime when the document has both Z and T.
        /// </summary>
        private void NotifyForDataChanges()
        {
            isSetDocumentModifiedEnabled = false;

            UpdatePropertiesFromChannelSelection();
            OnPropertyChanged("Document");
            OnPropertyChanged("HistogramRangeLow");
            OnPropertyChanged("HistogramRangeHigh");
            OnPropertyChanged("IsThresholdApplicable");

            isReferenceSubsetListValid = false;
            OnPropertyChanged("ReferenceSubsetListItems");

            // Reading the property rebuilds the list, because the valid flag was just cleared.
            if (ReferenceSubsetListItems != null)
            {
                int count = referenceSubsetListItems.Count;

                if (count > 0)
                {
                    MetadataListItem item = referenceSubsetListItems[count - 1];
                    // The field is set directly, so the new default is announced once, after the
                    // list exists.
                    selectedReferenceSubset = (ReferenceDimensionalitySubset)item.Value;
                }
            }

            OnPropertyChanged("SelectedReferenceSubset");
            isSetDocumentModifiedEnabled = true;
        }
    }
}
