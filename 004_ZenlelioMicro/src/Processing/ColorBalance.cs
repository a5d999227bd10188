/*
 * Shifts colour balance separately in shadows, midtones and highlights, with three opposing-colour
 * sliders for each tonal range. The nine slider values are stored per channel through the base
 * class, packed into a nine-entry array in Execute2d, and handed to ColorBalance2d, which reads
 * input2d and writes output2d. RangeLevel chooses which range's three sliders are visible.
 * Changing it, or switching channel, runs HandleChannelIndexChanged, which shows that group and
 * collapses the other two through AssignVisibility. The constructor must register all nine
 * parameters before any visibility is assigned, because AssignVisibility looks them up in Metadata
 * by name.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <exclude/>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("ColorBalance", @"Changes the color balance - colorness of neural colors in the image.")]
    [ImageProcessing(
        1,
        1,
        AffectedImageParts.Pixels,
        SupportedImageTypes = SupportedImageTypes.Image2d | SupportedImageTypes.IImage,
        SupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Bgr24 |
                              SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr48,
        NativelySupportedPixelTypes = SupportedPixelTypes.Gray8 | SupportedPixelTypes.Bgr24 |
                                      SupportedPixelTypes.Gray16 | SupportedPixelTypes.Bgr48)]
    public class ColorBalance : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Color transfer parameters in Shadows/Midtones/Highlights.
        /// </summary>
        private readonly int[] colorTransfer = new int[9];

        /// <summary>
        /// Property of RangeLevel, from low to high: shadows/midtones/highlights.
        /// </summary>
        private int rangeLevel;

        /// <summary>
        /// Class constructor initializing the metadata.
        /// </summary>
        public ColorBalance()
        {
            CanProcessInplace = true;
            TileMode = Image2dTileMode.NoBorder;
            // RangeLevel offers the values 1, 2 and 3, each paired with a display label, and
            // defaults to 2, the midtones.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("RangeLevel", "ColorBalanceIp_RangeLevel",
                new MetadataListItemCollection(new object[] { 1, "@ColorBalanceIp_Shadows|Shadows", 2, "@ColorBalanceIp_Midtones|Midtones", 3, "@ColorBalanceIp_Lights|Lights" }), 2, ShowAllMode.Auto));

            // All nine sliders share the range -100 to 100 in steps of 1, with an int default of
            // 0; the int default matters because the getters unbox the stored value as int.
            // Parameters on the same colour axis reuse one label key, so every range shows the
            // same three captions.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShadowsRedToCyan", "ColorBalanceIp_RedCyan",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShadowsBlueToYellow", "ColorBalanceIp_BlueYel",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("ShadowsGreenToMagenta", "ColorBalanceIp_GreenMag",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("MidtonesRedToCyan", "ColorBalanceIp_RedCyan",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("MidtonesBlueToYellow", "ColorBalanceIp_BlueYel",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("MidtonesGreenToMagenta", "ColorBalanceIp_GreenMag",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("HighlightsRedToCyan", "ColorBalanceIp_RedCyan",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("HighlightsBlueToYellow", "ColorBalanceIp_BlueYel",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("HighlightsGreenToMagenta", "ColorBalanceIp_GreenMag",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));

            // Shadows and highlights start hidden so that only one group is shown at first.
            AssignVisibility(1, System.Windows.Visibility.Collapsed);
            AssignVisibility(3, System.Windows.Visibility.Collapsed);

            // The field starts at 0, so assigning 2 passes the change check in the setter and runs
            // HandleChannelIndexChanged, which makes the midtones group visible.
            RangeLevel = 2; // Will make normally visible what was collapsed above, never leave above code without this line.

            // Switching channel re-runs the visibility logic, which reads only RangeLevel and not
            // the channel.
            ChannelIndexChanged += this.HandleChannelIndexChanged;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the level of shadow BlueToYellow, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of shadow BlueToYellow.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int ShadowsBlueToYellow
        {
            get
            {
                // This getter and the eight like it unbox the value of the selected channel
                // directly to int. Because HasMultiChannelPropertiesOverride returns true, each
                // channel keeps its own nine slider values.
                return (int)GetCurrentChannelParameterValue("ShadowsBlueToYellow");
            }

            set
            {
                SetCurrentChannelParameterValue("ShadowsBlueToYellow", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of shadow GreenToMagenta, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of shadow GreenToMagenta.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int ShadowsGreenToMagenta
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("ShadowsGreenToMagenta");
            }

            set
            {
                SetCurrentChannelParameterValue("ShadowsGreenToMagenta", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of shadow RedToCyan, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of shadow redToCyan.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int ShadowsRedToCyan
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("ShadowsRedToCyan");
            }

            set
            {
                SetCurrentChannelParameterValue("ShadowsRedToCyan", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of midtone BlueToYellow, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of midtone BlueToYellow.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int MidtonesBlueToYellow
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("MidtonesBlueToYellow");
            }

            set
            {
                SetCurrentChannelParameterValue("MidtonesBlueToYellow", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of midtone GreenToMagenta, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of midtone GreenToMagenta.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int MidtonesGreenToMagenta
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("MidtonesGreenToMagenta");
            }

            set
            {
                SetCurrentChannelParameterValue("MidtonesGreenToMagenta", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of midtone RedToCyan, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of midtone redToCyan.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int MidtonesRedToCyan
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("MidtonesRedToCyan");
            }

            set
            {
                SetCurrentChannelParameterValue("MidtonesRedToCyan", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of highlight BlueToYellow, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of highlight BlueToYellow.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int HighlightsBlueToYellow
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("HighlightsBlueToYellow");
            }

            set
            {
                SetCurrentChannelParameterValue("HighlightsBlueToYellow", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of highlight GreenToMagenta, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of highlight GreenToMagenta.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int HighlightsGreenToMagenta
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("HighlightsGreenToMagenta");
            }

            set
            {
                SetCurrentChannelParameterValue("HighlightsGreenToMagenta", value);
            }
        }

        /// <summary>
        /// Gets or sets the level of highlight RedToCyan, ranging from -100 to 100.
        /// </summary>
        /// <value>The level of highlight redToCyan.</value>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int HighlightsRedToCyan
        {
            get
            {
                return (int)GetCurrentChannelParameterValue("HighlightsRedToCyan");
            }

            set
            {
                SetCurrentChannelParameterValue("HighlightsRedToCyan", value);
            }
        }

        /// <summary>
        /// Property of RangeLevel, from low to high: shadows/midtones/highlights
        /// </summary>
        [FunctionProperty(FunctionPropertyCategories.Parameter)]
        public int RangeLevel
        {
            get
            {
                // RangeLevel is kept in a plain field, not per channel, so the visible range stays
                // the same when the user switches channel.
                return rangeLevel;
            }

            set
            {
                // Only a real change reaches the handler, which is called directly with a null
                // argument. A value outside 1 to 3 hides all three groups, because the handler
                // compares it with 1, 2 and 3 and matches none; for example, 4 collapses
                // everything.
                if (rangeLevel != value)
                {
                    rangeLevel = value;
                    HandleChannelIndexChanged(this, null);
                }
            }
        }

        #endregion
        #region Overrides

        /// <summary>
        /// Indicates whether this instance supports input pixelType.
        /// </summary>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>Returns true if this instance supports the input pixel type otherwise false.</returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Support is taken from ColorBalance2d because that helper does the pixel work.
            return new ColorBalance2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Determines whether this instance has independent parameters, range and distinct user bool interface per channel.
        /// </summary>
        /// <returns>
        /// True if this instance has multi channel properties; otherwise, false.
        /// </returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            // Returning true gives each channel its own set of slider values, which are read back
            // through GetCurrentChannelParameterValue.
            return true;
        }

        /// <summary>
        /// Executes the image processing function 1 In 1 Out.
        /// </summary>
        /// <param name="input2d">The 2d-type input image as reference,contains the infomation of source.</param>
        /// <param name="output2d">The 2d-type output processed image, stores the color balanced pixels.</param>
        /// <param name="tileContext">The context of tile.</param>
        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // Prepares output2d from input2d with the same flags the other adjustment functions
            // use. ColorBalance2d then reads input2d and writes output2d.
            output2d.InitializeFrom(input2d, Image2dInitializeModes.PreservePixelsIfPossible
                                             | Image2dInitializeModes.KeepImageData);

            // The array layout is index = 3 × axis + range. Axis is 0 for red/cyan, 1 for
            // blue/yellow and 2 for green/magenta; range is 0 for shadows, 1 for midtones and 2
            // for highlights. For example, MidtonesBlueToYellow goes to 3 × 1 + 1 = 4 and
            // HighlightsGreenToMagenta to 3 × 2 + 2 = 8. All nine entries are written on every
            // call, so no value from an earlier run survives.
            colorTransfer[0x05] = HighlightsBlueToYellow;
            colorTransfer[0x02] = HighlightsRedToCyan;
            colorTransfer[0x08] = HighlightsGreenToMagenta;

            colorTransfer[0x03] = ShadowsBlueToYellow;
            colorTransfer[0x00] = ShadowsRedToCyan;
            colorTransfer[0x06] = ShadowsGreenToMagenta;
            
            colorTransfer[0x04] = MidtonesBlueToYellow;
            colorTransfer[0x01] = MidtonesRedToCyan;
            colorTransfer[0x07] = MidtonesGreenToMagenta;

            // The instance's array is passed as ColorTransfer, and brightness preservation is
            // switched off.
            ColorBalance2d lookUpTable2d = new ColorBalance2d
                                                 {
                                                     ExecuteSite = ExecuteSite,
                                                     ColorTransfer = colorTransfer,
                                                     Input = input2d,
                                                     Output = output2d,
                                                     PreserveBrightnes = false
                                                 };

            // Input and output are given both as properties in the initialiser and as arguments to
            // Execute.
            lookUpTable2d.Execute(input2d, output2d);
            // Clears the helper's reference to this function's execution site after the run.
            lookUpTable2d.ExecuteSite = null;
        }

        #endregion

        #region private help method

        /// <summary>
        /// Handles the channel index changed event according to PropertiesForAllChannels.
        /// </summary>
        /// <param name="sender">This function.</param>
        /// <param name="e">Null</param>
        private void HandleChannelIndexChanged(object sender, EventArgs e)
        {
            // Exactly one group is visible for a RangeLevel of 1, 2 or 3, and the other two are
            // collapsed.
            int hl = RangeLevel;
            AssignVisibility(1, hl == 1 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            AssignVisibility(2, hl == 2 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            AssignVisibility(3, hl == 3 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
        }

        /// <summary>
        /// Assigns the visibility of some shadow, midtone and highlight parameters.
        /// </summary>
        /// <param name="hilo">The parameter to alter, 1 for shadow, 2 for midtones, 3 for highlights.</param>
        /// <param name="visi">The visibility.</param>
        private void AssignVisibility(int hilo, System.Windows.Visibility visi)
        {
            string tune;
            // Maps 1, 2 and 3 to the name prefixes used when the parameters were registered. Any
            // other number throws ArgumentOutOfRangeException before any metadata is touched.
            switch (hilo)
            {
                case 1:
                    tune = "Shadows";
                    break;
                case 2:
                    tune = "Midtones";
                    break;
                case 3:
                    tune = "Highlights";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("hilo");
            }

            // The key is the prefix plus a colour-axis suffix, so 3 gives HighlightsRedToCyan.
            // These names must match the constructor's registrations exactly.
            Metadata[tune + "RedToCyan"].Visibility = visi;
            Metadata[tune + "GreenToMagenta"].Visibility = visi;
            Metadata[tune + "BlueToYellow"].Visibility = visi;
        }
        #endregion
    }
}
