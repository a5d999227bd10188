/*
 * Holds the state shared by the worker threads of one execute operation: input and output image
 * accessors, the executing primitive, a lock object, a completion event and tiling limits, with 2D
 * tile or 3D block geometry added by the subclasses. EstimatedBytesPerPixelUsage derives a
 * per-pixel byte count from the accessors' pixel types and from which input types the executer
 * accepts. It is recomputed on each read, so it reflects whatever Inputs, Outputs and Executer
 * hold at that moment.
 */
using System;
using System.Linq;
using System.Threading;
using CyriTix;

namespace Zenlelio.Micro.Processing.Internal
{
    /// <summary>
    /// Represents information about a Image processing function execute operation. The
    /// information is shared among the threads created by the threading model.
    /// </summary>
    internal abstract class SharedContext
    {
        /// <summary>
        /// Readonly, so every thread that locks SyncObject locks the same instance for the whole
        /// life of the context.
        /// </summary>
        readonly object syncObject = new object();

        #region Constructors

        protected SharedContext()
        {
            // Default cap of 16 threads; the setter can overwrite it, and SharedContext3d assigns
            // the same value again.
            MaxThreadCount = 16;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets lock object.
        /// </summary>
        public object SyncObject
        {
            get { return syncObject; }
        }

        /// <summary>
        /// Gets or sets the input dense images.
        /// </summary>
        public ImageAccessor[] Inputs { get; set; }

        /// <summary>
        /// Gets or sets the output dense images.
        /// </summary>
        public ImageAccessor[] Outputs { get; set; }

        /// <summary>
        /// Gets or sets the executer of arithmetic operation.
        /// </summary>
        public IExecute Executer { get; set; }

        /// <summary>
        /// Gets or sets called only once before an <see cref="IExecute"/> operation.
        /// </summary>
        public object ApplyDataInit { get; set; }

        /// <summary>
        /// Gets or sets event signaled if all threads have finished.
        /// </summary>
        public ManualResetEvent WaitHandle { get; set; }

        /// <summary>
        /// Gets or sets maximum number of threads which should be involved to execute instructions.
        /// </summary>
        /// <value>Default value = 16.</value>
        public int MaxThreadCount { get; set; }
        public bool WantImageAccessors { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The subclasses' ToString prints this with the n format, labelled as pixels in 2D and as
        /// voxels in 3D.
        /// </summary>
        public int TileSize { get; set; }
        public bool AcceptTileSize { get; set; }

        /// <summary>
        /// Has no backing field: every read runs the full estimate again, including the
        /// SupportsInputPixelType queries on Executer.
        /// </summary>
        public int EstimatedBytesPerPixelUsage
        {
            get { return EstimateTotalBytesPerPixelUsage(); }
        }

        /// <summary>
        /// Adds the bytes per pixel of each non-null input and output accessor on top of the
        /// primitive's estimate. Example: two Gray8 inputs and one Gray8 output on an executer that
        /// accepts Gray8 give 3 from the primitive estimate plus 1 + 1 + 1, so 6.
        /// </summary>
        int EstimateTotalBytesPerPixelUsage()
        {
            int total = EstimateBytesPerPixelPrimitiveUsage();
            // A null array or a null entry contributes nothing to this sum.
            if (Inputs != null)
            {
                foreach (var accessor in Inputs)
                {
                    if (accessor != null)
                        total += accessor.PixelType.GetBytesPerPixel();
                }
            }
            if (Outputs != null)
            {
                foreach (var accessor in Outputs)
                {
                    if (accessor != null)
                        total += accessor.PixelType.GetBytesPerPixel();
                }
            }
            // Clamps the result to at least 1. It can reach 0: with no inputs and no outputs,
            // firstPt falls back to Gray8, the primitive estimate adds its width once and
            // subtracts it once through numInputs - 1, no accessor adds anything, and this line
            // turns the 0 into 1.
            total = Math.Max(1, total);
            return total;
        }

        /// <summary>
        /// Estimates the bytes per pixel the executing primitive needs, keyed on the first image's
        /// pixel type. If there is no executer or it accepts that type, the first input counts once
        /// at that type; otherwise a fallback chain per type picks the first accepted substitute as
        /// optimalPt and counts the first input at it. The tail then adds further inputs at the
        /// source type and all outputs at optimalPt. Some fallbacks from a color type to a gray
        /// type return a closed formula at once instead.
        /// </summary>
        int EstimateBytesPerPixelPrimitiveUsage()
        {
            int total = 0;
            var executer = Executer;
            int numInputs = Inputs != null ? Inputs.Length : 0;
            int numOutputs = Outputs != null ? Outputs.Length : 0;
            // The reference type comes from the first input, else from the first output, else it
            // is Gray8 when both arrays are empty or null.
            var firstPt = Inputs != null && numInputs > 0 ? Inputs[0].PixelType
                : (Outputs != null && numOutputs > 0 ? Outputs[0].PixelType : PixelType.Gray8);
            // Stays equal to firstPt unless a fallback below replaces it, so outputs are counted
            // at the source type when no substitute is chosen.
            var optimalPt = firstPt;
            // The switch runs only when an executer exists and rejects firstPt; a firstPt with no
            // case here leaves total at 0, so only the tail lines count images for it.
            if (executer != null && !executer.SupportsInputPixelType(firstPt))
            {
                switch (firstPt)
                {
                    // Tries the listed types in order; if none is accepted, optimalPt stays Gray8
                    // and one Gray8 pixel is counted. Example: an executer that rejects Gray8 and
                    // Gray16 but accepts Gray32Float makes optimalPt Gray32Float, so every output
                    // is also counted at that width.
                    case PixelType.Gray8:
                        if (executer.SupportsInputPixelType(PixelType.Gray16))
                            optimalPt = PixelType.Gray16;
                        else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            optimalPt = PixelType.Gray32Float;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            optimalPt = PixelType.Gray64ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // Same scheme as Gray8, but the narrower Gray8 and Bgr24 are tried only after
                    // each wider type in the list has been rejected.
                    case PixelType.Gray16:
                        if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            optimalPt = PixelType.Gray32Float;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            optimalPt = PixelType.Gray64ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            optimalPt = PixelType.Gray8;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    case PixelType.Gray32Float:
                        if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            optimalPt = PixelType.Gray64ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Gray16))
                            optimalPt = PixelType.Gray16;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            optimalPt = PixelType.Gray8;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // If Gray32Float is accepted, the method returns at once with 8 bytes twice
                    // per image: one input and one output give 2*1*8 + 2*1*8 = 32. This return
                    // skips the tail lines, so numInputs is not reduced by one.
                    case PixelType.Gray64ComplexFloat:
                        if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            return 2 * numInputs * 8 + 2 * numOutputs * 8;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray16))
                            optimalPt = PixelType.Gray16;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            optimalPt = PixelType.Gray8;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // A fallback to a gray type returns a closed formula right away: the 3 source
                    // bytes plus three channel planes of the gray width per image, for inputs and
                    // outputs alike. Example: one input and one output on an executer that accepts
                    // Gray16 but neither Gray8 nor Bgr48 give 3 + 6 + 3 + 6 = 18. A fallback to
                    // another color type sets optimalPt instead and continues to the tail.
                    case PixelType.Bgr24:
                        if (executer.SupportsInputPixelType(PixelType.Gray8))
                            return 2 * numInputs * 3 + 2 * numOutputs * 3;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray16))
                            return numInputs * 3 + (numInputs * 3 * 2) + numOutputs * 3 + (numOutputs * 3 * 2);
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            return numInputs * 3 + (numInputs * 3 * 4) + numOutputs * 3 + (numOutputs * 3 * 4);
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            return numInputs * 3 + (numInputs * 3 * 8) + numOutputs * 3 + (numOutputs * 3 * 8);
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // Same split for 6-byte source pixels: Gray16 gives 2*6 per image, so one
                    // input and one output return 24, while Gray8 gives 6 + 3 per image and
                    // returns 18 for the same counts.
                    case PixelType.Bgr48:
                        if (executer.SupportsInputPixelType(PixelType.Gray16))
                            return 2 * numInputs * 6 + 2 * numOutputs * 6;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            return numInputs * 6 + (numInputs * 3 * 4) + numOutputs * 6 + (numOutputs * 3 * 4);
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            return numInputs * 6 + (numInputs * 3 * 8) + numOutputs * 6 + (numOutputs * 3 * 8);
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            return numInputs * 6 + (numInputs * 3) + numOutputs * 6 + (numOutputs * 3);
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // For 12-byte source pixels, a Gray32Float fallback returns 2*12 per image,
                    // which is 48 for one input and one output.
                    case PixelType.Bgr96Float:
                        if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            return 2 * numInputs * 12 + 2 * numOutputs * 12;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr192ComplexFloat))
                            optimalPt = PixelType.Bgr192ComplexFloat;
                        else if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            return numInputs * 12 + numInputs * 3 * 8 + numOutputs * 12 + numOutputs * 3 * 8;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray16))
                            return numInputs * 12 + numInputs * 3 * 2 + numOutputs * 12 + numOutputs * 3 * 2;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            return numInputs * 12 + numInputs * 3 + numOutputs * 12 + numOutputs * 3;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                    // For 24-byte source pixels, the Gray32Float formula adds another 2*4 bytes
                    // per image on top of 24 + 3*8, giving 56 per image and 112 for one input and
                    // one output.
                    case PixelType.Bgr192ComplexFloat:
                        if (executer.SupportsInputPixelType(PixelType.Gray64ComplexFloat))
                            return 2 * numInputs * 24 + 2 * numOutputs * 24;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr96Float))
                            optimalPt = PixelType.Bgr96Float;
                        else if (executer.SupportsInputPixelType(PixelType.Gray32Float))
                            return numInputs * 24 + numInputs * 3 * 8 + numInputs * 2 * 4 + numOutputs * 24 + numOutputs * 3 * 8 + numOutputs * 2 * 4;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr48))
                            optimalPt = PixelType.Bgr48;
                        else if (executer.SupportsInputPixelType(PixelType.Gray16))
                            return numInputs * 24 + numInputs * 3 * 2 + numOutputs * 24 + numOutputs * 3 * 2;
                        else if (executer.SupportsInputPixelType(PixelType.Bgr24))
                            optimalPt = PixelType.Bgr24;
                        else if (executer.SupportsInputPixelType(PixelType.Gray8))
                            return numInputs * 24 + numInputs * 3 + numOutputs * 24 + numOutputs * 3;
                        total += optimalPt.GetBytesPerPixel();
                        break;
                }
            }
            else
                total += firstPt.GetBytesPerPixel();

            // Adds further input pixels at the source type. Example without conversion: two Gray8
            // inputs and one output give 1 + 1 + 1 = 3.
            total += (numInputs - 1) * firstPt.GetBytesPerPixel();
            // Outputs are counted at optimalPt, so a substitute chosen above raises the cost of
            // every output; when numInputs is 0, the line before subtracts one firstPt width.
            total += numOutputs * optimalPt.GetBytesPerPixel();
            return total;
        }

        #endregion
    }
}
