/*
 * Maps every pixel of a 2D image through user-supplied 16-bit lookup tables, one each for red,
 * green and blue and one for gray, using ApplyLookUpTable2d in place on the output. Execute2d
 * first checks that the tables needed for the pixel type have at least one entry per possible
 * component value, and throws otherwise. The four tables are persisted as invariant strings under
 * fixed element names and read back by the same names.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <exclude/>
    [ImageProcessing(
        1,
        1,
        AffectedImageParts.Pixels,
        SupportedImageTypes = SupportedImageTypes.Image2d,
        CanProcessMultiBlockImages = false,
        CanExecuteAsync = true,
        CanUseDirtyHandling = false,
        CanProcessInPlace = true,
        CanProcessRois = false)]
    [Function("ApplyLut", @"Changes the brightness, contrast and gamma of an image taking gamma, start and end plus output range as parameters.")]
    public class ApplyLut : ImageProcessingFunction1In1Out
    {
        /// <summary>
        /// Class constructor initializing the metadata.
        /// </summary>
        public ApplyLut()
        {
            CanProcessInplace = true;
            UseTiling = true;
            TileMode = Image2dTileMode.None;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the lookup table gray.
        /// </summary>
        /// <value>The lookup table gray.</value>
        [FunctionProperty]
        public ushort[] LookupTableGray
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the lookup table red.
        /// </summary>
        /// <value>The lookup table red.</value>
        [FunctionProperty]
        public ushort[] LookupTableRed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the lookup table green.
        /// </summary>
        /// <value>The lookup table green.</value>
        [FunctionProperty]
        public ushort[] LookupTableGreen
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the lookup table blue.
        /// </summary>
        /// <value>The lookup table blue.</value>
        [FunctionProperty]
        public ushort[] LookupTableBlue
        {
            get;
            set;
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
            // Pixel types are taken from ApplyLookUpTable2d, which does the mapping.
            return new ApplyLookUpTable2d().SupportsInputPixelType(pixelType);
        }

        /// <summary>
        /// Saves the state of the properties, that gets called when the instance is saved.
        /// </summary>
        /// <param name="storage">The storage.</param>
        protected override void SaveToXmlCore(IXStorage storage)
        {
            // These four element names must stay identical to the ones read in LoadFromXmlCore,
            // since the loader looks up each table by name.
            storage.AddElementValue("BlueT", PropertyConverter.GetInvariantStringFromUInt16Array(LookupTableBlue));
            storage.AddElementValue("RedT", PropertyConverter.GetInvariantStringFromUInt16Array(LookupTableRed));
            storage.AddElementValue("GreenT", PropertyConverter.GetInvariantStringFromUInt16Array(LookupTableGreen));
            storage.AddElementValue("GrayT", PropertyConverter.GetInvariantStringFromUInt16Array(LookupTableGray));
        }

        /// <summary>
        /// Loads the state of the properties, that gets called when the instance is loaded.
        /// </summary>
        /// <param name="st">The storage.</param>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            // Each table is read by the same name it was saved under; a missing element is passed
            // to the converter as an empty string.
            LookupTableBlue = PropertyConverter.GetUInt16ArrayFromInvariantString(st.GetElementValue("BlueT", string.Empty));
            LookupTableRed = PropertyConverter.GetUInt16ArrayFromInvariantString(st.GetElementValue("RedT", string.Empty));
            LookupTableGreen = PropertyConverter.GetUInt16ArrayFromInvariantString(st.GetElementValue("GreenT", string.Empty));
            LookupTableGray = PropertyConverter.GetUInt16ArrayFromInvariantString(st.GetElementValue("GrayT", string.Empty));
        }

        /// <summary>
        /// Executes the image processing function 1 In 1 Out.
        /// </summary>
        /// <param name="input2D">The 2d-type input image as reference,contains the infomation of source.</param>
        /// <param name="output2D">The 2d-type output processed image, stores the pixels mapped through the lookup tables.</param>
        /// <param name="tileContext">The context of tile.</param>
        protected override void Execute2d(Image2d input2D, Image2d output2D, TileContext tileContext)
        {
            // output2D must hold the input pixels after this call, since the mapping below reads
            // and writes only output2D.
            output2D.InitializeFrom(input2D, Image2dInitializeModes.PreservePixelsIfPossible
                                                 | Image2dInitializeModes.KeepImageData);

            // check tables and fail in case a table is not long enough
            int valueCount = PixelHelper.GetComponentValueCount(input2D.PixelType);
            bool isColor = PixelHelper.GetIsColor(input2D.PixelType);

            if (isColor)
            {
                // Colour images need the red, green and blue tables; the gray table is not checked
                // for them.
                if (ArrayHelper.GetLengthSafe(LookupTableRed) < valueCount
                    || ArrayHelper.GetLengthSafe(LookupTableBlue) < valueCount
                    || ArrayHelper.GetLengthSafe(LookupTableGreen) < valueCount)
                {
                    throw new ImageProcessingException(GetType().Name, "Color Lookuptable arrays must all be at least of size " + valueCount);
                }
            }

            // Gray images need only the gray table; the colour tables are not checked.
            if (!isColor && ArrayHelper.GetLengthSafe(LookupTableGray) < valueCount)
            {
                throw new ImageProcessingException(GetType().Name, "Gray Lookuptable array must all be at least of size " + valueCount);
            }

            // Nested initialisers such as RedLookUpTable = { Table = ... } set Table on the table
            // objects ApplyLookUpTable2d already holds, rather than creating new ones. Input is
            // output2D, so the mapping runs in place on the prepared output.
            ApplyLookUpTable2d lookUpTable2d = new ApplyLookUpTable2d
                                                   {
                                                       ExecuteSite = ExecuteSite,
                                                       Input = output2D,
                                                       RedLookUpTable = { Table = LookupTableRed },
                                                       GreenLookUpTable = { Table = LookupTableGreen },
                                                       BlueLookUpTable = { Table = LookupTableBlue },
                                                       GrayLookUpTable = { Table = LookupTableGray }
                                                   };

            // Runs the mapping on output2D; clearing ExecuteSite afterwards drops the helper's
            // reference to this function's site.
            lookUpTable2d.Execute(output2D);
            lookUpTable2d.ExecuteSite = null;
        }

        #endregion
    }
}
