using System;
using System.Diagnostics;
using System.Windows;

using Zenlelio.Micro.Diagnostics;

namespace CyriTix
{
    /// <summary>
    /// A histogram manager object which manages intensity and/or component histograms of image data.
    /// </summary>
    /// <remarks>
    /// Histogram creation is inherently intensive, so the ChannelHistogram object throttles component
    /// resolution down to 256 bins and only samples a subset of the underlying image data.
    /// </remarks>
    public partial class ChannelHistogram
    {
        #region --- Bin Constant ---

        /// <summary>
        /// Every bin array is this long, and the float mapping below spreads the value range over
        /// the last index, 255.
        /// </summary>
        private const Int32 BinCount = 256;

        #endregion

        #region --- Fields ---

        /// <summary>
        /// Caps each sampled edge, so at most 200 x 200 = 40000 pixels are read per accessor.
        /// </summary>
        Int32 sampleSize = 200;
        Double rangeHigh = 1.0;
        Double maxRangeHigh = 1.0;
        Double componentLowValue = 0;
        Double componentHighValue = Byte.MaxValue;
        Double factor = 1.0;

        /// <summary>
        /// These two start at opposite extremes before each sampling pass, so the first value
        /// recorded replaces them.
        /// </summary>
        Double minComponentValueWithNonZeroFrequency;
        Double maxComponentValueWithNonZeroFrequency;

        Single[] intensityData;
        Single intensityDataSum;

        Single[][] componentData;
        Single componentDataSum;

        /// <summary>
        /// Guards replacement of the bin arrays and the update flag against readers on other
        /// threads.
        /// </summary>
        Object dataSync = new Object();
        Boolean isColor;
        Boolean isFloat;
        Double rangeLow;
        Double offset;
        Boolean isHueModeSet;
        Boolean updateCompleted;

        #endregion

        #region --- Constructor ---
        /// <summary>
        /// Constructor for the histogram class.
        /// </summary>
        public ChannelHistogram()
        {
            // Create an intensity only histogram initially, it will grow if color is used.
            intensityData = new Single[BinCount];
            // With one channel, component 0 and the intensity histogram are the same array, so
            // filling one fills both.
            componentData = new Single[1][];
            componentData[0] = intensityData;
        }
        #endregion

        #region --- Properties ---

        /// <summary>
        /// Gets whether an update of the histogram has completed.
        /// </summary>
        public Boolean UpdateCompleted
        {
            // This is only ever set to true here, never cleared, so it reports that at least one
            // update has finished.
            get
            {
                Boolean result;
                lock (dataSync)
                    result = updateCompleted;
                return result;
            }
        }

        /// <summary>
        /// Returns the lowest value found in the histogram - depends on how sensitive the histogram is to noise.
        /// </summary>
        public Double MinComponentValueWithNonZeroFrequency
        {
            get { return minComponentValueWithNonZeroFrequency; }
        }

        /// <summary>
        /// Returns the highest value found in the histogram - depends on how sensitive the histogram is to noise.
        /// </summary>
        public Double MaxComponentValueWithNonZeroFrequency
        {
            get { return maxComponentValueWithNonZeroFrequency; }
        }

        /// <summary>
        /// Gets or sets the sample size used for the histogram. Clients can adjust the sample size to be smaller,
        /// improving performance at the expense of histogram accuracy for sparsely populated images.
        /// </summary>
        public Int32 SampleSize
        {
            get { return sampleSize; }
            set { sampleSize = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the histogram is set for hue mode.
        /// </summary>
        public Boolean IsHueModeSet
        {
            get { return isHueModeSet; }
            set { isHueModeSet = value; }
        }

        /// <summary>
        /// Gets whether the channel has color values
        /// </summary>
        public Boolean IsColor
        {
            get { return isColor; }
        }

        /// <summary>
        /// Gets whether the channel has floating point values
        /// </summary>
        public Boolean IsFloat
        {
            get { return isFloat; }
        }

        /// <summary>
        /// Gets the histogram low channel value, 0-1
        /// </summary>
        public Double RangeLow
        {
            get { return rangeLow; }
        }
        /// <summary>
        /// Gets the histogram high channel value, 0-1
        /// </summary>
        public Double RangeHigh
        {
            get { return rangeHigh; }
        }
        /// <summary>
        /// Gets the low channel value for the histogram
        /// </summary>
        public Double RangeLowValue
        {
            // Maps the 0-1 range position onto the component scale; for example, 0.25 with low 0
            // and high 255 gives 63.75.
            get { return rangeLow * (componentHighValue - componentLowValue) + componentLowValue; }
        }
        /// <summary>
        /// Gets the high channel value for the histogram
        /// </summary>
        public Double RangeHighValue
        {
            get { return rangeHigh * (componentHighValue - componentLowValue) + componentLowValue; }
        }

        /// <summary>
        /// Maximum of the range high. Used for floating point images.
        /// </summary>
        public Double MaxRangeHigh
        {
            get { return maxRangeHigh; }
            set { maxRangeHigh = value; }
        }

        /// <summary>
        /// Gets the range high bin value factor
        /// </summary>
        public Double Factor
        {
            get { return factor; }
        }
        /// <summary>
        /// Gets the range offset to use in conversions between floating point and internal histogram coordinates.
        /// </summary>
        public Double Offset
        {
            get { return offset; }
        }

        /// <summary>
        /// Gets the intensity data.
        /// </summary>
        /// <value>The intensity data.</value>
        public Single[] IntensityData
        {
            get
            {
                Single[] result;
                lock (dataSync)
                    result = intensityData;
                return result;
            }
        }

        /// <summary>
        /// Gets the intensity data sum.
        /// </summary>
        /// <value>The intensity data sum.</value>
        public Single IntensityDataSum
        {
            get { return intensityDataSum; }
        }

        /// <summary>
        /// Gets the component data.
        /// </summary>
        /// <value>The component data.</value>
        public Single[][] ComponentData
        {
            get
            {
                Single[][] result;
                lock (dataSync)
                    result = componentData;
                return result;
            }
        }

        /// <summary>
        /// Gets the component data sum.
        /// </summary>
        /// <value>The component data sum.</value>
        public Single ComponentDataSum
        {
            get { return componentDataSum; }
        }

        /// <summary>
        /// Returns a copy of the Zero-One Single array containing the
        /// individual RGB/Intensity for this channel's current histogram data
        /// </summary>
        /// <value>Thread-safe view of the histogram data</value>
        public Single[][] SafeComponentData
        {
            // Array.Clone copies only the outer array, so the per-channel arrays are still the
            // live, shared bins.
            get
            {
                Single[][] result;
                lock (dataSync)
                    result = (Single[][])componentData.Clone();
                return result;
            }
        }

        #endregion

        #region --- Methods ---
        /// <summary>
        /// Updates the histogram bins using data from an image accessor.
        /// </summary>
        /// <param name="imageAccessor">an accessor providing access to the image.</param>
        /// <param name="rangeLow">The low range value of the current histogram</param>
        /// <param name="rangeHigh">The high range value of the current histogram</param>
        /// <param name="componentLowValue">the lowest value to use to create the histogram</param>
        /// <param name="componentHighValue">the highest value to use to create the histogram</param>
        public void Update(ImageAccessor imageAccessor, Double rangeLow, Double rangeHigh, Double componentLowValue, Double componentHighValue)
        {
            Update(imageAccessor, rangeLow, rangeHigh, componentLowValue, componentHighValue, false);
        }

        /// <summary>
        /// Updates the histogram bins using data from an image accessor.
        /// </summary>
        /// <param name="imageAccessor">an accessor providing access to the image.</param>
        /// <param name="rangeLow">The low range value of the current histogram</param>
        /// <param name="rangeHigh">The high range value of the current histogram</param>
        /// <param name="componentLowValue">the lowest value to use to create the histogram</param>
        /// <param name="componentHighValue">the highest value to use to create the histogram</param>
        /// <param name="lockPixelValueRange">For floating point images this allows you to fill a
        /// predefined range of the bins</param>
        public void Update(ImageAccessor imageAccessor, Double rangeLow, Double rangeHigh, Double componentLowValue, Double componentHighValue, Boolean lockPixelValueRange)
        {
            // The range fields are stored before the null check, so a null accessor still changes
            // the reported range.
            this.rangeLow = rangeLow;
            this.rangeHigh = rangeHigh;
            this.componentLowValue = componentLowValue;
            this.componentHighValue = componentHighValue;

            if (imageAccessor == null)
                return;

            // If live refresh mode is set then the calculation is cut short to save time.
            ImageDocument imageDocument = imageAccessor.Container as ImageDocument;
            SubsetBounds subsetBounds = imageAccessor.Bounds.Clone();
            // Tile refresh reads at most a 2000 x 2000 region; sampling is then limited further by
            // SampleSize.
            if (imageDocument != null && imageDocument.SuppressUpdateForTiles == true)
            {
                subsetBounds.SizeX = Math.Min(subsetBounds.SizeX, 2000);
                subsetBounds.SizeY = Math.Min(subsetBounds.SizeY, 2000);
            }

            TimingSection timingSection = new TimingSection(this, 1, "Update Histogram for ImageAccessor", "Imaging");
            lock (dataSync)
            {
                // The bins are replaced rather than cleared, so arrays handed out earlier keep
                // their old contents.
                intensityData = new Single[BinCount];
                componentData = new Single[1][];
                componentData[0] = intensityData;

                Int32 width = Math.Min(subsetBounds.SizeX, SampleSize);
                Int32 height = Math.Min(subsetBounds.SizeY, SampleSize);
                int sampleCount = width * height;
                // An empty region returns with empty bins and leaves the update flag and float
                // mapping from the previous run.
                if (sampleCount <= 0)
                    return;

                PixelType pixelType = imageAccessor.PixelType;
                Int32 bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);

                Boolean isColorType = false;
                Boolean isFloatType = false;

                switch (pixelType)
                {
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgra32:
                        isColorType = true;
                        break;
                    case PixelType.Gray32Float:
                    case PixelType.Gray64ComplexFloat:
                        isFloatType = true;
                        break;
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        isFloatType = true;
                        isColorType = true;
                        break;
                }

                isColor = isColorType;
                isFloat = isFloatType;

                // The copy below converts to three bytes per pixel, so the stride must use 3
                // rather than 4.
                if (pixelType == PixelType.Bgra32)
                {
                    // use B+G+R color data, ignore alpha channel
                    pixelType = PixelType.Bgr24;
                    bytesPerPixel = 3;
                }

                // In color mode component 0 is a new array, separate from intensityData, so the
                // intensity histogram is normalized by its own pass further down.
                if (isColor)
                {
                    // Enlarge to three channels if we need to
                    if (componentData.Length < 3)
                    {
                        componentData = new Single[3][];
                        componentData[0] = new Single[BinCount];
                        componentData[1] = new Single[BinCount];
                        componentData[2] = new Single[BinCount];
                    }
                }
                else
                {
                    // Or reset back to one channel, one intensity.
                    if (componentData.Length > 1)
                    {
                        componentData = new Single[1][];
                        componentData[0] = intensityData;
                    }
                }

                // Sentinels: any value found replaces them. If nothing is recorded, the float
                // range below comes from these extremes.
                maxComponentValueWithNonZeroFrequency = Double.MinValue;
                minComponentValueWithNonZeroFrequency = Double.MaxValue;

                // Sample the pixel buffer directly - speed the histogram 8-10x
                var stride = width * bytesPerPixel;
                // The buffer holds exactly width x height pixels packed with no row padding,
                // matching the stride passed to the copy.
                var bufferPixelArray = new Byte[stride * height];

                imageAccessor.CopyPixelsToArray(
                    subsetBounds, Int32Rect.Empty,
                    bufferPixelArray, stride, 0,
                    pixelType, new Int32Rect(0, 0, width, height),
                    Int32Rect.Empty, null, BoundsOrigin.Absolute);

                FillIntensityBins(bufferPixelArray, sampleCount, pixelType, lockPixelValueRange, true);

                // first let's find the maximum value to be able to scale it to 1.
                Double maximumValue = 0;
                // One maximum is taken over all channels, so after scaling the channels keep their
                // heights relative to each other.
                for (int i = 0; i < componentData.Length; i++)
                {
                    Single[] channelData = componentData[i];
                    for (int j = 0; j < channelData.Length; j++)
                    {
                        if (channelData[j] > maximumValue)
                            maximumValue = channelData[j];
                    }
                }

                // now scale the histogram
                Double scaleFactor = 0;
                // An all-empty histogram leaves the scale at 0, so the sum below is 0 instead of a
                // division by zero.
                if (maximumValue != 0)
                {
                    scaleFactor = 1.0 / maximumValue;
                    for (int i = 0; i < componentData.Length; i++)
                    {
                        Single[] channelData = componentData[i];
                        for (int j = 0; j < channelData.Length; j++)
                        {
                            channelData[j] = (Single)(channelData[j] * scaleFactor);
                        }
                    }
                }

                // Pixel count in normalized units; for example, 40000 samples with a tallest bin
                // of 1000 gives 40.
                componentDataSum = (Single)(sampleCount * scaleFactor);

                // also scale in case it's an actual separate channel from channel data
                if (intensityData != componentData[0])
                {
                    Single[] channelData = intensityData;
                    Double maxVal = 0;
                    for (int j = 0; j < channelData.Length; j++)
                    {
                        if (channelData[j] > maxVal)
                            maxVal = channelData[j];
                    }

                    Double iFactor = 0;
                    if (maxVal != 0)
                    {
                        iFactor = 1.0 / maxVal;
                        for (int j = 0; j < channelData.Length; j++)
                        {
                            channelData[j] = (Single)(channelData[j] * iFactor);
                        }
                    }

                    intensityDataSum = (Single)(sampleCount * iFactor);
                }

                // Factor and offset map float values onto 0-255: adding the offset moves the
                // minimum to 0, and multiplying by the factor takes the maximum to 255. For
                // example, min -2 and max 3 give offset 2 and factor 255 / 5 = 51.
                if (isFloat)
                {
                    Double histogramRange = maxComponentValueWithNonZeroFrequency - minComponentValueWithNonZeroFrequency;
                    Double histogramOffset = -minComponentValueWithNonZeroFrequency;
                    // If every value is the same nonzero value, range 2 and offset 1 give a factor
                    // of 127.5.
                    if ((histogramRange == 0.0) && (histogramOffset != 0.0))
                    {
                        histogramRange = 2.0;
                        histogramOffset = 1.0;
                    }
                    else if (histogramRange == 0.0)
                    {
                        // If every value is zero, the range is set to 255, which makes the factor
                        // 1.
                        histogramRange = intensityData.Length - 1;
                    }

                    factor = (intensityData.Length - 1) / histogramRange;
                    offset = histogramOffset;
                }
                updateCompleted = true;
            }
            timingSection.Stop();
        }

        /// <summary>
        /// Get the histogram arrays and store them in the channel histogram object
        /// </summary>
        /// <param name="histogram0">The first channel in the histogram</param>
        /// <param name="histogram1">The second channel in the histogram</param>
        /// <param name="histogram2">The third channel in the histogram</param>
        /// <param name="rangeLow">The low range value of the current histogram</param>
        /// <param name="rangeHigh">The high range value of the current histogram</param>
        /// <param name="componentLowValue">the lowest value to use to create the histogram</param>
        /// <param name="componentHighValue">the highest value to use to create the histogram</param>
        /// <param name="pixelType">Identifies whether the histogram creation data was in color format</param>
        public void UpdateFromArray(UInt32[] histogram0, UInt32[] histogram1, UInt32[] histogram2, Double rangeLow, Double rangeHigh, Double componentLowValue, Double componentHighValue, PixelType pixelType)
        {
            this.rangeLow = rangeLow;
            this.rangeHigh = rangeHigh;
            this.componentLowValue = componentLowValue;
            this.componentHighValue = componentHighValue;

            // Only histogram0 is checked. In color mode histogram1 and histogram2 must also have
            // at least 256 entries.
            if ((histogram0 == null) || (histogram0.Length != BinCount))
                return;

            // The type flags are set before the lock, unlike the sampling updates, so readers may
            // see them change ahead of the bins.
            isColor = false;
            isFloat = false;

            switch (pixelType)
            {
                case PixelType.Bgr24:
                case PixelType.Bgr48:
                case PixelType.Bgra32:
                    isColor = true;
                    break;
                case PixelType.Gray32Float:
                case PixelType.Gray64ComplexFloat:
                    isFloat = true;
                    break;
                case PixelType.Bgr96Float:
                case PixelType.Bgr192ComplexFloat:
                    isFloat = true;
                    isColor = true;
                    break;
            }

            lock (dataSync)
            {
                intensityData = new Single[BinCount];

                if (isColor)
                {
                    // Clear original channel data - also removes color data display.
                    componentData = new Single[3][];
                    componentData[0] = new Single[BinCount];
                    componentData[1] = new Single[BinCount];
                    componentData[2] = new Single[BinCount];

                    Single[] cData0 = componentData[0];
                    Single[] cData1 = componentData[1];
                    Single[] cData2 = componentData[2];
                    // In color mode the intensity histogram is taken from the first channel's
                    // counts.
                    Single[] cData3 = intensityData;
                    for (Int32 i = 0; i < BinCount; i++)
                    {
                        cData0[i] = histogram0[i];
                        cData1[i] = histogram1[i];
                        cData2[i] = histogram2[i];
                        cData3[i] = histogram0[i];
                    }
                }
                else
                {
                    // Or reset back to one channel, one intensity.
                    if (componentData != null)
                    {
                        componentData = new Single[1][];
                        componentData[0] = intensityData;

                        Single[] cData0 = componentData[0];
                        for (Int32 i = 0; i < BinCount; i++)
                        {
                            cData0[i] = histogram0[i];
                        }
                    }
                }

                UInt32 minHisto;
                UInt32 maxHisto;

                // The minimum and maximum come from the lowest and highest bin positions of
                // histogram0 that have nonzero entries.
                GetMinMaxNonZeroFrequency(histogram0, out minHisto, out maxHisto);
                maxComponentValueWithNonZeroFrequency = maxHisto;
                minComponentValueWithNonZeroFrequency = minHisto;

                // Find maximum value to scale the histogram display.
                Double maximumValue = 0;
                Double histogramSum = 0;
                for (int i = 0; i < componentData.Length; i++)
                {
                    Single[] channelData = componentData[i];
                    for (Int32 j = 0; j < channelData.Length; j++)
                    {
                        histogramSum += channelData[j];
                        if (channelData[j] > maximumValue)
                            maximumValue = channelData[j];
                    }
                }
                // Averages the total across channels, so the sum is the count for one channel. For
                // example, three channels totalling 30000 give 10000.
                histogramSum /= componentData.Length;

                Double scaleFactor = 0;
                if (maximumValue != 0)
                {
                    scaleFactor = 1.0 / maximumValue;
                    for (Int32 i = 0; i < componentData.Length; i++)
                    {
                        Single[] channelData = componentData[i];
                        for (Int32 j = 0; j < channelData.Length; j++)
                        {
                            channelData[j] = (Single)(channelData[j] * scaleFactor);
                        }
                    }
                }

                // This is 0 when every count was zero.
                componentDataSum = (Single)(histogramSum * scaleFactor);

                if (intensityData != componentData[0])
                {
                    Single[] channelData = intensityData;
                    Double maxVal = 0, sum = 0;
                    for (int j = 0; j < channelData.Length; j++)
                    {
                        sum += channelData[j];
                        if (channelData[j] > maxVal)
                            maxVal = channelData[j];
                    }

                    Double iFactor = 0;
                    if (maxVal != 0)
                    {
                        iFactor = 1.0 / maxVal;
                        for (int j = 0; j < channelData.Length; j++)
                        {
                            channelData[j] = (Single)(channelData[j] * iFactor);
                        }
                    }

                    // Unlike the sampling updates, this sum comes from the intensity bins
                    // themselves, not from a pixel count.
                    intensityDataSum = (Single)(sum * iFactor);
                }

                if (isFloat)
                {
                    Double histogramRange = maxComponentValueWithNonZeroFrequency - minComponentValueWithNonZeroFrequency;
                    Double histogramOffset = -minComponentValueWithNonZeroFrequency;
                    if ((histogramRange == 0.0) && (histogramOffset != 0.0))
                    {
                        histogramRange = 2.0;
                        histogramOffset = 1.0;
                    }
                    else if (histogramRange == 0.0)
                    {
                        histogramRange = intensityData.Length - 1;
                    }

                    factor = (intensityData.Length - 1) / histogramRange;
                    offset = histogramOffset;
                }

                updateCompleted = true;
            }
        }

        /// <summary>
        /// Updates the histogram bins using data from an collection of image accessors.
        /// </summary>
        /// <param name="imageAccessorCollection">an array of accessors which together comprise a full image plane.</param>
        /// <param name="rangeLow">The low range value of the current histogram</param>
        /// <param name="rangeHigh">The high range value of the current histogram</param>
        /// <param name="componentLowValue">the lowest value to use to create the histogram</param>
        /// <param name="componentHighValue">the highest value to use to create the histogram</param>
        /// <param name="allowSubSampling">Allow subsampling of the data for faster calculation
        ///  of the histogram from large data sets.</param>
        /// <param name="refillBins">clear existing component bins</param>
        public void Update(ImageAccessorCollection imageAccessorCollection, Double rangeLow, Double rangeHigh, Double componentLowValue, Double componentHighValue, Boolean allowSubSampling, Boolean refillBins = true)
        {
            // Only accessors that have at least one sub-block are kept. If none remain, nothing
            // changes, not even the range fields.
            imageAccessorCollection = GetImageAccessorCollectionSubsetContainingSubBlocks(imageAccessorCollection);
            if (imageAccessorCollection == null || imageAccessorCollection.Count < 1)
                return;

            TimingSection timingSection = new TimingSection(this, 1, "Update Histogram for ImageAccessor collection", "Imaging");
            lock (dataSync)
            {
                // With refillBins false the existing bins are kept and new samples are added onto
                // them.
                if (intensityData == null || refillBins)
                {
                    intensityData = new Single[BinCount];
                    componentData = new Single[1][];
                    componentData[0] = intensityData;
                }

                PixelType pixelType = imageAccessorCollection[0].PixelType;
                Int32 bytesPerPixel = PixelHelper.GetBytesPerPixel(pixelType);


                Boolean isColorType = false;
                Boolean isFloatType = false;
                switch (pixelType)
                {
                    case PixelType.Bgr24:
                    case PixelType.Bgr48:
                    case PixelType.Bgra32:
                        isColorType = true;
                        break;
                    case PixelType.Gray32Float:
                    case PixelType.Gray64ComplexFloat:
                        isFloatType = true;
                        break;
                    case PixelType.Bgr96Float:
                    case PixelType.Bgr192ComplexFloat:
                        isFloatType = true;
                        isColorType = true;
                        break;
                }

                isColor = isColorType;
                isFloat = isFloatType;

                // The copy converts to Bgr24.
                PixelType sourcePixelType = pixelType;
                if (pixelType == PixelType.Bgra32)
                {
                    pixelType = PixelType.Bgr24;
                    bytesPerPixel = 3;
                }

                // Channel layout is only changed when refilling, so accumulating passes keep the
                // existing arrays.
                if (refillBins)
                {
                    if (isColor)
                    {
                        // Enlarge to three channels if we need to
                        if (componentData.Length < 3)
                        {
                            componentData = new Single[3][];
                            componentData[0] = new Single[BinCount];
                            componentData[1] = new Single[BinCount];
                            componentData[2] = new Single[BinCount];
                        }
                    }
                    else
                    {
                        // Or reset back to one channel, one intensity.
                        if (componentData.Length > 1)
                        {
                            componentData = new Single[1][];
                            componentData[0] = intensityData;
                        }
                    }

                }

                this.rangeLow = rangeLow;
                this.rangeHigh = rangeHigh;
                this.componentLowValue = componentLowValue;
                this.componentHighValue = componentHighValue;

                Byte[] bufferPixelArray = null;

                maxComponentValueWithNonZeroFrequency = Double.MinValue;
                minComponentValueWithNonZeroFrequency = Double.MaxValue;

                // Reduce sampling along a regular range of planes to 200 planes.
                if (allowSubSampling && imageAccessorCollection.Count > 200)
                {
                    ImageAccessorCollection outputCollection = new ImageAccessorCollection();
                    Double stride = (imageAccessorCollection.Count - 1) / 199.0;
                    for (Int32 i = 0; i < 200; i++)
                    {
                        // Adding 0.5 before truncating rounds to the nearest index.
                        Int32 index = (Int32)(i * stride + 0.5);
                        outputCollection.Add(imageAccessorCollection[index]);
                    }
                    imageAccessorCollection = outputCollection;
                }

                Int32 totalPixels = 0;
                foreach (ImageAccessor imageAccessor in imageAccessorCollection)
                {
                    // Accessors whose pixel type differs from the one used for the copy are
                    // skipped, not converted.
                    if (imageAccessor.PixelType != sourcePixelType)
                    {
                        Debug.Fail("We cannot yet handle heterogeneous collections for histogram calculation.");
                        continue;
                    }

                    Int32 width = Math.Min(imageAccessor.Bounds.SizeX, SampleSize);
                    Int32 height = Math.Min(imageAccessor.Bounds.SizeY, SampleSize);
                    // The pixel count is added up over all accessors.
                    Int32 pixelCount = width * height;
                    if (pixelCount <= 0)
                        continue;
                    totalPixels += pixelCount;

                    // Sample the pixel buffer directly - speed the histogram 8-10x
                    var stride = width * bytesPerPixel;
                    var arraySize = stride * height;
                    // The buffer only ever grows, so one allocation is reused across accessors of
                    // equal or smaller size.
                    if (bufferPixelArray == null ||
                        arraySize > bufferPixelArray.Length)
                        bufferPixelArray = new Byte[arraySize];

                    imageAccessor.CopyPixelsToArray(
                        imageAccessor.Bounds, Int32Rect.Empty,
                        bufferPixelArray, stride, 0,
                        pixelType, new Int32Rect(0, 0, width, height),
                        Int32Rect.Empty, null, BoundsOrigin.Absolute);
                    // The lockPixelValueRange argument is always true here.
                    FillIntensityBins(bufferPixelArray, pixelCount, pixelType, true, refillBins);
                }

                // Normalization is skipped when accumulating, so the bins keep raw counts until a
                // refilling pass scales them.
                if (refillBins)
                {
                    // first let's find the maximum value to be able to scale it to 1.
                    Double maximumValue = 0;
                    for (int i = 0; i < componentData.Length; i++)
                    {
                        Single[] channelData = componentData[i];
                        for (Int32 j = 0; j < channelData.Length; j++)
                        {
                            if (channelData[j] > maximumValue)
                                maximumValue = channelData[j];
                        }
                    }
                    // now scale the histogram
                    Double factor = 0;
                    if (maximumValue != 0)
                    {
                        factor = 1.0 / maximumValue;
                        for (int i = 0; i < componentData.Length; i++)
                        {
                            Single[] channelData = componentData[i];
                            for (Int32 j = 0; j < channelData.Length; j++)
                            {
                                channelData[j] = (Single)(channelData[j] * factor);
                            }
                        }
                    }

                    componentDataSum = (Single)(totalPixels * factor);

                    // also scale in case it's an actual separate channel from channel data
                    if (intensityData != componentData[0])
                    {
                        Single[] channelData = intensityData;
                        Double maxVal = 0;
                        for (int j = 0; j < channelData.Length; j++)
                        {
                            if (channelData[j] > maxVal)
                                maxVal = channelData[j];
                        }
                        Double factor2 = 0;
                        if (maxVal != 0)
                        {
                            factor2 = 1.0 / maxVal;
                            for (int j = 0; j < channelData.Length; j++)
                            {
                                channelData[j] = (Single)(channelData[j] * factor2);
                            }
                        }
                        intensityDataSum = (Single)(totalPixels * factor2);
                    }
                }

                if (isFloat)
                {
                    Double histogramRange = maxComponentValueWithNonZeroFrequency - minComponentValueWithNonZeroFrequency;
                    Double histogramOffset = -minComponentValueWithNonZeroFrequency;
                    if ((histogramRange == 0.0) && (histogramOffset != 0.0))
                    {
                        histogramRange = 2.0;
                        histogramOffset = 1.0;
                    }
                    else if (histogramRange == 0.0)
                    {
                        histogramRange = intensityData.Length - 1;
                    }

                    factor = (intensityData.Length - 1) / histogramRange;
                    offset = histogramOffset;
                }
                updateCompleted = true;
            }
            timingSection.Stop();
        }

        /// <summary>
        /// Returns the image accessors that contain at least one sub-block.
        /// </summary>
        static ImageAccessorCollection GetImageAccessorCollectionSubsetContainingSubBlocks(ImageAccessorCollection imageAccessorCollection)
        {
            if (imageAccessorCollection == null)
                return null;

            ImageAccessorCollection avResult = new ImageAccessorCollection();
            ImageSubBlockCollection subBlockCollection;
            foreach (ImageAccessor av in imageAccessorCollection)
            {
                subBlockCollection = av.GetSubBlocks();
                if (subBlockCollection != null && subBlockCollection.Count > 0)
                    avResult.Add(av);
            }
            return avResult;
        }
        /// <summary>
        /// Histograms do not populate all their bins for short sampling images, so fill the
        /// histogram to remove LUT noise.
        /// </summary>
        private static void CompleteUpsampledIntensityBins(Single[] bins, Double binScale, Int32 startValue)
        {
            // An infinite scale would make the bin indices meaningless, so no fill is done.
            if (Double.IsInfinity(binScale))
                return;

            // Walks consecutive integer values from startValue and finds the bin each one lands
            // in. The bins between two landing bins are filled in by linear interpolation.
            Int32 fillValue = startValue + 1;
            UInt32 bin0 = 0;
            UInt32 bin1 = (UInt32)Math.Round((fillValue - startValue) * binScale);

            while (bin0 < bins.Length)
            {
                // Adjacent or repeated landing bins leave no gap to fill.
                if ((bin0 + 1) < bin1)
                {
                    // fill in bin0+1..bin1-1
                    UInt32 distance = bin1 - bin0;
                    for (UInt32 i = bin0 + 1; i < bin1; i++)
                    {
                        if (i >= bins.Length)
                            break;
                        // When the next landing bin is past the end, the rest of the bins copy
                        // bin0's value because there is no right-hand value to interpolate toward.
                        if (bin1 < bins.Length)
                            bins[i] = ((bin1 - i) * bins[bin0] +
                                                (i - bin0) * bins[bin1]) / distance;
                        else
                            bins[i] = bins[bin0];
                    }
                }

                bin0 = bin1;
                bin1 = (UInt32)Math.Round((++fillValue - startValue) * binScale);
            }
        }

        /// <summary>
        /// Zero entries are ignored. If every entry is zero, min stays UInt32.MaxValue and max
        /// stays 0.
        /// </summary>
        private static void GetMinMaxNonZeroFrequency(UInt32[] histo, out UInt32 minHisto, out UInt32 maxHisto)
        {
            UInt32 histoMin = UInt32.MaxValue;
            UInt32 histoMax = 0;
            Int32 histoCount = histo.Length;
            for (int i = 0; i < histoCount; i++)
            {
                UInt32 freqValue = histo[i];
                if (freqValue == 0)
                    continue;
                if (i < histoMin)
                    histoMin = (UInt32)i;
                if (histoMax < i)
                    histoMax = (UInt32)i;
            }
            minHisto = histoMin;
            maxHisto = histoMax;
        }
        #endregion
    }
}
