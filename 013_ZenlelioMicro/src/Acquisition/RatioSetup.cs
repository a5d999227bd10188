/*
 * Holds the settings for ratio imaging. These cover which one or two reference channels are
 * combined, how background is corrected, how the ratio image is shown (color or palette and
 * display range), frame averaging, optional thresholds and a reference image name. Every setter
 * calls OnRoutedPropertyChanged only on a real change, except IsRatioReferenceImageDefined, which
 * assigns silently. Clone, LoadFromXmlCore and SaveToXmlCore each handle every field. Validate
 * checks the settings against the block's track channels and the ROI layers of its
 * PhysiologyROISetup, and collects all problems into one ValidationResult.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Windows.Media;

using Zenlelio.Micro.Graphics;
using CyriTix.View;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro;

#endregion

namespace Zenlelio.Micro.Acquisition
{
	/// <summary>
	/// This class holds the data for the ratio setup.
	/// </summary>
	[HelperSetup(SetupName = "RatioSetup", Context = ExperimentBlockAttribute.ContextMode.General)]
	public class RatioSetup : HelperSetup
	{
        /// <summary>
        /// This enum define the available ratio methods.
        /// </summary>
        /// <remarks></remarks>
        public enum RatioMethod
        {
            /// <summary>
            /// Ratio is calculated with single wavelength method.
            /// </summary>
            /// <remarks></remarks>
            SingleWavelength,
            /// <summary>
            /// Ratio is calculated with dual wavelength method.
            /// </summary>
            /// <remarks></remarks>
            DualWavelength 
        }
        /// <summary>
        /// This enum define the available ratio background correction methods.
        /// </summary>
        /// <remarks></remarks>
        public enum RatioBackgroundCorrection
        {
            /// <summary>
            /// No background correction
            /// </summary>
            /// <remarks></remarks>
            None, 
            /// <summary>
            /// A constant value is used for the background correction.
            /// </summary>
            /// <remarks></remarks>
            ConstantIntegerValue,
            /// <summary>
            /// A background roi is used for the background correction.
            /// </summary>
            /// <remarks></remarks>
            Roi,

            // Names that callers of another version use
            ImageMultiplication
        }

		#region Properties

        #region IsRatioImageGenerated

        /// <summary>
        /// Defaults to false. It is copied by Clone and persisted under the element name
        /// IsRatioImageGenerated, but Validate does not read it.
        /// </summary>
        bool isRatioImageGenerated;
        /// <summary>
        /// Gets or sets a value indicating whether the ratio image is generated or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the image is generated; otherwise, <c>false</c>.
        /// </value>
        /// <remarks></remarks>
        public bool IsRatioImageGenerated
        {
            get { return isRatioImageGenerated; }

            set
            {
                if (isRatioImageGenerated != value)
                {
                    isRatioImageGenerated = value;
                    OnRoutedPropertyChanged("IsRatioImageGenerated", this);
                }
            }
        }

        #endregion

        #region IsBackgroundROIDefined

        /// <summary>
        /// Validate does not read this flag. Its ROI check depends only on
        /// SelectedBackgroundCorrection and SelectedRoiId.
        /// </summary>
        bool isBackgroundROIDefined = false;
        /// <summary>
        /// This property define if the background ratio image ROI is defined.
        /// </summary>
        /// <value>
        /// <c>true</c> if the background ratio image ROI is defined; otherwise, <c>false</c>.
        /// </value>
        /// <remarks></remarks>
        public bool IsBackgroundROIDefined
        {
            get { return isBackgroundROIDefined; }

            set
            {
                if (isBackgroundROIDefined != value)
                {
                    isBackgroundROIDefined = value;
                    OnRoutedPropertyChanged("IsBackgroundROIDefined", this);
                }
            }
        }

        #endregion

        #region SelectedColorMode

        /// <summary>
        /// Starts at UserPalette, which is also the fixed default LoadFromXmlCore uses. A document
        /// without SelectedColorMode therefore resets it to UserPalette rather than keeping the
        /// current mode.
        /// </summary>
        ChannelColorModes selectedColorMode = ChannelColorModes.UserPalette;
        /// <summary>
        /// Gets/sets the selected color mode.
        /// </summary>
        public ChannelColorModes SelectedColorMode
        {
            get
            {
                return this.selectedColorMode;
            }
            set
            {
                if (selectedColorMode != value)
                {
                    selectedColorMode = value;
                    OnRoutedPropertyChanged("SelectedColorMode", this);
                }
            }
        }

        #endregion

        #region Color

        /// <summary>
        /// Starts as Transparent, but LoadFromXmlCore falls back to White when the Color element is
        /// missing. A loaded setup and a new one can therefore differ in this value.
        /// </summary>
        Color color = Colors.Transparent;
        /// <summary>
        /// Gets/sets the Color.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                if (color != value)
                {
                    color = value;
                    OnRoutedPropertyChanged("Color", this);
                }
            }
        }
        #endregion

        #region Palette

        /// <summary>
        /// DefaultPaletteName is shared by the field initializer and the LoadFromXmlCore default,
        /// so a new setup and a document without PaletteName both end up with the same palette
        /// name.
        /// </summary>
        const string DefaultPaletteName = "rainbow";
        string paletteName = DefaultPaletteName;
        /// <summary>
        /// Gets/sets the palette name.
        /// </summary>
        public string PaletteName
        {
            get { return paletteName; }

            set
            {
                if (paletteName != value)
                {
                    paletteName = value;
                    OnRoutedPropertyChanged("PaletteName", this);
                }
            }
        }
        #endregion

        #region RatioDisplayMinimum

        /// <summary>
        /// Together with RatioDisplayMaximum this forms the display range. Validate reports an
        /// error when minimum &gt;= maximum: the defaults 0 and 10 pass, while 10 and 10, or 12 and
        /// 10, fail.
        /// </summary>
        double ratioDisplayMinimum;
        /// <summary>
        /// Gets/sets the ratio display minimum.
        /// </summary>
        public double RatioDisplayMinimum
        {
            get { return ratioDisplayMinimum; }

            set
            {
                if (ratioDisplayMinimum != value)
                {
                    ratioDisplayMinimum = value;
                    OnRoutedPropertyChanged("RatioDisplayMinimum", this);
                }
            }
        }
        #endregion

        #region RatioDisplayMaximum

        /// <summary>
        /// The default of 10 above a minimum of 0 keeps a new setup's display range valid for
        /// Validate. Loading keeps the current value when the element is missing.
        /// </summary>
        double ratioDisplayMaximum = 10;
        /// <summary>
        /// Gets/sets the ratio display maximum.
        /// </summary>
        public double RatioDisplayMaximum
        {
            get { return ratioDisplayMaximum; }

            set
            {
                if (ratioDisplayMaximum != value)
                {
                    ratioDisplayMaximum = value;
                    OnRoutedPropertyChanged("RatioDisplayMaximum", this);
                }
            }
        }
        #endregion

        #region SelectedMethod

        /// <summary>
        /// Decides which channels Validate requires. SingleWavelength needs only reference channel
        /// 1, plus a reference image name when IsRatioReferenceImageDefined is true. DualWavelength
        /// needs channels 1 and 2. The value is stored under the element name RatioMethod, not
        /// SelectedMethod.
        /// </summary>
        RatioMethod selectedMethod = RatioMethod.SingleWavelength;
        /// <summary>
        /// Gets/sets the method if the ratio is calculated.
        /// </summary>
        public RatioMethod SelectedMethod
        {
            get { return selectedMethod; }

            set
            {
                if (value != selectedMethod)
                {
                    selectedMethod = value;
                    OnRoutedPropertyChanged("SelectedMethod", this);
                }
            }
        }
        #endregion

        #region SelectedReferenceIdChannel1

        /// <summary>
        /// Validate matches this against ChannelSetupId of the channels in the block's
        /// MultiTrackSetup, and a channel counts only when it is also activated. The default 0
        /// matches only a channel whose id is 0.
        /// </summary>
        long selectedReferenceIdChannel1;
        /// <summary>
        /// Gets or sets the ID of the selected reference id channel1.
        /// </summary>
        /// <value>The ID of the selected reference id channel1.</value>
        public long SelectedReferenceIdChannel1
        {
            get
            {

                return selectedReferenceIdChannel1;
            }
            set
            {
                if (selectedReferenceIdChannel1 != value)
                {
                    selectedReferenceIdChannel1 = value;
                    OnRoutedPropertyChanged("SelectedReferenceIdChannel1", this);
                }
            }
        }
        #endregion

        #region SelectedReferenceIdChannel2

        /// <summary>
        /// Compared the same way as channel 1, but a missing match is reported only for
        /// DualWavelength.
        /// </summary>
        long selectedReferenceIdChannel2;
        /// <summary>
        /// Gets or sets the ID of the selected reference id channel2.
        /// </summary>
        /// <value>The ID of the selected reference id channel2.</value>
        public long SelectedReferenceIdChannel2
        {
            get
            {
                return selectedReferenceIdChannel2;
            }
            set
            {
                if (selectedReferenceIdChannel2 != value)
                {
                    selectedReferenceIdChannel2 = value;
                    OnRoutedPropertyChanged("SelectedReferenceIdChannel2", this);
                }
            }
        }
        #endregion

        #region SelectedBackgroundCorrection

        /// <summary>
        /// Stored under the element name RatioBackgroundCorrection. With Roi selected, Validate
        /// requires SelectedRoiId to match a graphic element in the physiology ROI layer or the
        /// background layer.
        /// </summary>
        RatioBackgroundCorrection selectedBackgroundCorrection = RatioBackgroundCorrection.None;
        /// <summary>
        /// Gets/sets the selected background correction method.
        /// </summary>
        public RatioBackgroundCorrection SelectedBackgroundCorrection
        {
            get { return selectedBackgroundCorrection; }

            set
            {
                if (selectedBackgroundCorrection != value)
                {
                    selectedBackgroundCorrection = value;
                    OnRoutedPropertyChanged("SelectedBackgroundCorrection", this);
                }
            }
        }
        #endregion

        #region BackgroundCorrectionChannel1

        /// <summary>
        /// Integer correction values for the two channels, copied and persisted as they are.
        /// Nothing in this class checks their range or ties them to the selected correction mode.
        /// </summary>
        int backgroundCorrectionChannel1 = 0;
        /// <summary>
        /// Gets/sets the background correction for channel1.
        /// </summary>
        public int BackgroundCorrectionChannel1
        {
            get { return backgroundCorrectionChannel1; }

            set
            {
                if (backgroundCorrectionChannel1 != value)
                {
                    backgroundCorrectionChannel1 = value;
                    OnRoutedPropertyChanged("BackgroundCorrectionChannel1", this);
                }
            }
        }
        #endregion

        #region BackgroundCorrectionChannel2

        int backgroundCorrectionChannel2 = 0;
        /// <summary>
        /// Gets/sets the background correction for channel2.
        /// </summary>
        public int BackgroundCorrectionChannel2
        {
            get { return backgroundCorrectionChannel2; }

            set
            {
                if (backgroundCorrectionChannel2 != value)
                {
                    backgroundCorrectionChannel2 = value;
                    OnRoutedPropertyChanged("BackgroundCorrectionChannel2", this);
                }
            }
        }
        #endregion

        #region SelectedRoiId

        /// <summary>
        /// Validate compares this with GraphicElement.DisplayId. An id found in neither layer is an
        /// error only when SelectedBackgroundCorrection is Roi.
        /// </summary>
        int selectedRoiId;
        /// <summary>
        /// Gets/sets the ROI id to be used as background.
        /// </summary>
        public int SelectedRoiId
        {
            get { return selectedRoiId; }

            set
            {
                if (selectedRoiId != value)
                {
                    selectedRoiId = value;
                    OnRoutedPropertyChanged("SelectedRoiId", this);
                }
            }
        }
        #endregion

        #region AverageFrame
        /// <summary>
        /// Defaults to 5. Like AverageStartFrame and AverageEndFrame, it is copied and persisted
        /// without any range check in this class.
        /// </summary>
        int averageFrame = 5;
        /// <summary>
        /// Gets/sets the average frame.
        /// </summary>
        public int AverageFrame
        {
            get { return averageFrame; }

            set
            {
                if (averageFrame != value)
                {
                    averageFrame = value;
                    OnRoutedPropertyChanged("AverageFrame", this);
                }
            }
        } 
        #endregion

        #region AverageStartFrame
        /// <summary>
        /// AverageStartFrame and AverageEndFrame both start at 1 and are read last in
        /// LoadFromXmlCore with their current values as defaults, so documents without them keep 1.
        /// </summary>
        int averageStartFrame = 1;
        /// <summary>
        /// Gets/sets the average start frame.
        /// </summary>
        public int AverageStartFrame
        {
            get { return averageStartFrame; }

            set
            {
                if (averageStartFrame != value)
                {
                    averageStartFrame = value;
                    OnRoutedPropertyChanged("AverageStartFrame", this);
                }
            }
        }
        #endregion

        #region AverageEndFrame

        int averageEndFrame = 1;
        /// <summary>
        /// Gets/sets the average end frame.
        /// </summary>
        public int AverageEndFrame
        {
            get { return averageEndFrame; }

            set
            {
                if (averageEndFrame != value)
                {
                    averageEndFrame = value;
                    OnRoutedPropertyChanged("AverageEndFrame", this);
                }
            }
        }
        #endregion

        #region Multiplicator
        /// <summary>
        /// Defaults to 1 and, like the averaging values, is copied and persisted as given. No code
        /// in this class reads it for a calculation.
        /// </summary>
        double multiplicator = 1;
        /// <summary>
        /// Gets/sets multiplicator
        /// </summary>
        public double Multiplicator
        {
            get { return multiplicator; }

            set
            {
                if (multiplicator != value)
                {
                    multiplicator = value;
                    OnRoutedPropertyChanged("Multiplicator", this);
                }
            }
        }
        #endregion

        #region IsOptionalThreshold

        /// <summary>
        /// Gates the two threshold getters: while false, they return 0 whatever their fields hold.
        /// That is why this setter also raises notifications for OptionalThresholdChannel1 and
        /// OptionalThresholdChannel2.
        /// </summary>
        bool isOptionalThreshold;
        /// <summary>
        /// Gets/sets the optional threshold.
        /// </summary>
        public bool IsOptionalThreshold
        {
            get { return isOptionalThreshold; }
            set
            {
                if (this.isOptionalThreshold != value)
                {
                    isOptionalThreshold = value;
                    OnRoutedPropertyChanged("IsOptionalThreshold", this);
                    OnRoutedPropertyChanged("OptionalThresholdChannel1", this);
                    OnRoutedPropertyChanged("OptionalThresholdChannel2", this);
                }
            }
        }
        #endregion

        #region OptionalThresholdChannel1

        //Background at channel1
        int optionalThresholdChannel1;
        /// <summary>
        /// Gets/sets background for channel 1.
        /// </summary>
        public int OptionalThresholdChannel1
        {
            get
            {
                // The field keeps its value while the flag is off. Setting 40 with the flag off
                // reads back as 0 until IsOptionalThreshold becomes true, and then as 40.
                if (!IsOptionalThreshold)
                {
                    return 0;
                }
                return optionalThresholdChannel1;
            }
            set
            {
                if (optionalThresholdChannel1 != value)
                {
                    optionalThresholdChannel1 = value;
                    OnRoutedPropertyChanged("OptionalThresholdChannel1", this);
                }
            }
        }
        #endregion

        #region OptionalThresholdChannel2
        //Background at channel2
        int optionalThresholdChannel2;
        /// <summary>
        /// Gets/sets background for channel 2.
        /// </summary>
        public int OptionalThresholdChannel2
        {
            get
            {
                // Same gating as channel 1: returns 0 while IsOptionalThreshold is false.
                if (!IsOptionalThreshold)
                {
                    return 0;
                }
                return optionalThresholdChannel2;
            }
            set
            {
                if (optionalThresholdChannel2 != value)
                {
                    optionalThresholdChannel2 = value;
                    OnRoutedPropertyChanged("OptionalThresholdChannel2", this);
                }
            }
        }
        #endregion

        #region IsRatioCalculationEnabled
        /// <summary>
        /// Defaults to true. When false, Validate runs no checks and returns the ValidationResult
        /// it created at the start without adding messages.
        /// </summary>
        bool isRatioCalculationEnabled = true;
        /// <summary>
        /// Gets or sets a value indicating whether the ratio calculation is enabled.
        /// </summary>
        public bool IsRatioCalculationEnabled
        {
            get { return isRatioCalculationEnabled; }
            set
            {
                if (isRatioCalculationEnabled != value)
                {
                    isRatioCalculationEnabled = value;
                    OnRoutedPropertyChanged("IsRatioCalculationEnabled", this);
                }
            }
        }

        #endregion

        #region RatioReferenceImageName
        /// <summary>
        /// Null by default. With SingleWavelength and IsRatioReferenceImageDefined true, a null or
        /// empty name makes Validate report an error, so a newly created setup fails that check
        /// once Validate reaches it.
        /// </summary>
        string ratioReferenceImageName = null;
        /// <summary>
        /// Gets/sets the path to the saved ratio reference image.
        /// </summary>
        public string RatioReferenceImageName
        {
            get
            {
                return ratioReferenceImageName;
            }
            set
            {
                    if (ratioReferenceImageName != value)
                    {
                        ratioReferenceImageName = value;
                        OnRoutedPropertyChanged("RatioReferenceImageName", this);
                    }
            }
        }

        /// <summary>
        /// Defaults to true. Its setter assigns without an equality check and without
        /// OnRoutedPropertyChanged, so no change notification is ever raised for it.
        /// </summary>
        bool isRatioReferenceImageDefined = true;
        /// <summary>
        /// Gets or sets a value indicating whether the ratio reference image is defined or not.
        /// </summary>
        /// <value>
        /// <c>true</c> if the ratio reference image is defined; otherwise, <c>false</c>.
        /// </value>
        /// <remarks></remarks>
        public bool IsRatioReferenceImageDefined
        {
            get
            {
                return isRatioReferenceImageDefined;
            }
            set 
            {
                isRatioReferenceImageDefined = value;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Clones the current instance without id.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            RatioSetup setup = new RatioSetup();
            // SetClone runs first, then each field is assigned through its public setter, so the
            // clone raises a notification for every value that differs from its initializer.
            SetClone(setup, this);

            setup.IsRatioImageGenerated = this.isRatioImageGenerated;
            setup.SelectedColorMode = this.selectedColorMode;
            // The color is rebuilt by formatting it with ToString and parsing it back with
            // ColorConverter, rather than by assigning the field directly.
            setup.Color = (Color)ColorConverter.ConvertFromString(Color.ToString());
            setup.PaletteName = this.paletteName;
            setup.RatioDisplayMinimum = this.ratioDisplayMinimum;
            setup.RatioDisplayMaximum = this.ratioDisplayMaximum;
            setup.SelectedMethod = this.selectedMethod;
            setup.SelectedReferenceIdChannel1 = this.selectedReferenceIdChannel1;
            setup.SelectedReferenceIdChannel2 = this.selectedReferenceIdChannel2;
            setup.SelectedBackgroundCorrection = this.selectedBackgroundCorrection;
            setup.BackgroundCorrectionChannel1 = this.backgroundCorrectionChannel1;
            setup.BackgroundCorrectionChannel2 = this.backgroundCorrectionChannel2;
            setup.SelectedRoiId = this.selectedRoiId;
            setup.AverageFrame = this.averageFrame;
            setup.Multiplicator = this.multiplicator;
            // IsOptionalThreshold is set before the thresholds, and the thresholds are read
            // through their getters. With the flag off, the clone therefore receives 0 for both: a
            // source holding 40 with the flag off clones with 0.
            setup.IsOptionalThreshold = this.isOptionalThreshold;
            setup.OptionalThresholdChannel1 = this.OptionalThresholdChannel1;
            setup.OptionalThresholdChannel2 = this.OptionalThresholdChannel2;
            setup.IsRatioCalculationEnabled = this.IsRatioCalculationEnabled;
            setup.RatioReferenceImageName = this.RatioReferenceImageName;
            setup.IsRatioReferenceImageDefined = this.isRatioReferenceImageDefined;
            setup.AverageStartFrame = this.AverageStartFrame;
            setup.AverageEndFrame = this.AverageEndFrame;
            setup.IsBackgroundROIDefined = this.IsBackgroundROIDefined;

            return setup;
        }

        /// <summary>
        /// Validates the settings in this helper setup.
        /// </summary>
        /// <param name="parentExperiment">The parent experiment.</param>
        /// <param name="acquisitionBlock">The acquisition block.</param>
        /// <returns>
        /// A <see cref="ValidationResult"/> object containing the validation state and potenial validation messages.
        /// </returns>
        public override ValidationResult Validate(HardwareExperiment parentExperiment, AcquisitionBlock acquisitionBlock)
        {
            // Starts as a default ValidationResult, which is returned unchanged when no check runs
            // or no message is collected.
            ValidationResult result = new ValidationResult();

            // acquisitionBlock is dereferenced here before any other check, so it must not be
            // null.
            PhysiologyROISetup setup = acquisitionBlock.GetHelperSetup(typeof(PhysiologyROISetup)) as PhysiologyROISetup;
            // All checks are skipped unless this setup is activated, the block has an activated
            // PhysiologyROISetup and ratio calculation is enabled. Each failed check only appends
            // a line, so every problem is reported together.
            if (IsActivated && setup != null && setup.IsActivated && IsRatioCalculationEnabled)
            {
                StringBuilder message = new StringBuilder();

                //if one of the reference channels is not available---------------------------------------
                bool isInTrack1 = false;
                bool isInTrack2 = false;

                // Without a MultiTrackSetup both flags stay false. Reference channel 1 is then
                // always reported missing, and channel 2 is reported for DualWavelength.
                MultiTrackSetup singleTrackSetup = acquisitionBlock.GetDimensionSetup(typeof(MultiTrackSetup)) as MultiTrackSetup;
                if (singleTrackSetup != null)
                {
                    // Every track is searched, so a reference channel may sit in any track. A
                    // deactivated channel with the right id does not count.
                    foreach (TrackSetup trackSetup in singleTrackSetup.Tracks)
                    {
                        foreach (ChannelSetup channelSetup in trackSetup.Channels)
                        {
                            if (channelSetup.ChannelSetupId == this.selectedReferenceIdChannel1 && channelSetup.IsActivated)
                            {
                                isInTrack1 = true;
                            }

                            // Both ids are tested against every channel, so if both reference ids
                            // name the same active channel, both flags become true.
                            if (channelSetup.ChannelSetupId == this.selectedReferenceIdChannel2 && channelSetup.IsActivated)
                            {
                                isInTrack2 = true;
                            }
                        }
                    }
                }

                if (!isInTrack1 )
                {
                    // The condition covers both RatioMethod values, so a missing channel 1 is
                    // reported for either method.
                    if (this.selectedMethod == RatioMethod.SingleWavelength || this.selectedMethod==RatioMethod.DualWavelength)
                    {
                        // Each warning is appended to the shared builder instead of returning
                        // early, so the later checks still run.
                        message.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_RatioChannel1NotAvailable", "Ratio: The referenced ratio channel 1 is not available or active in channels collection!" ));
                    }
                }


                if(!isInTrack2)
                {
                    if (this.selectedMethod == RatioMethod.DualWavelength)
                    {
                        message.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_RatioChannel2NotAvailable", "Ratio: The referenced ratio channel 2 is not available or active in channels collection!"));
                    }
                }

                //if no roi is selected----------------------------------------------------------------------

                bool isRoiInList = false;
                {
                    // The ROI layer and the background layer are combined, so SelectedRoiId may
                    // refer to an element in either one.
                    GraphicLayerCollection graphicLayersToTake = new GraphicLayerCollection();

                    graphicLayersToTake.Add(setup.PhysiologyROILayer );
                    graphicLayersToTake.Add(setup.PhysiologyBackgroundLayer);
                    {

                        List<GraphicElement> graphicElements= graphicLayersToTake.GetAllElements();
                        foreach (GraphicElement graphicElement in graphicElements)
                        {
                            // The search stops at the first element whose DisplayId equals
                            // SelectedRoiId.
                            if (graphicElement.DisplayId == selectedRoiId)
                            {
                                isRoiInList = true;
                                break;
                            }
                        }

                        if (!isRoiInList)
                        {
                            // A missing ROI is reported only when Roi correction is selected. With
                            // None or ConstantIntegerValue, any SelectedRoiId is accepted.
                            if (this.selectedBackgroundCorrection == RatioBackgroundCorrection.Roi)
                            {
                                message.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_RatioRoiNotAvailable", "Ratio: The selected ROI is not available!"));
                            }
                        }

                        // Equal values fail as well: a minimum of 3 and a maximum of 3 give an
                        // empty display range and are reported.
                        if (this.ratioDisplayMinimum >= this.ratioDisplayMaximum)
                        {
                            message.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_RatioDisplayRangeFaulty", "Ratio: The Ratio Display Minimum and Maximum are not correct!"));
                        }

                        // This check depends on the IsRatioReferenceImageDefined flag as well as
                        // on the name. With the flag false, a single-wavelength setup passes
                        // without a reference image.
                        if (this.IsRatioReferenceImageDefined && this.SelectedMethod == RatioMethod.SingleWavelength && string.IsNullOrEmpty(this.RatioReferenceImageName))
                        {
                            message.AppendLine(Localizer.Instance.GetStringFormat("ExperimentValidationWarnings_RatioReferenceImageNotDefined", "Ratio: The reference image for the selected method 'Single wavelength' is not defined!"));
                        }

                        if (message.Length > 0)
                        {
                            // Each message was added with AppendLine, so the text holds one line
                            // per problem. For example, it has two lines when channel 1 is missing
                            // and the display range is 5 to 5.
                            result = new ValidationResult(false, message.ToString());
                        }
                    }
                }
            }
            return result;
        }

        #region Xml Storage

        /// <summary>
        /// Loads the experiment from xml stream.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Base data is loaded first. Then every property is set through its setter, so loaded
            // values that differ from the current ones raise notifications.
            base.LoadFromXmlCore(st);

            IsRatioImageGenerated = st.GetElementValue("IsRatioImageGenerated", this.isRatioImageGenerated);
            // Unlike most lines here, SelectedColorMode, SelectedMethod and
            // SelectedBackgroundCorrection use fixed defaults rather than their current values. A
            // document missing them resets these to UserPalette, SingleWavelength and None.
            SelectedColorMode = st.GetConvertedElementValue<ChannelColorModes>("SelectedColorMode", ChannelColorModes.UserPalette);
            // The stored string is the one SaveToXmlCore writes with GetInvariantStringFromColor,
            // so the two converters must stay paired.
            Color = PropertyConverter.GetColorFromInvariantString(st.GetElementValue("Color", Colors.White.ToString()), Colors.White);
            PaletteName = st.GetElementValue("PaletteName", RatioSetup.DefaultPaletteName);
            RatioDisplayMinimum = st.GetElementValue("RatioDisplayMinimum", this.ratioDisplayMinimum);
            RatioDisplayMaximum = st.GetElementValue("RatioDisplayMaximum", this.ratioDisplayMaximum);
            SelectedMethod = st.GetConvertedElementValue<RatioMethod>("RatioMethod", RatioSetup.RatioMethod.SingleWavelength);
            SelectedReferenceIdChannel1 = st.GetElementValue("SelectedReferenceIdChannel1", this.selectedReferenceIdChannel1);
            SelectedReferenceIdChannel2 = st.GetElementValue("SelectedReferenceIdChannel2", this.selectedReferenceIdChannel2);
            SelectedBackgroundCorrection = st.GetConvertedElementValue<RatioBackgroundCorrection>("RatioBackgroundCorrection", RatioSetup.RatioBackgroundCorrection.None);
            BackgroundCorrectionChannel1 = st.GetElementValue("BackgroundCorrectionChannel1", this.backgroundCorrectionChannel1);
            BackgroundCorrectionChannel2 = st.GetElementValue("BackgroundCorrectionChannel2", this.backgroundCorrectionChannel2);
            SelectedRoiId = st.GetElementValue("SelectedRoiId", this.selectedRoiId);
            // The numeric values use their current values as defaults, so loading a fresh setup
            // from a document missing them yields 5 for AverageFrame and 1 for Multiplicator.
            AverageFrame = st.GetElementValue("AverageFrame", this.averageFrame);
            Multiplicator = st.GetElementValue("Multiplicator", this.multiplicator);
            // IsOptionalThreshold is loaded before the two thresholds, because their defaults come
            // from the getters, which return 0 while the flag is off.
            IsOptionalThreshold = st.GetElementValue("IsOptionalThreshold", this.isOptionalThreshold);
            OptionalThresholdChannel1 = st.GetElementValue("OptionalThresholdChannel1", this.OptionalThresholdChannel1);
            OptionalThresholdChannel2 = st.GetElementValue("OptionalThresholdChannel2", this.OptionalThresholdChannel2);
            IsRatioCalculationEnabled = st.GetElementValue("IsRatioCalculationEnabled", this.IsRatioCalculationEnabled);
            RatioReferenceImageName = st.GetElementValue("RatioReferenceImageName", this.RatioReferenceImageName);
            // IsRatioReferenceImageDefined goes through a setter without notification, so loading
            // it raises none.
            IsRatioReferenceImageDefined = st.GetElementValue("IsRatioReferenceImageDefined", this.IsRatioReferenceImageDefined);

            //Optional, because older documents my not provide those values!!!
            AverageStartFrame = st.GetElementValue("AverageStartFrame", this.AverageStartFrame);
            AverageEndFrame = st.GetElementValue("AverageEndFrame", this.AverageEndFrame);
            IsBackgroundROIDefined = st.GetElementValue("IsBackgroundROIDefined", this.IsBackgroundROIDefined);
        }

        /// <summary>
        /// Saves the experiment to xml stream.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);

            // Element names here must match LoadFromXmlCore exactly. SelectedMethod is written as
            // RatioMethod, and SelectedBackgroundCorrection as RatioBackgroundCorrection.
            st.SetElementValue("IsRatioImageGenerated", this.isRatioImageGenerated);
            st.SetConvertedElementValue<ChannelColorModes>("SelectedColorMode", this.selectedColorMode);
            st.SetElementValue("Color", PropertyConverter.GetInvariantStringFromColor(this.color));
            st.SetElementValue("PaletteName", this.paletteName);
            st.SetElementValue("RatioDisplayMinimum", this.ratioDisplayMinimum);
            st.SetElementValue("RatioDisplayMaximum", this.ratioDisplayMaximum);
            st.SetConvertedElementValue<RatioMethod>("RatioMethod", this.selectedMethod);
            st.SetElementValue("SelectedReferenceIdChannel1", this.selectedReferenceIdChannel1);
            st.SetElementValue("SelectedReferenceIdChannel2", this.selectedReferenceIdChannel2);
            st.SetConvertedElementValue<RatioBackgroundCorrection>("RatioBackgroundCorrection", this.selectedBackgroundCorrection);
            st.SetElementValue("BackgroundCorrectionChannel1", this.backgroundCorrectionChannel1);
            st.SetElementValue("BackgroundCorrectionChannel2", this.backgroundCorrectionChannel2);
            st.SetElementValue("SelectedRoiId", this.selectedRoiId);
            st.SetElementValue("AverageFrame", this.averageFrame);
            st.SetElementValue("Multiplicator", this.multiplicator);
            st.SetElementValue("IsOptionalThreshold", this.isOptionalThreshold);
            // The thresholds are written through their getters. With IsOptionalThreshold false,
            // the document stores 0 for both, and the values held in the fields are not saved.
            st.SetElementValue("OptionalThresholdChannel1", this.OptionalThresholdChannel1);
            st.SetElementValue("OptionalThresholdChannel2", this.OptionalThresholdChannel2);
            st.SetElementValue("IsRatioCalculationEnabled", this.IsRatioCalculationEnabled);
            st.SetElementValue("RatioReferenceImageName", this.RatioReferenceImageName);
            st.SetElementValue("IsRatioReferenceImageDefined", this.IsRatioReferenceImageDefined);
            st.SetElementValue("AverageStartFrame", this.AverageStartFrame);
            st.SetElementValue("AverageEndFrame", this.AverageEndFrame);
            st.SetElementValue("IsBackgroundROIDefined", this.IsBackgroundROIDefined);

        }  
        #endregion

	}
}
