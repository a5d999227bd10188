namespace CyriTix {
    using System;

    /// <summary>
    /// Counting of integer pixel values.
    /// </summary>
    public partial class Histogrammer {
        /// <summary>
        /// Counts the Gray8 values of a buffer: histogram[v] is increased by 1 for each value v.
        /// </summary>
        /// <param name="buffer">The Gray8 data.</param>
        /// <param name="histogram">The histogram, at least 256 long.</param>
        /// <param name="size">The size of the buffer in bytes.</param>
        /// <param name="mapping">Maps a value v to the bin (v - mapping.Low) / mapping.High (Low the offset, High the
        /// values per bin); null puts v into bin v.</param>
        public static void HistogramGray8(IntPtr buffer, ulong[] histogram, int size, DataMapping mapping) {
            Count(buffer, new[] { histogram }, size, 1, 1, 1, mapping);
        }

        /// <summary>
        /// Counts the Gray16 values of a buffer; values past the end of the histogram count in its
        /// last bin.
        /// </summary>
        public static void HistogramGray16(IntPtr buffer, ulong[] histogram, int size, DataMapping mapping) {
            Count(buffer, new[] { histogram }, size, 2, 1, 1, mapping);
        }

        /// <summary>
        /// Counts the components of Bgr24 pixels, each into its array (in memory order).
        /// </summary>
        public static void HistogramBgr24(IntPtr buffer, ulong[][] histogram, int size, DataMapping mapping) {
            Count(buffer, histogram, size, 1, 3, 3, mapping);
        }

        /// <summary>
        /// Counts the components of Bgra32 pixels, each into its array (in memory order); the alpha
        /// values only when the histogram has a fourth array.
        /// </summary>
        public static void HistogramBgra32(IntPtr buffer, ulong[][] histogram, int size, DataMapping mapping) {
            Count(buffer, histogram, size, 1, 4, Math.Min(4, histogram.Length), mapping);
        }

        /// <summary>
        /// Counts the components of Bgr48 pixels, each into its array (in memory order).
        /// </summary>
        public static void HistogramBgr48(IntPtr buffer, ulong[][] histogram, int size, DataMapping mapping) {
            Count(buffer, histogram, size, 2, 3, 3, mapping);
        }

        private static unsafe void Count(IntPtr buffer, ulong[][] histogram, int size, int bytesPerComponent, int componentsPerPixel, int countedComponents, DataMapping mapping) {
            if (histogram.Length < countedComponents) {
                throw new ArgumentException("The histogram buffer needs a compartment for each component.");
            }

            int pixelCount = size / (bytesPerComponent * componentsPerPixel);
            byte* bytes = (byte*)buffer.ToPointer();
            ushort* words = (ushort*)buffer.ToPointer();
            double offset = mapping != null ? mapping.Low : 0.0;
            double valuesPerBin = mapping != null && mapping.High > 0.0 ? mapping.High : 1.0;
            for (int pixel = 0; pixel < pixelCount; pixel++) {
                for (int component = 0; component < countedComponents; component++) {
                    int index = pixel * componentsPerPixel + component;
                    int value = bytesPerComponent == 2 ? words[index] : bytes[index];
                    ulong[] bins = histogram[component];
                    int bin = mapping == null ? value : (int)((value - offset) / valuesPerBin);
                    bins[Math.Max(0, Math.Min(bin, bins.Length - 1))]++;
                }
            }
        }
    }
}
