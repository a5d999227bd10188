namespace CyriTix {
    using System;
    using System.Windows;

    /// <summary>
    /// This class provides functions to create histogram buffers. 
    /// </summary>
    public partial class Histogrammer {
        /// <summary>
        /// Initializes a new instance of the <see cref="Histogrammer"/> class.
        /// </summary>
        public Histogrammer() {
        }
    
        /// <summary>
        /// Counts the values at the pointer address, corrects using factor and offset and increases that corresponding
        /// value in the histogram by 1. 
        /// </summary>
        /// <param name="buffer">The pointer that points to the array of values for counting. Buffer must point to Gray32Float data</param>
        /// <param name="histogram">The array of ulong values that serves as the histogram buffer</param>
        /// <param name="size">The total size of the buffer. This really means the number of values to be counted. buffer array is sized size/4, histogram 
        /// is of a size so that its length is purely determined by maxValue+1</param>
        /// <param name="factor">The value that maxValue is multiplied with</param>
        /// <param name="offset">The value that the measured value is corrected by</param>
        /// <param name="isAbsolute">Indicates that we calculate the absolute value for counting, not the signed pixel values</param>
        public static void HistogramGray32Float(IntPtr buffer, ulong[] histogram, int size, float factor, float offset, bool isAbsolute) {
            // The byte count becomes a count of floats, so the loop runs once per 4-byte value.
            size /= 4;   // loop counting doesn't care about types, let int (4bytes) be the quantum size
            unsafe {
                fixed (ulong* hp = histogram) {
                    float* src = (float*)buffer.ToPointer();
                    if (isAbsolute) {
                        for (int i = 0; i < size; ++i) {
                            // Bin index is (|v| + offset) * factor, rounded to the nearest bin by
                            // adding 0.5 before truncating. With min -2, max 6, offset 2 and
                            // factor 255/8 = 31.875, the value 6 lands in bin 255 and -2 lands in
                            // bin 0. The index is not range-checked, so factor and offset must
                            // keep every value inside 0..histogram.Length-1.
                            ulong* dest = hp + (int)((Math.Abs(src[i]) + offset) * factor + 0.5f);
                            dest[0] += 1;
                        }
                    } else {
                        for (int i = 0; i < size; ++i) {
                            // Signed form of the same mapping: (v + offset) * factor + 0.5,
                            // truncated to int. Offset must be at least -min so that no index goes
                            // below zero.
                            ulong* dest = hp + (int)((src[i] + offset) * factor + 0.5f);
                            dest[0] += 1;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Counts the values at the pointer address, corrects using factor and offset and increases that corresponding
        /// value in the histogram by 1. 
        /// </summary>
        /// <param name="buffer">The pointer that points to the array of values for counting. Buffer must point to Bgr96Float data</param>
        /// <param name="histogram">The array of ulong values that serves as the histogram buffer</param>
        /// <param name="size">The total size of the buffer. This really means the number of values to be counted. buffer array is sized size/4, histogram 
        /// is of a size so that its length is purely determined by maxValue+1</param>
        /// <param name="factor">The value that maxValue is multiplied with</param>
        /// <param name="offset">The value that the measured value is corrected by</param>
        /// <param name="isAbsolute">Indicates that we calculate the absolute value for counting, not the signed pixel values</param>
        public static void HistogramBgr96Float(IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute) {
            // Three channel arrays are pinned below, so fewer than three would fail when indexing
            // histogram[2].
            if (histogram.Length < 3) {
                throw new ArgumentException("The histogram buffer needs to have at least 3 compartments");
            }
            // From here on, size counts floats, not pixels. Each loop pass reads three of them, so
            // size should be a multiple of 3.
            size /= 4;   // loop counting doesn't care about types, let int (4bytes) be the quantum size
            unsafe {
                // Values are read in the order histogram[0], [1], [2] within each 12-byte pixel.
                // Which array holds which color follows that memory order.
                fixed (ulong* r = histogram[0], g = histogram[1], b = histogram[2]) {
                    float* src = (float*)buffer.ToPointer();
                    if (isAbsolute) {
                        // i advances inside the body, three floats per pass, one per channel.
                        for (int i = 0; i < size;) {
                            ulong* dest = r + (int)((Math.Abs(src[i++]) + offset) * factor + 0.5f);
                            dest[0] += 1;
                            dest = g + (int)((Math.Abs(src[i++]) + offset) * factor + 0.5f);
                            dest[0] += 1;
                            dest = b + (int)((Math.Abs(src[i++]) + offset) * factor + 0.5f);
                            dest[0] += 1;
                        }
                    } else {
                        for (int i = 0; i < size;) {
                            ulong* dest = r + (int)((src[i++] + offset) * factor + 0.5f);
                            dest[0] += 1;
                            dest = g + (int)((src[i++] + offset) * factor + 0.5f);
                            dest[0] += 1;
                            dest = b + (int)((src[i++] + offset) * factor + 0.5f);
                            dest[0] += 1;
                        } 
                    }
                }
            }
        }
        
        /// <summary>
        /// Counts the values at the pointer address, corrects using factor and offset and increases that corresponding
        /// value in the histogram by 1. 
        /// </summary>
        /// <param name="buffer">The pointer that points to the array of values for counting. Buffer must point to Gray64ComplexFloat data</param>
        /// <param name="histogram">The array of ulong values that serves as the histogram buffer</param>
        /// <param name="size">The total size of the buffer. This really means the number of values to be counted. buffer array is sized size/4, histogram 
        /// is of a size so that its length is purely determined by maxValue+1</param>
        /// <param name="factor">The value that maxValue is multiplied with</param>
        /// <param name="offset">The value that the measured value is corrected by</param>
        /// <param name="isAbsolute">Indicates that we calculate the absolute value for counting, not the signed pixel values</param>
        public static void HistogramGray64ComplexFloat(IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute) {
            // In absolute mode only histogram[0] is used, so a single array is enough. The signed
            // mode also needs histogram[1].
            if (!isAbsolute && histogram.Length < 2) {
                throw new ArgumentException("The histogram buffer needs to have at least 2 compartments");
            }
            // Each complex pixel is two floats, real then imaginary, so size here counts floats
            // and each pass consumes two.
            size /= 4;   // loop counting doesn't care about types, let int (4bytes) be the quantum size
            unsafe {
                fixed (ulong* all = histogram[0]) {
                    if (!isAbsolute) {
                        fixed (ulong* im = histogram[1]) {
                            float* src = (float*)buffer.ToPointer();
                            for (int i = 0; i < size;) {
                                // In signed mode the real parts go to histogram[0] and the
                                // imaginary parts to histogram[1], both with the same factor and
                                // offset.
                                ulong* dest = all + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = im + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                            }
                        }
                    } else {
                        float* src = (float*)buffer.ToPointer();
                        for (int i = 0; i < size;) {
                            float re = src[i++];
                            float im = src[i++];
                            // In absolute mode the magnitude sqrt(re² + im²) is counted. It is
                            // never negative, so offset = -min of the magnitudes keeps indices at
                            // 0 or above.
                            ulong* dest = all + (int)((Math.Sqrt(re * re + im * im) + offset) * factor + 0.5f);
                            dest[0] += 1;
                        }       
                    }
                }
            }
        }
        
        /// <summary>
        /// Counts the values at the pointer address, corrects using factor and offset and increases that corresponding
        /// value in the histogram by 1. 
        /// </summary>
        /// <param name="buffer">The pointer that points to the array of values for counting. Buffer must point to Bgr192ComplexFloat data</param>
        /// <param name="histogram">The array of ulong values that serves as the histogram buffer. The array needs the count of its arrays to be 3 for absolute counting,
        /// or else 6.</param>
        /// <param name="size">The total size of the buffer. This really means the number of values to be counted. buffer array is sized size/4, histogram 
        /// is of a size so that its length is purely determined by maxValue+1</param>
        /// <param name="factor">The value that maxValue is multiplied with</param>
        /// <param name="offset">The value that the measured value is corrected by</param>
        /// <param name="isAbsolute">Indicates that we calculate the absolute value for counting, not the signed pixel values</param>
        public static void HistogramBgr192ComplexFloat(IntPtr buffer, ulong[][] histogram, int size, float factor, float offset, bool isAbsolute) {
            // Only the signed mode uses six arrays: three for real parts and three for imaginary
            // parts. Absolute mode uses the first three.
            if (!isAbsolute) {
                if (histogram.Length < 6 || histogram.Length < 3) {
                    throw new ArgumentException("The histogram buffer needs to have more compartments");
                }
            }
            // Each pixel holds three complex values, six floats. A signed pass reads six floats,
            // and an absolute pass also reads six through three re/im pairs.
            size /= 4;   // loop counting doesn't care about types, let int (4bytes) be the quantum size
            unsafe {
                fixed (ulong* allr = histogram[0], allg = histogram[1], allb = histogram[2]) {
                    if (!isAbsolute) {
                        // In signed mode, histogram[0..2] receive the real parts and
                        // histogram[3..5] the imaginary parts of the three channels, in memory
                        // order.
                        fixed (ulong* imr = histogram[3], img = histogram[4], imb = histogram[5]) {
                            float* src = (float*)buffer.ToPointer();
                            for (int i = 0; i < size;) {
                                ulong* dest = allr + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = imr + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = allg + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = img + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = allb + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                                dest = imb + (int)((src[i++] + offset) * factor + 0.5f);
                                dest[0] += 1;
                            }
                        }
                    } else {
                        float* src = (float*)buffer.ToPointer();
                        for (int i = 0; i < size;) {
                            float re = src[i++];
                            float im = src[i++];
                            // One magnitude per channel. The first re/im pair goes to
                            // histogram[0], the second to [1] and the third to [2].
                            ulong* dest = allr + (int)((Math.Sqrt(re * re + im * im) + offset) * factor + 0.5f);
                            dest[0] += 1;
                            re = src[i++];
                            im = src[i++];
                            dest = allg + (int)((Math.Sqrt(re * re + im * im) + offset) * factor + 0.5f);
                            dest[0] += 1;
                            re = src[i++];
                            im = src[i++];
                            dest = allb + (int)((Math.Sqrt(re * re + im * im) + offset) * factor + 0.5f);
                            dest[0] += 1;
                        }       
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates a one element array of ulongs that contains the histogram buffer for gray pixel types (non RGB) of the specified image rectangle. 
        /// </summary>
        /// <param name="imageAccessor">The input image accessor</param>
        /// <param name="rect">The input image interest rectangle that its values are counted into the histogram buffer.</param>
        /// <returns>One element array of ulongs that contain the histogram buffer</returns>
        public static ulong[] CreateHistogram(ImageAccessor imageAccessor, Int32Rect rect) {
            // Returns a single histogram. Integer types get maxValue + 1 bins; all float and
            // complex types are scaled into 256 bins.
            PixelType pt = imageAccessor.PixelType;
            PixelType compPt = PixelHelper.GetComponentPixelType(pt);   // Type of the component
            bool isComplex = PixelHelper.IsComplex(pt);
            // Complex images of any channel count are copied as single-channel complex, so the
            // magnitude path below handles them.
            if (isComplex) {
                compPt = PixelType.Gray64ComplexFloat;
            }
            // The row size uses the component type, not the source type, because CopyPixelsToArray
            // is asked to deliver compPt. The copy therefore converts to one component per pixel.
            int scanLineSize = rect.Width * PixelHelper.GetBytesPerPixel(compPt);
            int maxValue = 255;
            // For integer types the value itself is the bin index, so the histogram needs one bin
            // per possible value, for example 65536 bins for 16-bit.
            if (PixelHelper.GetIsInteger(pt)) {
                maxValue = (int)PixelHelper.GetMaxValue(pt);
            }
            // Bins start at zero. Every counting routine only increments, so a fresh array is
            // required for each call.
            ulong[] hist = new ulong[maxValue + 1];
            byte[] pixels = new byte[scanLineSize * rect.Height];
            // The rectangle is copied into a managed buffer that is pinned below, so the counting
            // routines can walk it by pointer.
            imageAccessor.CopyPixelsToArray(null, Int32Rect.Empty, pixels, scanLineSize, 0, compPt, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            unsafe {
                fixed (byte* pp = pixels) {
                    // Component types not listed leave the histogram all zeros.
                    switch (compPt) {
                        case PixelType.Gray8:
                            HistogramGray8((IntPtr)pp, hist, pixels.Length, null);
                            break;
                        case PixelType.Gray16:
                            HistogramGray16((IntPtr)pp, hist, pixels.Length, null);
                            break;
                        case PixelType.Gray32Float: {
                            // The min and max start at the opposite extremes, so the first pixel
                            // replaces both.
                            float[] max = { float.MinValue };
                            float[] min = { float.MaxValue };
                            // We need to calculate the min and max for this float image, otherwise we don't know we should apply
                            PixelConverter.GetPixelsMinMax((IntPtr)pp, pixels.Length / sizeof(float), PixelType.Gray32Float, ref min, ref max);
                            // Values are shifted by -min and scaled so that min maps to bin 0 and
                            // max to bin maxValue.
                            float range = max[0] - min[0];
                            float offset = -min[0];
                            // A flat image gives a zero range, and maxValue / 0 would be infinite.
                            // The substitute range of 2 with offset 1 - min maps the interval
                            // min-1..min+1 onto the bins, so a constant 0 lands in bin
                            // (0 + 1) * 127.5 + 0.5, which is bin 128.
                            if (range == 0) {
                                range = 2;
                                offset = 1 - min[0];
                            }
                            float factor = maxValue / range;
                            HistogramGray32Float((IntPtr)pp, hist, pixels.Length, factor, offset, false);
                            break;
                        }
                        case PixelType.Gray64ComplexFloat: {
                            float min = float.MaxValue;
                            float max = float.MinValue;
                            // The count is in pixels of 8 bytes, one re/im pair each.
                            int count = pixels.Length / sizeof(Gray64ComplexFloatPixel);
                            Gray64ComplexFloatPixel* px = (Gray64ComplexFloatPixel*)pp;
                            for (int i = 0; i < count; i++) {
                                // The minimum and maximum are taken over the magnitudes, which
                                // matches the absolute mode used in the call below.
                                float f = px[i].Abs();
                                if (f < min) {
                                    min = f;
                                }
                                if (f > max) {
                                    max = f;
                                }
                            }
                            float range = max - min;
                            float offset = -min;
                            if (range == 0) {
                                range = 2;
                                offset = 1 - min;
                            }
                            float factor = maxValue / range;
                            // The single histogram is wrapped in a one-element array. Absolute
                            // mode only touches histogram[0], so that is enough.
                            HistogramGray64ComplexFloat((IntPtr)pp, new ulong[1][] { hist }, pixels.Length, factor, offset, true);
                            break;
                        }
                    }
                }
            }
            // For unsupported types, the empty histogram is returned.
            return hist;
        }
        
        /// <summary>
        /// Creates a two dimensional array of ulongs that contains the histogram buffer for RGB pixel types of the specified image rectangle. 
        /// </summary>
        /// <param name="imageAccessor">The input image accessor</param>
        /// <param name="rect">The input image interest rectangle that its values are counted into the histogram buffer.</param>
        /// <returns>Two dimensional array of ulongs that contain the histogram buffers. The first dimension points to each buffer per component (i.e. R, G, B). The second dimension is the histogram buffer values.</returns>
        public static ulong[][] CreateRgbComponentHistogram(ImageAccessor imageAccessor, Int32Rect rect) {
            // Returns one histogram per color channel, or a one-element array when the image has a
            // single component.
            PixelType pt = imageAccessor.PixelType;
            PixelType compPt = PixelHelper.GetComponentPixelType(pt);   // Type of the component
            bool isComplex = PixelHelper.IsComplex(pt);
            int compCount = PixelHelper.GetComponentCount(pt);
            // Unlike the gray path, the row size uses the full pixel type, so all channels are
            // copied interleaved.
            int scanLineSize = rect.Width * PixelHelper.GetBytesPerPixel(pt);
            int maxValue = 255;
            if (isComplex) {
                compPt = PixelType.Gray64ComplexFloat;
                // A single complex channel reports two components, real and imaginary, so it
                // counts as one channel here.
                if (compCount == 2) {   // 1C complex
                    compCount = 1;
                }
                // Complex color pixels are counted as three channels. Any fourth component is not
                // histogrammed.
                if (compCount > 3) {    // cut off the alpha if one is present
                    compCount = 3;
                }
            }
            // Single-channel images fall back to the gray histogram, wrapped in an array so the
            // return shape matches.
            if (compCount == 1) {
                return new ulong[][] { CreateHistogram(imageAccessor, rect) };
            } 
            if (PixelHelper.GetIsInteger(pt)) {
                maxValue = (int)PixelHelper.GetMaxValue(pt);
            }
            // The fourth slot stays null unless the 8-bit four-channel path fills it, so callers
            // must allow hist[3] to be null.
            ulong[][] hist = { new ulong[maxValue + 1], new ulong[maxValue + 1], new ulong[maxValue + 1], null };
            byte[] pixels = new byte[scanLineSize * rect.Height];
            imageAccessor.CopyPixelsToArray(null, Int32Rect.Empty, pixels, scanLineSize, 0, pt, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            unsafe {
                fixed (byte* pp = pixels) {
                    switch (compPt) {
                        case PixelType.Gray8:
                            // Three 8-bit components use the 24-bit layout. Otherwise the alpha
                            // bins are allocated first so HistogramBgra32 has a fourth array to
                            // fill.
                            if (compCount == 3) {
                                HistogramBgr24((IntPtr)pp, hist, pixels.Length, null);
                            } else {
                                hist[3] = new ulong[maxValue + 1];
                                HistogramBgra32((IntPtr)pp, hist, pixels.Length, null);
                            }
                            break;
                        case PixelType.Gray16:
                            HistogramBgr48((IntPtr)pp, hist, pixels.Length, null);
                            break;
                        case PixelType.Gray32Float: {
                            float[] max = { float.MinValue, float.MinValue, float.MinValue };
                            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
                            // We need to calculate the min and max for this float image, otherwise we don't know we should apply
                            PixelConverter.GetPixelsMinMax((IntPtr)pp, pixels.Length / sizeof(float) / 3, PixelType.Bgr96Float, ref min, ref max);
                            // One common min and max across all channels gives every channel the
                            // same factor and offset, so the same bin means the same value in each
                            // color histogram.
                            float rangemax = Math.Max(Math.Max(max[0], max[1]), max[2]);
                            float rangemin = Math.Min(Math.Min(min[0], min[1]), min[2]);
                            float range = rangemax - rangemin;
                            float offset = -rangemin;
                            // With a zero range, range 2 and offset 1 - min avoid a division by
                            // zero. A constant 0 then lands in bin 128 of 256.
                            if (range == 0) {
                                range = 2;
                                offset = 1 - rangemin;
                            }
                            float factor = maxValue / range;
                            HistogramBgr96Float((IntPtr)pp, hist, pixels.Length, factor, offset, false);
                            break;
                        }
                        case PixelType.Gray64ComplexFloat: {
                            float min = float.MaxValue;
                            float max = float.MinValue;
                            // The count is in pixels of three complex values, 24 bytes each.
                            int count = pixels.Length / sizeof(Bgr192ComplexFloatPixel);
                            Bgr192ComplexFloatPixel* px = (Bgr192ComplexFloatPixel*)pp;
                            for (int i = 0; i < count; i++) {
                                // Abs gives one magnitude per channel. All three feed a single min
                                // and max so the channels share one scale.
                                Bgr96FloatPixel f = px[i].Abs();
                                // We need to find the min/max amongst all three channes, as we work with an absolute value
                                if (f.Blue < min) {
                                    min = f.Blue;
                                }
                                if (f.Green < min) {
                                    min = f.Green;
                                }
                                if (f.Red < min) {
                                    min = f.Red;
                                }
                                if (f.Blue > max) {
                                    max = f.Blue;
                                }
                                if (f.Green > max) {
                                    max = f.Green;
                                }
                                if (f.Red > max) {
                                    max = f.Red;
                                }
                            }
                            float range = max - min;
                            float offset = -min;
                            if (range == 0) {
                                range = 2;
                                offset = 1 - min;
                            }
                            float factor = maxValue / range;
                            // Absolute mode is used because the scale was derived from magnitudes.
                            // Signed real and imaginary values could fall outside the bins.
                            HistogramBgr192ComplexFloat((IntPtr)pp, hist, pixels.Length, factor, offset, true);
                            break;
                        }
                    }
                }
            }
            return hist;
        }

        /// <summary>
        /// Creates a two dimensional array of ulongs that contains the histogram buffer for RGB pixel types of the specified image rectangle. 
        /// </summary>
        /// <param name="imageAccessor">The input image accessor</param>
        /// <param name="rect">The input image interest rectangle that its values are counted into the histogram buffer.</param>
        /// <returns>Two dimensional array of ulongs that contain the histogram buffers. The first dimension points to each buffer per component (i.e. I, R, G, B). The second dimension is the histogram buffer values.</returns>
        public static ulong[][] CreateIRGBComponentHistogram(ImageAccessor imageAccessor, Int32Rect rect) {
            // Same as the RGB version, except all four arrays are allocated up front. The
            // three-channel routines still receive four arrays, and which ones they fill is
            // decided by those routines.
            PixelType pt = imageAccessor.PixelType;
            PixelType compPt = PixelHelper.GetComponentPixelType(pt);   // Type of the component
            bool isComplex = PixelHelper.IsComplex(pt);
            int compCount = PixelHelper.GetComponentCount(pt);
            int scanLineSize = rect.Width * PixelHelper.GetBytesPerPixel(pt);
            int maxValue = 255;
            // Complex channel counts are reduced the same way as in the RGB version: a single
            // complex channel counts as one, and at most three channels are counted.
            if (isComplex) {
                compPt = PixelType.Gray64ComplexFloat;
                if (compCount == 2) {   // 1C complex
                    compCount = 1;
                }
                if (compCount > 3) {    // cut off the alpha if one is present
                    compCount = 3;
                }
            }
            // A single channel returns just the gray histogram, not four arrays.
            if (compCount == 1) {
                return new ulong[][] { CreateHistogram(imageAccessor, rect) };
            } 
            if (PixelHelper.GetIsInteger(pt)) {
                maxValue = (int)PixelHelper.GetMaxValue(pt);
            }
            // Every slot is allocated, so no element of the result is null, unlike the RGB
            // version.
            ulong[][] hist = { new ulong[maxValue + 1], new ulong[maxValue + 1], new ulong[maxValue + 1], new ulong[maxValue + 1] };
            byte[] pixels = new byte[scanLineSize * rect.Height];
            imageAccessor.CopyPixelsToArray(null, Int32Rect.Empty, pixels, scanLineSize, 0, pt, rect, Int32Rect.Empty, null, BoundsOrigin.Absolute);
            unsafe {
                fixed (byte* pp = pixels) {
                    switch (compPt) {
                        case PixelType.Gray8:
                            if (compCount == 3) {
                                HistogramBgr24((IntPtr)pp, hist, pixels.Length, null);
                            } else {
                                HistogramBgra32((IntPtr)pp, hist, pixels.Length, null);
                            }
                            break;
                        case PixelType.Gray16:
                            HistogramBgr48((IntPtr)pp, hist, pixels.Length, null);
                            break;
                        case PixelType.Gray32Float: {
                            float[] max = { float.MinValue, float.MinValue, float.MinValue };
                            float[] min = { float.MaxValue, float.MaxValue, float.MaxValue };
                            // We need to calculate the min and max for this float image, otherwise we don't know we should apply
                            PixelConverter.GetPixelsMinMax((IntPtr)pp, pixels.Length / sizeof(float) / 3, PixelType.Bgr96Float, ref min, ref max);
                            // The three channels are merged into one range so they share bin
                            // positions.
                            float rangemax = Math.Max(Math.Max(max[0], max[1]), max[2]);
                            float rangemin = Math.Min(Math.Min(min[0], min[1]), min[2]);
                            float range = rangemax - rangemin;
                            float offset = -rangemin;
                            // A zero range is replaced by 2 with offset 1 - min to avoid dividing
                            // by zero.
                            if (range == 0) {
                                range = 2;
                                offset = 1 - rangemin;
                            }
                            float factor = maxValue / range;
                            HistogramBgr96Float((IntPtr)pp, hist, pixels.Length, factor, offset, false);
                            break;
                        }
                        case PixelType.Gray64ComplexFloat: {
                            float min = float.MaxValue;
                            float max = float.MinValue;
                            // Pixels are three complex values of 24 bytes each.
                            int count = pixels.Length / sizeof(Bgr192ComplexFloatPixel);
                            Bgr192ComplexFloatPixel* px = (Bgr192ComplexFloatPixel*)pp;
                            for (int i = 0; i < count; i++) {
                                // Magnitudes of all three channels share one min and max, matching
                                // the absolute mode passed below.
                                Bgr96FloatPixel f = px[i].Abs();
                                // We need to find the min/max amongst all three channes, as we work with an absolute value
                                if (f.Blue < min) {
                                    min = f.Blue;
                                }
                                if (f.Green < min) {
                                    min = f.Green;
                                }
                                if (f.Red < min) {
                                    min = f.Red;
                                }
                                if (f.Blue > max) {
                                    max = f.Blue;
                                }
                                if (f.Green > max) {
                                    max = f.Green;
                                }
                                if (f.Red > max) {
                                    max = f.Red;
                                }
                            }
                            float range = max - min;
                            float offset = -min;
                            if (range == 0) {
                                range = 2;
                                offset = 1 - min;
                            }
                            float factor = maxValue / range;
                            // Absolute mode fills histogram[0..2] only. The fourth array stays all
                            // zeros here.
                            HistogramBgr192ComplexFloat((IntPtr)pp, hist, pixels.Length, factor, offset, true);
                            break;
                        }
                    }
                }
            }
            return hist;
        }
    }
}
