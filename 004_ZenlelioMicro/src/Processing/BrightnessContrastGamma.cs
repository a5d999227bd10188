/*
 * Adjusts brightness, contrast and gamma by building one lookup table from the three values of the
 * current channel and mapping the image through it with ApplyLookUpTable2d. The constructor
 * registers each parameter's range and default. The properties read and write those values for the
 * selected channel. Execute2d runs the table over output2d in place.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Processing.Reflection;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing
{
    /// <exclude/>
    [PreviewProvider(typeof(ImagePyramidPreviewProvider))]
    [Function("BrightnessContrastGamma", @"Changes the brightness, contrast and gamma curves.")]
    public class BrightnessContrastGamma : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Class constructor initializing the metadata.
        /// </summary>
        public BrightnessContrastGamma()
        {
            CanProcessInplace = true;
            TileMode = Image2dTileMode.None;
            // Brightness has an int default of 0 and Contrast and Gamma have double defaults of
            // 1.0. These types matter because the getters unbox the stored values directly as int
            // or double.
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Brightness",
                new RangeMetadata(-100, 100, 1), 0, ShowAllMode.Auto));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Contrast",
                new RangeMetadata(0.01, 10.0, 0.01), 1.0, ShowAllMode.Auto));
            Metadata.Add(new ImageProcessingFunctionPropertyMetadata("Gamma",
                new RangeMetadata(0.05, 10.0, 0.05, 0.2), 1.0, ShowAllMode.Auto));

        }

        #region Properties

        /// <summary>
        /// Contrast (0.01 - 10), Default 1.0.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public double Contrast
        {
            // The boxed value is unboxed straight to double, so the value stored for this channel
            // must be a double, not an int.
            get { return (double) GetCurrentChannelParameterValue("Contrast"); }
            set { SetCurrentChannelParameterValue("Contrast", value); }
        }

        /// <summary>
        /// Brightness (-100 - 100), Default 0.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public int Brightness
        {
            get { return (int) GetCurrentChannelParameterValue("Brightness"); }
            set { SetCurrentChannelParameterValue("Brightness", value); }
        }

        /// <summary>
        /// Gamma (0.05 - 10), Default 1.0.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public double Gamma
        {
            get { return (double) GetCurrentChannelParameterValue("Gamma"); }
            set { SetCurrentChannelParameterValue("Gamma", value); }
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
            // Supported types are taken from ApplyLookUpTable2d because that helper does the pixel
            // work in Execute2d.
            return new ApplyLookUpTable2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Determines whether this instance has independent parameters, range and distinct user bool interface per channel.
        /// </summary>
        /// <returns>
        /// True if this instance has multi channel properties; otherwise, false.
        /// </returns>
        public override bool HasMultiChannelPropertiesOverride()
        {
            return true;
        }

        /// <summary>
        /// Executes the image processing function 1 In 1 Out.
        /// </summary>
        /// <param name="input2d">The 2d-type input image as reference,contains the infomation of source.</param>
        /// <param name="output2d">The 2d-type output processed image, stores the adjusted pixels.</param>
        /// <param name="tileContext">The context of tile.</param>
        protected override void Execute2d(Image2d input2d, Image2d output2d, TileContext tileContext)
        {
            // The lookup table below is applied to output2d in place, so output2d has to hold the
            // input pixels after this call.
            output2d.InitializeFrom(input2d, Image2dInitializeModes.PreservePixelsIfPossible
                                             | Image2dInitializeModes.KeepImageData);

            // Brightness is scaled from the -100 to 100 slider range to -1 to 1; for example, 50
            // becomes 0.5 and -100 becomes -1. The bit depth is taken from the component bit count
            // of the input pixel type.
            CameraLookUpTable lut = new CameraLookUpTable(CameraLookUpTable.FunctionType.BrightnessContrastGamma)
            {
                Brightness = Brightness / 100f,
                Contrast = Contrast,
                Gamma = Gamma,
                PixelBitDepth = PixelHelper.GetComponentBitCount(input2d.PixelType)
                };

            // The table is validated once all four settings are in place and before it is handed
            // to the helper.
            lut.ValidateTable();

            // The same table object is assigned to red, green, blue and gray, so every channel in
            // one call gets an identical curve.
            ApplyLookUpTable2d lookUpTable2d = new ApplyLookUpTable2d
                                                   {
                                                       ExecuteSite = ExecuteSite,
                                                       Input = output2d,
                                                       RedLookUpTable = lut,
                                                       GreenLookUpTable = lut,
                                                       GrayLookUpTable = lut,
                                                       BlueLookUpTable = lut
                                                   };

            lookUpTable2d.Execute(output2d);
            // Clearing the site after the run drops the helper's reference to this function's
            // execution site.
            lookUpTable2d.ExecuteSite = null;
        }

        #endregion
    }
}
