/*
 * Fills an output image pixel by pixel from a caller-supplied function of (x, y), with one
 * function slot per supported pixel type. The constructor takes any subset of the nine functions.
 * SupportsInputPixelType reports a type as usable only when its function was given, and Execute
 * uses the same check to validate Output's pixel type. Execute then builds one row filler per
 * pixel type, picks the one matching Output and hands it to ParallelForEachLine, which calls it
 * with a row index and a pointer to that row. The functions can therefore be called for rows in
 * any order, possibly in parallel.
 */
using System;
using System.ComponentModel.Design.Serialization;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Components;

namespace Zenlelio.Micro.Processing.Primitives
{
	[ParallelImageProcessingPrimitive]
	public sealed class FunctionGeneratorPrimitive : GeneratorPrimitive
	{
		/// <summary>
		/// Each function field is null unless the matching constructor argument was given, and a
		/// null field makes that pixel type unsupported.
		/// </summary>
		private readonly Func<int, int, byte> generatingFunctionGray8;

		private readonly Func<int, int, ushort> generatingFunctionGray16;

		private readonly Func<int, int, float> generatingFunctionGray32Float;

		private readonly Func<int, int, Bgr24Pixel> generatingFunctionBgr24;

		private readonly Func<int, int, Bgr48Pixel> generatingFunctionBgr48;

		private readonly Func<int, int, Bgr96FloatPixel> generatingFunctionBgr96Float;

		private readonly Func<int, int, Bgra32Pixel> generatingFunctionBgra32;

		private readonly Func<int, int, Gray64ComplexFloatPixel> generatingFunctionGray64ComplexFloat;

		private readonly Func<int, int, Bgr192ComplexFloatPixel> generatingFunctionBgr192ComplexFloat;

        /// <summary>
        /// All arguments are optional, so a caller names only the functions it needs. Example: new
        /// FunctionGeneratorPrimitive(generatingFunctionGray32Float: (x, y) =&gt; x + y) supports
        /// Gray32Float alone, and that pixel at (3, 2) becomes 5.
        /// </summary>
        public FunctionGeneratorPrimitive(
            Func<int, int, byte> generatingFunctionGray8 = null,
            Func<int, int, ushort> generatingFunctionGray16 = null,
            Func<int, int, float> generatingFunctionGray32Float = null,
            Func<int, int, Bgr24Pixel> generatingFunctionBgr24 = null,
            Func<int, int, Bgr48Pixel> generatingFunctionBgr48 = null,
            Func<int, int, Bgr96FloatPixel> generatingFunctionBgr96Float = null,
            Func<int, int, Bgra32Pixel> generatingFunctionBgra32 = null,
            Func<int, int, Gray64ComplexFloatPixel> generatingFunctionGray64ComplexFloat = null,
            Func<int, int, Bgr192ComplexFloatPixel> generatingFunctionBgr192ComplexFloat = null)
        {
            this.generatingFunctionGray8 = generatingFunctionGray8;
            this.generatingFunctionGray16 = generatingFunctionGray16;
            this.generatingFunctionGray32Float = generatingFunctionGray32Float;
            this.generatingFunctionBgr24 = generatingFunctionBgr24;
            this.generatingFunctionBgr48 = generatingFunctionBgr48;
            this.generatingFunctionBgr96Float = generatingFunctionBgr96Float;
            this.generatingFunctionBgra32 = generatingFunctionBgra32;
            this.generatingFunctionGray64ComplexFloat = generatingFunctionGray64ComplexFloat;
            this.generatingFunctionBgr192ComplexFloat = generatingFunctionBgr192ComplexFloat;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Execute passes Output's pixel type here, so this check also serves as output
            // validation; types without a slot return false.
            switch (pixelType)
            {
                case PixelType.Bgr24:
                    return generatingFunctionBgr24 != null;
                case PixelType.Bgr48:
                    return generatingFunctionBgr48 != null;
                case PixelType.Bgr96Float:
                    return generatingFunctionBgr96Float != null;
                case PixelType.Bgra32:
                    return generatingFunctionBgra32 != null;
                case PixelType.Gray8:
                    return generatingFunctionGray8 != null;
                case PixelType.Gray16:
                    return generatingFunctionGray16 != null;
                case PixelType.Gray32Float:
                    return generatingFunctionGray32Float != null;
                case PixelType.Gray64ComplexFloat:
                    return generatingFunctionGray64ComplexFloat != null;
                case PixelType.Bgr192ComplexFloat:
                    return generatingFunctionBgr192ComplexFloat != null;
                default:
                    return false;
            }
        }

        public override void Execute()
        {
            // Output must be assigned before Execute, otherwise a processing exception is thrown.
            if (Output == null)
                throw ProcessingExceptionHelper.MissingOutput(GetType().ToString());

            // Rejects an output type whose function is null, so the row fillers below never call a
            // null delegate.
            if (!SupportsInputPixelType(Output.PixelType))
                throw ProcessingExceptionHelper.UnsupportedOutputPixelType(GetType().ToString(), Output.PixelType);

            // The width is captured once and shared by every row filler. Each row receives exactly
            // this many pixels, written from the row pointer onwards.
            var width = Output.Width;

            // Each filler casts the row pointer to its pixel type and writes element x, so pixels
            // are spaced by the size of that type. Example: for Gray8, x = 3 is the fourth byte of
            // the row.
            Action<int, IntPtr> buildUint8Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((byte*)ptr + x) = generatingFunctionGray8(x, y);
                }
            };

            // For Gray16 the step is two bytes, so x = 3 lands 6 bytes past the row start.
            Action<int, IntPtr> buildUint16Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((ushort*)ptr + x) = generatingFunctionGray16(x, y);
                }
            };

            // For Gray32Float, x = 3 lands 12 bytes into the row, and the float returned for (3,
            // y) is stored there unchanged.
            Action<int, IntPtr> buildFloat32Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((float*)ptr + x) = generatingFunctionGray32Float(x, y);
                }
            };

            // The color fillers write a whole pixel struct per x, so the struct's field layout
            // decides the byte order within the row.
            Action<int, IntPtr> buildBgr24Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Bgr24Pixel*)ptr + x) = generatingFunctionBgr24(x, y);
                }
            };

            Action<int, IntPtr> buildBgr48Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Bgr48Pixel*)ptr + x) = generatingFunctionBgr48(x, y);
                }
            };

            Action<int, IntPtr> buildBgr96FloatBit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Bgr96FloatPixel*)ptr + x) = generatingFunctionBgr96Float(x, y);
                }
            };

            Action<int, IntPtr> buildBgra32Bit = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Bgra32Pixel*)ptr + x) = generatingFunctionBgra32(x, y);
                }
            };

            // Complex pixel types follow the same pattern; only the pointer cast changes.
            Action<int, IntPtr> buildGray64ComplexFloat = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Gray64ComplexFloatPixel*)ptr + x) = generatingFunctionGray64ComplexFloat(x, y);
                }
            };

            Action<int, IntPtr> buildBgr192ComplexFloat = (y, ptr) =>
            {
                unsafe
                {
                    for (var x = 0; x < width; ++x)
                        *((Bgr192ComplexFloatPixel*)ptr + x) = generatingFunctionBgr192ComplexFloat(x, y);
                }
            };

            // Declared without a value; every switch branch either assigns it or throws, so it is
            // definitely assigned at the call below.
            Action<int, IntPtr> yAction;
			
            // This switch covers the same nine types that SupportsInputPixelType accepts, so the
            // default branch is reached only if the two switches get out of step.
            switch (Output.PixelType)
            {
                case PixelType.Gray8:
                    yAction = buildUint8Bit;
                    break;
                case PixelType.Gray16:
                    yAction = buildUint16Bit;
                    break;
                case PixelType.Gray32Float:
                    yAction = buildFloat32Bit;
                    break;
                case PixelType.Bgr24:
                    yAction = buildBgr24Bit;
                    break;
                case PixelType.Bgr48:
                    yAction = buildBgr48Bit;
                    break;
                case PixelType.Bgr96Float:
                    yAction = buildBgr96FloatBit;
                    break;
                case PixelType.Bgra32:
                    yAction = buildBgra32Bit;
                    break;
                case PixelType.Gray64ComplexFloat:
                    yAction = buildGray64ComplexFloat;
                    break;
                case PixelType.Bgr192ComplexFloat:
                    yAction = buildBgr192ComplexFloat;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Runs the chosen filler once per row of Output, passing the row index as y and a
            // pointer to the start of that row.
            Output.ParallelForEachLine(yAction);
        }

        /// <summary>
        /// Overrides the base Output as a plain auto property, so the null check in Execute is the
        /// only guard on it.
        /// </summary>
        public override Image2d Output { get; set; }
    }
}
