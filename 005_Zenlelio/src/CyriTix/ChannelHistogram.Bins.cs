using System;

namespace CyriTix
{
    /// <summary>
    /// Counting pixel values into the bins of the histogram.
    /// </summary>
    public partial class ChannelHistogram
    {
        /// <summary>
        /// Counts the pixels of a packed buffer into the bins: each stored component into its
        /// component bins (in the order the components are stored) and, for color pixels, their
        /// mean into the intensity bins.
        /// </summary>
        /// <param name="pixels">The pixels, packed without row padding.</param>
        /// <param name="pixelCount">The number of pixels in the buffer.</param>
        /// <param name="pixelType">The pixel type of the buffer.</param>
        /// <param name="lockPixelValueRange">Whether the bins span the component range
        /// (componentLowValue to componentHighValue); otherwise integer values span the range of
        /// their type and float values the range that they cover.</param>
        /// <param name="updateValueRange">Whether the smallest and largest values with a
        /// nonzero frequency are extended by these pixels.</param>
        private void FillIntensityBins(Byte[] pixels, Int32 pixelCount, PixelType pixelType, Boolean lockPixelValueRange, Boolean updateValueRange)
        {
            Int32 components;
            Int32 bytesPerComponent;
            Boolean isFloatData;
            Int32 componentStride;
            switch (pixelType)
            {
                case PixelType.Gray8:
                    components = 1; bytesPerComponent = 1; isFloatData = false; componentStride = 1;
                    break;
                case PixelType.Gray16:
                    components = 1; bytesPerComponent = 2; isFloatData = false; componentStride = 2;
                    break;
                case PixelType.Gray32Float:
                    components = 1; bytesPerComponent = 4; isFloatData = true; componentStride = 4;
                    break;
                case PixelType.Gray64ComplexFloat:
                    // The real part of each value is counted.
                    components = 1; bytesPerComponent = 4; isFloatData = true; componentStride = 8;
                    break;
                case PixelType.Bgr24:
                    components = 3; bytesPerComponent = 1; isFloatData = false; componentStride = 1;
                    break;
                case PixelType.Bgra32:
                    components = 3; bytesPerComponent = 1; isFloatData = false; componentStride = 1;
                    break;
                case PixelType.Bgr48:
                    components = 3; bytesPerComponent = 2; isFloatData = false; componentStride = 2;
                    break;
                case PixelType.Bgr96Float:
                    components = 3; bytesPerComponent = 4; isFloatData = true; componentStride = 4;
                    break;
                case PixelType.Bgr192ComplexFloat:
                    components = 3; bytesPerComponent = 4; isFloatData = true; componentStride = 8;
                    break;
                default:
                    return;
            }

            Int32 bytesPerPixel = pixelType == PixelType.Bgra32 ? 4 : components * componentStride;
            pixelCount = Math.Min(pixelCount, pixels.Length / bytesPerPixel);

            // The value range that the 256 bins span.
            Double low;
            Double high;
            if (lockPixelValueRange)
            {
                low = componentLowValue;
                high = componentHighValue;
            }
            else if (!isFloatData)
            {
                low = 0;
                high = bytesPerComponent == 1 ? Byte.MaxValue : UInt16.MaxValue;
            }
            else
            {
                low = Double.MaxValue;
                high = Double.MinValue;
                for (Int32 pixel = 0; pixel < pixelCount; pixel++)
                {
                    for (Int32 component = 0; component < components; component++)
                    {
                        Double value = ReadComponent(pixels, pixel * bytesPerPixel + component * componentStride, bytesPerComponent, isFloatData);
                        low = Math.Min(low, value);
                        high = Math.Max(high, value);
                    }
                }
            }

            Double scale = high > low ? (BinCount - 1) / (high - low) : 0;
            Single[] intensityBins = intensityData;
            for (Int32 pixel = 0; pixel < pixelCount; pixel++)
            {
                Double sum = 0;
                for (Int32 component = 0; component < components; component++)
                {
                    Double value = ReadComponent(pixels, pixel * bytesPerPixel + component * componentStride, bytesPerComponent, isFloatData);
                    sum += value;
                    if (updateValueRange && value != 0)
                    {
                        minComponentValueWithNonZeroFrequency = Math.Min(minComponentValueWithNonZeroFrequency, value);
                        maxComponentValueWithNonZeroFrequency = Math.Max(maxComponentValueWithNonZeroFrequency, value);
                    }

                    Single[] bins = component < componentData.Length ? componentData[component] : null;
                    if (bins != null)
                    {
                        bins[ToBin(value, low, scale)]++;
                    }
                }

                // With one component the component bins are the intensity bins.
                if (components > 1 && intensityBins != null && (componentData.Length == 0 || intensityBins != componentData[0]))
                {
                    intensityBins[ToBin(sum / components, low, scale)]++;
                }
            }
        }

        private static Double ReadComponent(Byte[] pixels, Int32 offset, Int32 bytesPerComponent, Boolean isFloatData)
        {
            if (isFloatData)
            {
                return BitConverter.ToSingle(pixels, offset);
            }

            return bytesPerComponent == 2 ? BitConverter.ToUInt16(pixels, offset) : pixels[offset];
        }

        private static Int32 ToBin(Double value, Double low, Double scale)
        {
            Double bin = (value - low) * scale;
            if (Double.IsNaN(bin) || bin < 0)
            {
                return 0;
            }

            return bin >= BinCount - 1 ? BinCount - 1 : (Int32)Math.Round(bin);
        }
    }
}
