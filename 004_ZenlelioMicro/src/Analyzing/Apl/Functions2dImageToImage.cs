/*
 * Exposes script-callable operations on Image2d objects, each public method wrapping one
 * processing primitive between BeginFunction and EndFunction and returning the image that holds
 * the result. The primitive is a configured 2d filter object, a static IPP helper, or a compiled
 * pixel expression. Short overloads fill in defaults (Clip normalization, a count of 1, the Square
 * structure element, or the input reused as output) and forward to a fuller overload. Scratch
 * images come from TempImages and most are handed back with PutImage once the primitive has run.
 * Multi-pass filters go through Iterate or IterateOperationIpp1, which clamp the pass count to
 * 1..50 and alternate between the output and one pooled buffer so the last pass always ends up in
 * the output image. Expression overloads compile the text with ExpressionIp, bind the leading
 * non-null inputs and outputs, and run the processor over the whole frame.
 */
using System;
using System.Windows;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Analyzing.Expression;
using Zenlelio.Micro.Analyzing.Processing.Primitives;
using System.Collections.Generic;
using Zenlelio.Micro.Processing.Ipp;

namespace Zenlelio.Micro.Analyzing.Apl
{
    /// <summary>
    /// IP functions for 2D images
    /// </summary>
    public class Functions2dImageToImage : Functions2dBase
    {
        #region defines

        /// <summary>
        /// iterate operation function modes
        /// </summary>
        enum IterateOperationMode
        {
            /// <summary>
            /// lowpass to iterate
            /// </summary>
            Lowpass = 0x0001,

            /// <summary>
            /// gaussbilomial to iterate
            /// </summary>
            GaussBinomial = 0x0002,

            /// <summary>
            /// erode to iterate
            /// </summary>
            Erode = 0x0007,

            /// <summary>
            /// dilate to do iterate
            /// </summary>
            Dilate = 0x0008,

            /// <summary>
            /// erode inplace to iterate
            /// </summary>
            ErodeInplace = 0x0164,

            /// <summary>
            /// dilate inplace to iterate
            /// </summary>
            DilateInplace = 0x0165,

            /// <summary>
            /// operation itself can inplace
            /// </summary>
            CanInplace = 0x0100
        };
        #endregion

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="analyzer">analyzer object</param>
        public Functions2dImageToImage(Analyzer2dData analyzer)
            : base(analyzer)
        {
        }

        #endregion

        #region clear, fill

        /// <summary>
        /// clear function
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <returns>image</returns>
        public Image2d Clear(Image2d image)
        {
            // Clear is Fill with 0.0 under its own function name; the inner Fill opens and closes
            // its own BeginFunction and EndFunction pair, and the outer EndFunction returns the
            // same image object.
            BeginFunction("Clear");
            Fill(image, 0.0);
            return EndFunction(image);
        }

        /// <summary>
        /// fill function
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <param name="value">value to fill</param>
        /// <returns>image</returns>
        public Image2d Fill(Image2d image, double value)
        {
            // The double is converted with an int cast, which truncates toward zero, so 12.9 fills
            // with 12 and -0.7 with 0. The one number goes into all three of Red, Green and Blue
            // on Fill2d, whose Output is the image itself.
            BeginFunction("Fill");
            new Fill2d { Output = image, Red = (int)value, Green = (int)value, Blue = (int)value }.Execute();
            return EndFunction(image);
        }
        /// <summary>
		/// fill function
		/// </summary>
		/// <param name="image">image to clear</param>
		/// <param name="value">value to fill</param>
		/// <returns>image</returns>
		public Image2d Fill(Image2d image, double value1, double value2, double value3)
		{
			// Each of the three values is truncated on its own before Fill2d runs, so (10.7, 20.2,
			// 30.9) sets Red 10, Green 20 and Blue 30. The first value always lands in Red, the
			// second in Green and the third in Blue.
			BeginFunction("Fill");
			var func = new Fill2d { Output = image, Red = (int)value1, Green = (int)value2, Blue = (int)value3 };
			func.Execute();
			return EndFunction(image);
		}

        /// <summary>
        /// fill and effect function
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <param name="pixelOperation">func which returns the next pixel value(int)</param>
        /// <returns>image</returns>
        public Image2d Fill(Image2d image, Func<int> pixelOperation)
        {
            BeginFunction("Fill");
            // BeginAccess comes before the try, so EndAccess in finally only runs once access has
            // been opened. An exception thrown by pixelOperation still closes access. EndFunction
            // is evaluated inside the try, so access is still open while it runs.
            image.BeginAccess();
            try
            {
                // The delegate takes no arguments, so it sees neither the pixel position nor the
                // old pixel value. Any pattern it produces has to come from state it keeps between
                // calls, such as a counter or a random source it captures.
                Combine2d.Fill(image, pixelOperation);
                return EndFunction(image);
            }
            finally
            {
                image.EndAccess();
            }
        }

        /// <summary>
        /// fill and effect function
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <param name="expression">convert expression</param>
        /// <returns>image</returns>
        public Image2d Fill(Image2d image, string expression)
        {
            // An expression fill is PixelTransform with the image in both the input and output
            // slot, so the expression is compiled with the image bound as input and may read the
            // pixel it is about to replace.
            return PixelTransform(image, image, expression);
        }

        /// <summary>
        /// Copy image contents from one image to another
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Copy(Image2d imageIn, Image2d imageOut)
        {
            BeginFunction("Copy");
            // Copy1 chooses between a raw data copy, when both pixel types match, and a converting
            // copy otherwise. This means Copy can also change pixel depth between two images.
            Copy1(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Copy image contents from one image to another
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sourceRect">source rect</param>
        /// <returns>image</returns>
        public Image2d Copy(Image2d imageIn, Image2d imageOut, Int32Rect sourceRect)
        {
            BeginFunction("Copy");
            // Only the sourceRect part of imageIn is read, and the destination rectangle that
            // Copy1 builds spans all of imageOut. This path always goes through
            // PixelConverter.CopyPixels, even when both images share a pixel type.
            Copy1(imageIn, imageOut, sourceRect);
            return EndFunction(imageOut);
        }

        #endregion

        #region Boolean Operations

        /// <summary>
        /// logical and between two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d And(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("And");
            // All three images go through CheckImages before DyadicBoolean2d runs. Or and Xor
            // below follow the same steps and differ only in the BooleanOperation value.
            CheckImages(imageIn1, imageIn2, imageOut);
            var func = new DyadicBoolean2d
            {
                Operation = BooleanOperation.And
            };
            func.Execute(imageIn1, imageIn2, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical and between one image and constant
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d And(Image2d imageIn, Image2d imageOut, int value)
        {
            BeginFunction("And");
            // With a constant the work moves to MonadicArithmetic2d in And mode, with the integer
            // carried in Operand. imageIn and imageOut are still checked against each other first.
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.And,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical and between one image and constant
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d And(Image2d imageIn, int value)
        {
            BeginFunction("And");
            // This uses the same primitive as the overload above, run with the image as both
            // source and target and without a CheckImages call.
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.And,
                Operand = value
            };

            func.Execute(imageIn, imageIn);
            return EndFunction(imageIn);
        }

        /// <summary>
        /// logical or between two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Or(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("Or");
            // Or between two images mirrors And: the images are checked, then DyadicBoolean2d runs
            // with BooleanOperation.Or.
            CheckImages(imageIn1, imageIn2, imageOut);
            var func = new DyadicBoolean2d
            {
                Operation = BooleanOperation.Or
            };
            func.Execute(imageIn1, imageIn2, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical or between one image and constant
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Or(Image2d imageIn, Image2d imageOut, int value)
        {
            BeginFunction("Or");
            // Constant Or uses MonadicArithmetic2d in Or mode with value as Operand, after the two
            // images are checked.
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Or,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical or between one image and constant
        /// </summary>
        /// <param name="image">input image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Or(Image2d image, int value)
        {
            BeginFunction("Or");
            // In-place Or makes no CheckImages call; the image is read and written by the same
            // MonadicArithmetic2d call.
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Or,
                Operand = value
            };

            func.Execute(image, image);
            return EndFunction(image);
        }

        /// <summary>
        /// logical exclusive-or between two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Xor(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("Xor");
            // Xor of two images follows the And and Or pattern, with BooleanOperation.Xor.
            CheckImages(imageIn1, imageIn2, imageOut);
            var func = new DyadicBoolean2d
            {
                Operation = BooleanOperation.Xor
            };
            func.Execute(imageIn1, imageIn2, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical exclusive-or between one image and constant
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Xor(Image2d imageIn, Image2d imageOut, int value)
        {
            BeginFunction("Xor");
            // Constant Xor: the Operand carries the integer value into MonadicArithmetic2d in Xor
            // mode after the images are checked.
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Xor,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical exclusive-or between one image and constant
        /// </summary>
        /// <param name="image">input image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Xor(Image2d image, int value)
        {
            BeginFunction("Xor");
            // In-place Xor has no image check; the one image is passed as both source and
            // destination.
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Xor,
                Operand = value
            };

            func.Execute(image, image);
            return EndFunction(image);
        }

        /// <summary>
        /// logical not function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Complement(Image2d imageIn, Image2d imageOut)
        {
            BeginFunction("Complement");
            // Complement goes through Invert2d, which takes no operand. Unlike most two-image
            // functions here, it does not call CheckImages first.
            var func = new Invert2d();
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// logical not function
        /// </summary>
        /// <param name="image">input/output image</param>
        /// <returns>image</returns>
        public Image2d Complement(Image2d image)
        {
            BeginFunction("Complement");
            // In-place complement runs Invert2d with one image in both argument positions.
            var func = new Invert2d();
            func.Execute(image, image);
            return EndFunction(image);
        }
        #endregion

        #region Arithmetic Operations

        /// <summary>
        /// negate function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">saturation constant</param>
        /// <returns>image</returns>
        public Image2d Negate(Image2d imageIn, Image2d imageOut, int value)
        {
            BeginFunction("Negate");
            // Negation takes its integer value as the MonadicArithmetic2d Operand. The input and
            // output are checked before the primitive runs.
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Negation,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// negate function
        /// </summary>
        /// <param name="image">input/output image</param>
        /// <param name="value">saturation constant</param>
        /// <returns>image</returns>
        public Image2d Negate(Image2d image, int value)
        {
            // Forwards with the image in both roles, so the three-argument overload checks the
            // image against itself and writes the result back into it.
            return Negate(image, image, value);
        }

        /// <summary>
        /// add two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Add(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, NormalizeModes normalization)
        {
            // All two-image arithmetic is funnelled through DyadicArithmetic. It sets unit
            // factors, a zero offset and the valid bit counts of both inputs before running
            // DyadicArithmetic2d.
            return DyadicArithmetic(imageIn1, imageIn2, imageOut, normalization, DyadicArithmeticMode.Addition, "Add");
        }

        /// <summary>
        /// add two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Add(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Without a normalization argument, image addition uses Clip, like the other short
            // arithmetic overloads in this region.
            return Add(imageIn1, imageIn2, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// add constant to image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Add(Image2d imageIn, Image2d imageOut, double value)
        {
            // Constant addition goes to the private Add overload with Clip. The constant is
            // applied through MonadicArithmetic2d in Addition mode.
            return Add(imageIn, imageOut, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// add constant to image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Add(Image2d imageIn, double value)
        {
            // In-place constant addition: the image is passed as both source and target of the
            // private overload.
            return Add(imageIn, imageIn, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// subtract two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Subtract(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, NormalizeModes normalization)
        {
            // Subtraction passes DyadicArithmeticMode.Subtraction and its function name into the
            // shared DyadicArithmetic path; imageIn2 is the second operand.
            return DyadicArithmetic(imageIn1, imageIn2, imageOut, normalization, DyadicArithmeticMode.Subtraction,
                                    "Subtract");
        }

        /// <summary>
        /// subtract two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Subtract(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Short image subtraction form with Clip normalization.
            return Subtract(imageIn1, imageIn2, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// subtract constant to image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Subtract(Image2d imageIn, Image2d imageOut, double value)
        {
            // Constant subtraction is done in the private Subtract as addition of the negated
            // value, so subtracting 10 runs Addition with an Operand of -10.
            return Subtract(imageIn, imageOut, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// subtract constant to image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="value">constant to subtract</param>
        /// <returns>image</returns>
        public Image2d Subtract(Image2d imageIn, double value)
        {
            // In-place constant subtraction, with imageIn as both source and destination.
            return Subtract(imageIn, imageIn, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// multiply two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Multiply(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, NormalizeModes normalization)
        {
            // Image multiplication shares DyadicArithmetic. ArithFactor and ArithFactor2 are fixed
            // at 1, so no scaling is requested beyond the chosen normalization.
            return DyadicArithmetic(imageIn1, imageIn2, imageOut, normalization, DyadicArithmeticMode.Multiplication, "Multiply");
        }

        /// <summary>
        /// multiply two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Multiply(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Short image multiplication form, defaulting to Clip.
            return Multiply(imageIn1, imageIn2, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// multiply constant to image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Multiply(Image2d imageIn, Image2d imageOut, double value)
        {
            // Constant multiplication forwards to the private overload, which uses
            // MonadicArithmetic2d in Multiplication mode with value as Operand.
            return Multiply(imageIn, imageOut, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// multiple constant to image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Multiply(Image2d imageIn, double value)
        {
            // In-place constant multiplication through the private overload.
            return Multiply(imageIn, imageIn, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// divide two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Divide(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, NormalizeModes normalization)
        {
            // Image division uses DyadicArithmeticMode.Division in the shared path. No check for
            // zero divisor pixels is made here, so those are left to the primitive.
            return DyadicArithmetic(imageIn1, imageIn2, imageOut, normalization, DyadicArithmeticMode.Division, "Divide");
        }

        /// <summary>
        /// divide two images
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Divide(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Short image division form with Clip normalization.
            return Divide(imageIn1, imageIn2, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// divide constant to image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Divide(Image2d imageIn, Image2d imageOut, double value)
        {
            // Constant division is turned into multiplication by the reciprocal in the private
            // Divide, so 4 becomes an Operand of 0.25. A value of exactly 0 leaves imageOut as it
            // was.
            return Divide(imageIn, imageOut, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// divide constant to image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Divide(Image2d imageIn, double value)
        {
            // In-place constant division; with value 0 the image is returned unchanged.
            return Divide(imageIn, imageIn, value, NormalizeModes.Clip);
        }

        /// <summary>
        /// invert function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Invert(Image2d imageIn, Image2d imageOut, double value)
        {
            BeginFunction("Invert");
            // The images are checked, then Inversion mode gets value as Operand. Unlike
            // Complement, this path uses MonadicArithmetic2d rather than Invert2d.
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Inversion,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// invert function
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="value">constant</param>
        /// <returns>image</returns>
        public Image2d Invert(Image2d imageIn, double value)
        {
            // In-place inversion with the same constant.
            return Invert(imageIn, imageIn, value);
        }

        /// <summary>
        /// absolute value
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AbsoluteValue(Image2d imageIn, Image2d imageOut)
        {
            // Operand-free monadic modes go through PixelTransformCore, which checks the images
            // and runs MonadicArithmetic2d with only the mode set.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.AbsoluteValue);
        }

        /// <summary>
        /// absolute value
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d AbsoluteValue(Image2d imageIn)
        {
            // In-place absolute value through the same shared core.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.AbsoluteValue);
        }

        /// <summary>
        /// square value of image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Square(Image2d imageIn, Image2d imageOut)
        {
            // Squaring can exceed the range of integer pixel types: 200 squared is 40000, far
            // above 255 in an 8-bit image, so the stored value depends on how the primitive bounds
            // results.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.Square);
        }

        /// <summary>
        /// square value of image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d Square(Image2d imageIn)
        {
            // In-place square.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.Square);
        }

        /// <summary>
        /// squareroot value of image
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SquareRoot(Image2d imageIn, Image2d imageOut)
        {
            // Square root shrinks values; for example, 255 maps to about 15.97. Integer outputs
            // therefore keep only a small range of levels unless the primitive rescales.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.SquareRoot);
        }

        /// <summary>
        /// squareroot value of image
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d SquareRoot(Image2d imageIn)
        {
            // In-place square root.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.SquareRoot);
        }

        /// <summary>
        /// logarithm function (log10f - base 10)
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Logarithm(Image2d imageIn, Image2d imageOut)
        {
            // The base-10 logarithm has no finite value at 0, so a zero pixel is an edge case
            // handled inside the primitive; a pixel of 1000 maps to 3.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.Logarithm);
        }

        /// <summary>
        /// logarithm function (log10f - base 10)
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d Logarithm(Image2d imageIn)
        {
            // In-place logarithm.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.Logarithm);
        }

        /// <summary>
        /// exponential function (10.0 power)
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Exponential(Image2d imageIn, Image2d imageOut)
        {
            // Ten raised to the pixel value grows quickly: 3 gives 1000, which no 8-bit pixel can
            // hold, so the stored result depends on how the primitive handles range.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.Exponential);
        }

        /// <summary>
        /// exponential function (10.0 power)
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d Exponential(Image2d imageIn)
        {
            // In-place exponential.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.Exponential);
        }

        /// <summary>
        /// arctangent function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d ArcTangent(Image2d imageIn, Image2d imageOut)
        {
            // Arctangent maps any input into the open range of about -1.57 to 1.57. Integer
            // outputs therefore collapse almost all positive pixels onto one or two levels unless
            // the primitive scales.
            return PixelTransformCore(imageIn, imageOut, MonadicArithmeticMode.ArcTangent);
        }

        /// <summary>
        /// arctangent function
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d ArcTangent(Image2d imageIn)
        {
            // In-place arctangent.
            return PixelTransformCore(imageIn, imageIn, MonadicArithmeticMode.ArcTangent);
        }

        /// <summary>
        /// ip shading correction function
        /// </summary>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageOut">output image</param>
        /// <param name="mode">shading correction modes</param>
        /// <param name="offset">constant offset to add after correction</param>
        /// <returns>image</returns>
        public Image2d ShadingCorrection(Image2d imageIn1, Image2d imageIn2, Image2d imageOut,
                                        ShadingCorrectionMode mode, double offset)
        {
            BeginFunction("Thinning");
            ShadingCorrectionStatistics statistics = null;

            // ShadingCorrection2d combines imageIn1 and imageIn2 according to mode and adds
            // offset. No statistics object is supplied, and no image check is done before it runs.
            var func = new ShadingCorrection2d
            {
                Mode = mode,
                Offset = offset,
                Statistics = statistics
            };
            func.Execute(imageIn1, imageIn2, imageOut);
            return EndFunction(imageOut);
        }

        #endregion

        #region Linear Filter

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <returns>image</returns>
        public Image2d Lowpass(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            // One kernel size is used for both axes, with one pass.
            return Lowpass(imageIn, imageOut, kernelSize, kernelSize, 1);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input/ output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <returns>image</returns>
        public Image2d Lowpass(Image2d imageIn, int kernelSize)
        {
            // In-place lowpass with a square kernel and one pass.
            return Lowpass(imageIn, imageIn, kernelSize, kernelSize, 1);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d Lowpass(Image2d imageIn, Image2d imageOut, int kernelSize, int count)
        {
            // Square kernel with a pass count chosen by the caller, which Iterate later clamps to
            // 1..50.
            return Lowpass(imageIn, imageOut, kernelSize, kernelSize, count);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d Lowpass(Image2d imageIn, int kernelSize, int count)
        {
            // In-place form with a square kernel and a pass count chosen by the caller.
            return Lowpass(imageIn, imageIn, kernelSize, kernelSize, count);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSizeX">the X size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="kernelSizeY">the Y size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d Lowpass(Image2d imageIn, Image2d imageOut, int kernelSizeX, int kernelSizeY, int count)
        {
            BeginFunction("Lowpass");
            // Filtering runs only when at least one axis is larger than 1, so (3,1) filters. (1,1)
            // or (0,0) fall through to Copy, which still converts between pixel types if the two
            // images differ.
            if (kernelSizeX > 1 || kernelSizeY > 1)
            {
                var func = new Lowpass2d
                {
                    KernelSizeX = kernelSizeX,
                    KernelSizeY = kernelSizeY
                };
                // Iterate clamps the count to 1..50 and alternates between imageOut and one pooled
                // image, so a count of 0 still gives one pass and 80 gives 50.
                Iterate(func, imageIn, imageOut, count);
            }
            else
                Copy(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// gauss binomial
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d GaussBinomial(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            BeginFunction("GaussBinomial");
            // Binomial2d gets no size parameter; kernelSize only sets the pass count, doubled. So
            // 2 gives 4 passes, 0 rises to 1, and 30 is capped at 50 by the clamp in Iterate.
            var func = new Binomial2d();
            Iterate(func, imageIn, imageOut, 2 * kernelSize);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// gauss binomial
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d GaussBinomial(Image2d imageIn, int kernelSize)
        {
            // In-place Gauss binomial: Iterate routes the passes through a pooled buffer and
            // copies back into the image when the count is odd.
            return GaussBinomial(imageIn, imageIn, kernelSize);
        }

        /// <summary>
        /// gaussian filter using IPP
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sigmaX">Gaussian kernel standard deviation on the X axis</param>
        /// <param name="sigmaY">Gaussian kernel standard deviation on the Y axis</param>
        /// <returns>image</returns>
        public Image2d Gauss(Image2d imageIn, Image2d imageOut, double sigmaX, double sigmaY)
        {
            BeginFunction("Gauss");
            CheckImages(imageIn, imageOut);
            // The Gaussian runs on a FLOAT32 pooled image shaped like imageIn, so the smoothed
            // values are held in floating point before they are written to the pixel type of
            // imageOut.
            var imageConvert = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            // The three images are inflated by the border size of imageIn, so the copies and the
            // filter also cover the border area. The DeflateSize calls later undo this by the same
            // amount.
            var border = imageIn.BorderSize;
            imageIn.InflateSize(border);
            imageConvert.InflateSize(border);
            imageOut.InflateSize(border);

            var func = new Gauss2d();
            func.SigmaX = sigmaX;
            func.SigmaY = sigmaY;
            func.Dimension = ProcessingDimensions.XY;

            // Access is opened on all three images before the try, and each is closed in finally,
            // including when a copy or the filter throws.
            imageIn.BeginAccess();
            imageConvert.BeginAccess();
            imageOut.BeginAccess();
            try
            {
                // The first Copy converts from the type of imageIn to float through the converting
                // branch of Copy1 when the types differ. The filter then works in place on the
                // float image, and the second Copy converts back into the type of imageOut.
                Copy(imageIn, imageConvert);
                func.Execute(imageConvert, imageConvert);
                Copy(imageConvert, imageOut);

                // Extents are restored only after both copies succeed, and the float image goes
                // back to the pool before finally closes access on it.
                imageIn.DeflateSize(border);
                imageConvert.DeflateSize(border);
                imageOut.DeflateSize(border);
                TempImages.PutImage(imageConvert);
            }
            finally
            {
                imageIn.EndAccess();
                imageConvert.EndAccess();
                imageOut.EndAccess();
            }

            return EndFunction(imageOut);
        }

        /// <summary>
		/// gauss function using IPP
		/// </summary>
		/// <param name="imageIn">input image</param>
		/// <param name="imageOut">output image</param>
		/// <param name="sigma">Gaussian kernel standard deviation in the X and Y axis</param>
		/// <returns>image</returns>
		public Image2d Gauss(Image2d imageIn, Image2d imageOut, double sigma)
		{
			// Uses one sigma for both axes.
			return Gauss(imageIn, imageOut, sigma, sigma);
		}

		/// <summary>
		/// gauss function using IPP
		/// </summary>
		/// <param name="imageIn">input/output image</param>
		/// <param name="sigma">Gaussian kernel standard deviation in the X and Y axis</param>
		/// <returns>image</returns>
		public Image2d Gauss(Image2d imageIn, double sigma)
		{
			// In-place Gauss with a single sigma; the float round trip lets imageIn be filtered
			// into itself.
			return Gauss(imageIn, imageIn, sigma, sigma);
		}

        /// <summary>
        /// enhance contour (highpass) filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="strength">boost level of filter (50-100)</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d EnhanceContour(Image2d imageIn, Image2d imageOut, int strength, NormalizeModes normalization)
        {
            BeginFunction("EnhanceContour");
            // EnhanceContour2d receives the strength and the mapped normalization; no CheckImages
            // call is made here.
            var func = new EnhanceContour2d
            {
                Strength = strength,
                Normalization = GetNormalizeMode(normalization)
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// enhance contour (highpass) filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="strength">boost level of filter (50-100)</param>
        /// <returns>image</returns>
        public Image2d EnhanceContour(Image2d imageIn, Image2d imageOut, int strength)
        {
            // Clip is the default normalization for contour enhancement.
            return EnhanceContour(imageIn, imageOut, strength, NormalizeModes.Clip);
        }

        /// <summary>
        /// maximum absolute value of gradients (in 4 directions)
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d GradientMax(Image2d imageIn, Image2d imageOut, NormalizeModes normalization)
        {
            BeginFunction("GradientMax");
            // GradientMax2d takes only a normalization, translated from NormalizeModes by
            // GetNormalizeMode, with unknown values treated as Clip.
            var func = new GradientMax2d
            {
                Normalization = GetNormalizeMode(normalization)
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// maximum absolute value of gradients (in 4 directions)
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d GradientMax(Image2d imageIn, Image2d imageOut)
        {
            // Two-image gradient maximum with Clip.
            return GradientMax(imageIn, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// maximum absolute value of gradients (in 4 directions)
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d GradientMax(Image2d imageIn)
        {
            // In-place gradient maximum with Clip.
            return GradientMax(imageIn, imageIn, NormalizeModes.Clip);
        }

        /// <summary>
        /// sum of absolute value of gradients in 4 directions.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d GradientSum(Image2d imageIn, Image2d imageOut, NormalizeModes normalization)
        {
            BeginFunction("GradientSum");
            // A sum of four absolute gradients can reach four times the largest one, so the choice
            // of normalization matters more here than for GradientMax.
            var func = new GradientSum2d
            {
                Normalization = GetNormalizeMode(normalization)
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sum of absolute value of gradients in 4 directions.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d GradientSum(Image2d imageIn, Image2d imageOut)
        {
            // Two-image gradient sum with Clip.
            return GradientSum(imageIn, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// sum of absolute value of gradients in 4 directions.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <returns>image</returns>
        public Image2d GradientSum(Image2d imageIn)
        {
            // In-place gradient sum with Clip.
            return GradientSum(imageIn, imageIn, NormalizeModes.Clip);
        }

        /// <summary>
        /// local variance (root mean square deviation) in quadratic window.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSizeX">x size of convolition matrix</param>
        /// <param name="kernelSizeY">y size of convolition matrix</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d LocalVariance(Image2d imageIn, Image2d imageOut, int kernelSizeX,
            int kernelSizeY, NormalizeModes normalization)
        {
            BeginFunction("LocalVariance");
            // The images are checked, then LocalVariance2d receives separate X and Y kernel sizes,
            // so rectangular windows such as 5 by 3 are possible.
            CheckImages(imageIn, imageOut);
            var func = new LocalVariance2d
            {
                KernelSizeX = kernelSizeX,
                KernelSizeY = kernelSizeY
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// local variance (root mean square deviation) in quadratic window.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSizeX">x size of convolition matrix</param>
        /// <param name="kernelSizeY">y size of convolition matrix</param>
        /// <returns>image</returns>
        public Image2d LocalVariance(Image2d imageIn, Image2d imageOut, int kernelSizeX,
            int kernelSizeY)
        {
            // Normalization defaults to Clip for the two-size form.
            return LocalVariance(imageIn, imageOut, kernelSizeX, kernelSizeY, NormalizeModes.Clip);
        }

        /// <summary>
        /// local variance (root mean square deviation) in quadratic window.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of convolition matrix</param>
        /// <returns>image</returns>
        public Image2d LocalVariance(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            // A single size gives a square window, for example 7 by 7.
            return LocalVariance(imageIn, imageOut, kernelSize, kernelSize, NormalizeModes.Clip);
        }

        /// <summary>
        /// sobel filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Sobel(Image2d imageIn, Image2d imageOut, NormalizeModes normalization)
        {
            BeginFunction("Sobel");
            // Sobel2d runs with UseCPP on, while Rank and Sigma below set it off.
            CheckImages(imageIn, imageOut);
            var func = new Sobel2d
            {
                Normalization = GetNormalizeMode(normalization),
                UseCPP = true
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sobel filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Sobel(Image2d imageIn, Image2d imageOut)
        {
            // The short Sobel form defaults to Auto, unlike Roberts, Laplace and the gradient
            // filters, which default to Clip.
            return Sobel(imageIn, imageOut, NormalizeModes.Auto);
        }

        /// <summary>
        /// roberts filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Roberts(Image2d imageIn, Image2d imageOut, NormalizeModes normalization)
        {
            BeginFunction("Roberts");
            CheckImages(imageIn, imageOut);
            var func = new Roberts2d();
            // Roberts2d gets fixed NormMin 0 and NormMax 255 whatever the input pixel type, along
            // with the mapped normalization mode.
            func.Normalization = GetNormalizeMode(normalization);
            func.NormMax = 255f;
            func.NormMin = 0.0f;
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// roberts filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Roberts(Image2d imageIn, Image2d imageOut)
        {
            // Short Roberts form with Clip.
            return Roberts(imageIn, imageOut, NormalizeModes.Clip);
        }

        /// <summary>
        /// laplace filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="normalization">normalization mode</param>
        /// <returns>image</returns>
        public Image2d Laplace(Image2d imageIn, Image2d imageOut, NormalizeModes normalization)
        {
            BeginFunction("Laplace");
            // The images are checked before Laplace2d runs with the mapped normalization.
            CheckImages(imageIn, imageOut);
            var func = new Laplace2d
            {
                Normalization = GetNormalizeMode(normalization)
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// laplace filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d Laplace(Image2d imageIn, Image2d imageOut)
        {
            // Short Laplace form with Clip.
            return Laplace(imageIn, imageOut, NormalizeModes.Clip);
        }

        #endregion

        #region Rank Filter

        /// <summary>
        /// rank value filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <param name="rankValue">k-th order of sorted result that replace the center
        ///  pixel</param>
        /// <returns>image</returns>
        public Image2d Rank(Image2d imageIn, Image2d imageOut, int kernelSize, int rankValue)
        {
            BeginFunction("Rank");
            CheckImages(imageIn, imageOut);
            // The filter reads from a pooled copy of imageIn, so rank values are taken from the
            // original pixels even when imageOut is the same image being rewritten.
            var imageSource = TempImages.GetImageCopy(imageIn);
            // X and Y kernel sizes are equal, giving a square window, and RankValue picks the
            // position in the sorted neighbourhood.
            var func = new Rank2d
            {
                KernelSizeX = kernelSize,
                KernelSizeY = kernelSize,
                RankValue = rankValue,
                UseCPP = false
            };
            func.Execute(imageSource, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// rank value filter
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <param name="rankValue">k-th order of sorted result that replace the center
        ///  pixel</param>
        /// <returns>image</returns>
        public Image2d Rank(Image2d imageIn, int kernelSize, int rankValue)
        {
            // In-place rank filter; the copy made inside Rank keeps the neighbourhoods intact
            // while the image is overwritten.
            return Rank(imageIn, imageIn, kernelSize, rankValue);
        }

        /// <summary>
        /// median filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d Median(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            // The median rank is (k*k) >> 1: k = 3 gives 9 >> 1 = 4 and k = 5 gives 25 >> 1 = 12.
            // That is the middle position of the sorted window when positions count from zero.
            return Rank(imageIn, imageOut, kernelSize, (kernelSize * kernelSize) >> 1);
        }

        /// <summary>
        /// median filter
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d Median(Image2d imageIn, int kernelSize)
        {
            // In-place median, using the same rank rule.
            return Rank(imageIn, imageIn, kernelSize, (kernelSize * kernelSize) >> 1);
        }

        /// <summary>
        /// edge preserve smoothing filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <param name="sigma">sigma value</param>
        /// <returns>image</returns>
        public Image2d Sigma(Image2d imageIn, Image2d imageOut, int kernelSize, double sigma)
        {
            BeginFunction("Sigma");
            CheckImages(imageIn, imageOut);
            // The source comes from TempImages.GetImageCopyIfEqual called with both images rather
            // than from imageIn directly, and Sigma2d reads from it while writing imageOut.
            var imageSource = TempImages.GetImageCopyIfEqual(imageIn, imageOut);


            // The window is square, UseCPP is off and Dimension is XY; SigmaValue is the
            // double passed in as sigma.
            var func = new Sigma2d
            {
                SigmaValue = sigma,
                KernelSizeX = kernelSize,
                KernelSizeY = kernelSize,
                UseCPP = false,
                Dimension = ProcessingDimensions.XY

            };


            func.Execute(imageSource, imageOut);

            return EndFunction(imageOut);
        }

        /// <summary>
        /// ultimative erode filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="structureElement">structure element</param>
        /// <returns>image</returns>
        public Image2d UltimateErode(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement)
        {
            BeginFunction("UltimateErode2d");
            CheckImages(imageIn, imageOut);
            // Ultimate erosion reads a pooled copy of the input, so imageOut can be the same
            // image.
            var imageSource = TempImages.GetImageCopy(imageIn);
            // Converge is set and no Count is given. The structure element is mapped from the
            // public enum with Horizontal as the fallback, and the tile context is a single fixed
            // tile.
            var func = new UltimateErode2d
            {
                TileContext = new TileContext(new Image2dTile(0, 0, 0, 0, 0, 0, 1, 1)),
                StructureElement = GetStructureElement(structureElement),
                Converge = true
            };
            func.Execute(imageSource, imageOut);
            return EndFunction(imageOut);
        }

        #endregion

        #region Morphological functions

        /// <summary>
        /// erodes binary images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d ErodeBinary(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Binary erosion: the shared MorphologyBasics2d helper gets the operation name Erode
            // with binary set to true. The name is a plain string, so it must match what the
            // primitive accepts.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Erode", true);
        }

        /// <summary>
        /// erodes binary images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d ErodeBinary(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place binary erosion; the helper works from a pooled copy of the input, so the
            // erosion reads the original pixels while it writes.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Erode", true);
        }

        /// <summary>
        /// dilates binary images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d DilateBinary(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement,
            int count)
        {
            // Binary dilation through the shared helper, using the operation name Dilate.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Dilate", true);
        }

        /// <summary>
        /// dilates binary images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d DilateBinary(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place binary dilation.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Dilate", true);
        }

        /// <summary>
        /// opens binary images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d OpenBinary(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Binary opening is requested from the primitive as one Open operation, not as
            // separate erode and dilate calls, with count passed through.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Open", true);
        }

        /// <summary>
        /// opens binary images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d OpenBinary(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place binary opening.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Open", true);
        }

        /// <summary>
        /// closes images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d CloseBinary(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Binary closing uses the operation name Close.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Close", true);
        }

        /// <summary>
        /// closes images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d CloseBinary(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place binary closing.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Close", true);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Erode(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Grey-value erosion uses the same helper with binary false.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Erode", false);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Erode(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place grey-value erosion.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Erode", false);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Dilate(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Grey-value dilation with binary false.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Dilate", false);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Dilate(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place grey-value dilation.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Dilate", false);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Open(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Grey-value opening as a single Open operation in the primitive.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Open", false);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageIn">Input image/ output.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Open(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place grey-value opening.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Open", false);
        }

        /// <summary>
        ///  closes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Close(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // Grey-value closing as a single Close operation.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Close", false);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Close(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place grey-value closing.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Close", false);
        }

        /// <summary>
        /// calculates the TopHat transformation
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d TopHatWhite(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement,
            int count)
        {
            // TopHatWhite is another operation name that the morphology primitive accepts; it runs
            // on grey values with the given element and count.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "TopHatWhite", false);
        }

        /// <summary>
        /// calculates the TopHat transformation
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d TopHatWhite(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place white top-hat.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "TopHatWhite", false);
        }

        /// <summary>
        /// calculates the inverted TopHat transformation
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d TopHatBlack(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement,
            int count)
        {
            // TopHatBlack is passed as its own operation name with the same settings.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "TopHatBlack", false);
        }

        /// <summary>
        /// calculates the inverted TopHat transformation
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d TopHatBlack(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place black top-hat.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "TopHatBlack", false);
        }

        /// <summary>
        /// calculates the morphological gradient transformation
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Gradient(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            // The morphological gradient is also selected by name and run on grey values.
            return MorphologyBasics2d(imageIn, imageOut, structureElement, count, "Gradient", false);
        }

        /// <summary>
        /// calculates the morphological gradient transformation
        /// </summary>
        /// <param name="imageIn">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Gradient(Image2d imageIn, StructureElementTypes structureElement, int count)
        {
            // In-place morphological gradient.
            return MorphologyBasics2d(imageIn, imageIn, structureElement, count, "Gradient", false);
        }

        /// <summary>
        /// thins the input image, removes shadow components
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="thinningElement">thinning structuring element</param>
        /// <param name="prune">whether pruning should be done after thinning or not</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Thinning(Image2d imageIn, Image2d imageOut, ThinningTypes thinningElement, bool prune, int count)
        {
            // Thinning with an explicit count turns convergence off, so the given count governs
            // the passes.
            return Thinning(imageIn, imageOut, thinningElement, prune, false, count);
        }

        /// <summary>
        /// thins the input image, removes shadow components
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="thinningElement">thinning structuring element</param>
        /// <param name="prune">whether pruning should be done after thinning or not</param>
        /// <returns></returns>
        public Image2d Thinning(Image2d imageIn, Image2d imageOut, ThinningTypes thinningElement, bool prune)
        {
            // Without a count, thinning runs with converge true and a count of 1, leaving the
            // number of passes to the primitive's convergence handling.
            return Thinning(imageIn, imageOut, thinningElement, prune, true, 1);
        }

        /// <summary>
        /// calculates the basins and the watershed lines of the input image
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="basins">calculates of the basins instead of the watershed lines</param>
        /// <returns></returns>
        public Image2d Watersheds(Image2d imageIn, Image2d imageOut, bool basins)
        {
            BeginFunction("Watersheds");
            // Watershed works from a pooled copy of imageIn and writes imageOut; Basins chooses
            // basins or lines, as the summary describes.
            var imageSource = TempImages.GetImageCopy(imageIn);
            var func = new LmWatersheds2d
            {
                Basins = basins
            };
            func.Execute(imageSource, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Black object on white background or vice versa
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="threshold">threshold value</param>
        /// <param name="size"> size of structuring element(MASK == 5x5)</param>
        /// <returns></returns>
        public Image2d Delineate(Image2d imageIn, Image2d imageOut, int threshold, int size)
        {
            BeginFunction("Delineate");
            // Two pooled images shaped like imageIn hold the dilated and eroded versions of the
            // input. Both are produced with a square element, using size as the pass count.
            var imageWork2 = TempImages.GetImage(imageIn);
            var imageWork3 = TempImages.GetImage(imageIn);

            // The dilation reads from its own pooled copy of the input, which is returned right
            // after use.
            var imageWork4 = TempImages.GetImageCopy(imageIn);
            var func = new TmMorphologyBasics2d
            {
                Binary = false,
                Operation = "Dilate",
                StructureElement = GetStructureElement(StructureElementTypes.Square),
                Count = size
            };
            func.Execute(imageWork4, imageWork2);
            TempImages.PutImage(imageWork4);

            // The erosion also reads from a fresh copy, again returned as soon as the erosion is
            // done.
            var imageWork1 = TempImages.GetImageCopy(imageIn);
            var func2 = new TmMorphologyBasics2d
            {
                Binary = false,
                Operation = "Erode",
                StructureElement = GetStructureElement(StructureElementTypes.Square),
                Count = size
            };

            func2.Execute(imageWork1, imageWork3);
            TempImages.PutImage(imageWork1);

            // DelineateCombiner gets the original, the dilated and eroded images and the
            // threshold, and writes the final result to imageOut. The two work images go back to
            // the pool afterwards.
            var func3 = new DelineateCombiner { Threshold = threshold };
            func3.Execute(imageIn, imageWork2, imageWork3, imageOut);

            TempImages.PutImage(imageWork2);
            TempImages.PutImage(imageWork3);
            return EndFunction(imageOut);
        }

        #endregion

        #region Extended functions

        /// <summary>
        /// unsharp masking filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="radius">filter radius</param>
        /// <param name="strength">strength of effect</param>
        /// <returns>image</returns>
        public Image2d UnsharpMasking(Image2d imageIn, Image2d imageOut, int radius, double strength)
        {
            BeginFunction("UnsharpMasking");
            // Most unsharp-mask settings are fixed here: all channels, hard thresholding between 0
            // and 100, stretch auto-contrast with zero tolerance, and clipping to valid bits. Only
            // radius and strength come from the caller.
            var unsharpMask = new UnsharpMask2d
            {
                Radius = radius,
                Strength = strength,
                ColorMode = UnsharpMaskColorMode.Rgb,
                LowThreshold = 0.0,
                HighThreshold = 100.0,
                ThresholdMode = UnsharpMaskThresholdMode.Binary,
                AutoContrastMode = UnsharpMaskStretchMode.MinMax,
                AutoContrastTolerance = 0,
                ClipToValidBits = true
            };

            unsharpMask.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        #endregion

        #region functions to the original (byte-lut) profile

        /// <summary>
        /// mark the regions of one image by the values of another image
        /// </summary>
        /// <param name="imageIn1">Image whose regions are to be marked</param>
        /// <param name="imageIn2">Image with labling information</param>
        /// <param name="imageOut">output image</param>
        /// <param name="selectMarked">Boolean flag defining whether to select the regions under the markers, or the unmarked ones</param>
        /// <returns>image</returns>
        public Image2d MarkRegions(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, bool selectMarked)
        {
            BeginFunction("MarkRegions");

            // MarkRegions2d reads imageIn1 for the regions and imageIn2 for the labels;
            // SelectMarked chooses whether marked or unmarked regions end up in imageOut.
            var func = new MarkRegions2d
            {
                SelectMarked = selectMarked
            };
            func.Execute(imageIn1, imageIn2, imageOut);

            return EndFunction(imageOut);
        }

        /// <summary>
        /// Scrap all the regions in a binary image within a specific size range
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="minArea">minimum area of the regions</param>
        /// <param name="maxArea">maximum area of the regions (exclusive)</param>
        /// <param name="selectInRange">if true, the areas which are in range are selected.</param>
        /// <returns>image</returns>
        public Image2d Scrap(Image2d imageIn, Image2d imageOut, long minArea, long maxArea,
            bool selectInRange)
        {
            BeginFunction("Scrap");
            // The working source comes from GetImageCopyIfEqual called with both images, and
            // Scrap2d reads it while writing imageOut.
            var imageWork = TempImages.GetImageCopyIfEqual(imageIn, imageOut);

            // MinArea and MaxArea bound the region sizes, with MaxArea exclusive. With 10 and 50,
            // an area of 10 is in range and 50 is not; SelectInRange decides which side is kept.
            var func = new Scrap2d
            {
                MinArea = minArea,
                MaxArea = maxArea,
                SelectInRange = selectInRange
            };
            func.Execute(imageWork, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Scrap all the regions in a binary image within a specific size range
        /// </summary>
        /// <param name="imageIn">input/oiutput image</param>
        /// <param name="minArea">minimum area of the regions</param>
        /// <param name="maxArea">maximum area of the regions (exclusive)</param>
        /// <param name="selectInRange">if true, the areas which are in range are selected.</param>
        /// <returns>image</returns>
        public Image2d Scrap(Image2d imageIn, long minArea, long maxArea,
            bool selectInRange)
        {
            // In-place scrap with the same limits.
            return Scrap(imageIn, imageIn, minArea, maxArea, selectInRange);
        }

        /// <summary>
        /// calculates the exoskeleton of binary input images, produces skeleton lines
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Exoskeleton(Image2d imageIn, Image2d imageOut, int count)
        {
            // A counted exoskeleton turns convergence off.
            return Exoskeleton(imageIn, imageOut, count, false);
        }

        /// <summary>
        /// calculates the exoskeleton of binary input images, produces skeleton lines
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d Exoskeleton(Image2d imageIn, Image2d imageOut)
        {
            // Without a count, the exoskeleton runs with converge true and a count of 1.
            return Exoskeleton(imageIn, imageOut, 1, true);
        }

        /// <summary>
        /// calculates the exoskeleton of binary input images, produces skeleton lines
        /// </summary>
        /// <param name="imageIn">Input/Output image.</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d Exoskeleton(Image2d imageIn, int count)
        {
            // In-place counted exoskeleton.
            return Exoskeleton(imageIn, imageIn, count, false);
        }

        /// <summary>
        ///calculates the exoskeleton of binary input images, produces skeleton lines
        /// </summary>
        /// <param name="imageIn">Input/Output image.</param>
        /// <returns></returns>
        public Image2d Exoskeleton(Image2d imageIn)
        {
            // In-place converging exoskeleton.
            return Exoskeleton(imageIn, imageIn, 1, true);
        }

        /// <summary>
        /// separates objects in a binary image by use of erosion and watersheds
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="mode">separation mode</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d Separation(Image2d imageIn, Image2d imageOut, SeparationModes mode, int count)
        {
            BeginFunction("Separation");
            // Separation reads from a pooled copy of imageIn, takes the count and mode, and writes
            // imageOut.
            var imageCopy = TempImages.GetImageCopy(imageIn);
            var func = new Separation2d { Count = count, SeparationMode = mode };
            func.Execute(imageCopy, imageOut);
            return EndFunction(imageOut);
        }


        /// <summary>
        /// filling holes in a binary image when feature pixels are 0
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d FillHoles(Image2d imageIn, Image2d imageOut)
        {
            BeginFunction("FillHoles");
            // Hole filling works from a pooled copy, so FillHoles(imageIn) can write back into the
            // image it reads.
            var imageWork = TempImages.GetImageCopy(imageIn);
            var func = new FillHoles2d();
            func.Execute(imageWork, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// filling holes in a binary image when feature pixels are 0
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <returns>image</returns>
        public Image2d FillHoles(Image2d imageIn)
        {
            // In-place hole filling.
            return FillHoles(imageIn, imageIn);
        }

        /// <summary>
        /// distance transform using Euclidean distance to the closest maximum gray
        /// level.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d DistanceTransform(Image2d imageIn, Image2d imageOut)
        {
            BeginFunction("DistanceTransform");
            // EuclideanDistance2d runs directly on imageIn, with no copy and no image check.
            var func = new EuclideanDistance2d();
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// distance transform using Euclidean distance to the closest maximum gray
        /// level.
        /// </summary>
        /// <param name="imageIn">input/outputimage</param>
        /// <returns>image</returns>
        public Image2d DistanceTransform(Image2d imageIn)
        {
            // In-place distance transform.
            return DistanceTransform(imageIn, imageIn);
        }

        /// <summary>
        /// reconstructs gray level images using iteratively dilating of markers while it stays below the masker
        /// </summary>
        /// <param name="imageIn1">input image for Dilate</param>
        /// <param name="imageIn2">input image for Erode</param>
        /// <param name="imageOut">output image</param>
        /// <param name="structureElement">structure element</param>
        /// <returns>image</returns>
        public Image2d GrayReconstruction(Image2d imageIn1, Image2d imageIn2, Image2d imageOut,
            StructureElementTypes structureElement)
        {
            BeginFunction("GrayReconstruction");
            // The marker is a pooled image shaped like imageOut. Copy2d fills it with the data of
            // imageIn1, so GrayReconstruction2d never changes imageIn1 itself.
            var imageObject = TempImages.GetImage(imageOut);
            Copy2d.Execute(imageIn1.Data, imageObject.Data);
            // GrayReconstruction2d takes the marker first and imageIn2 second, then writes
            // imageOut. The structure element and a single-tile context are set up as in the other
            // morphological calls.
            var func = new GrayReconstruction2d
            {
                StructureElement = GetStructureElement(structureElement),
                TileContext = new TileContext(new Image2dTile(0, 0, 0, 0, 0, 0, 1, 1))
            };
            func.Execute(imageObject, imageIn2, imageOut);
            TempImages.PutImage(imageObject);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value and mode of thresholding in TholdLow and TholdHigh.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="thresholdLow">low threshold value</param>
        /// <param name="thresholdHigh">high threshold value</param>
        /// <param name="createBinary">createBinary</param>
        /// <param name="invertResult">invertResult</param>
        /// <returns>image</returns>
        public Image2d Threshold(Image2d imageIn, Image2d imageOut, double thresholdLow,
            double thresholdHigh, bool createBinary, bool invertResult)
        {
            BeginFunction("Threshold");
            var func = new Threshold2d();
            func.ThresholdLowB = thresholdLow;
            // double.MaxValue marks an open upper bound and is replaced by the largest value of
            // the input pixel type, such as 255 for an 8-bit image, before it is set on the
            // primitive.
            if (thresholdHigh == double.MaxValue)
                thresholdHigh = PixelHelper.GetMaxValue(imageIn.PixelType);
            func.ThresholdHighB = thresholdHigh;
            func.CreateBinary = createBinary;
            func.InvertResult = invertResult;
            // The lookup table is created only after both thresholds and both flags have been
            // assigned, and it is built for the pixel type of imageIn.
            func.Table = func.CreateTable(imageIn.PixelType);

            func.Execute(imageIn, imageOut);

            return EndFunction(imageOut);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value of thresholding in TholdLow and TholdHigh.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="thresholdLow">low threshold value</param>
        /// <param name="thresholdHigh">high threshold value</param>
        /// <returns>image</returns>
        public Image2d Threshold(Image2d imageIn, Image2d imageOut, double thresholdLow, double thresholdHigh)
        {
            // Two-threshold form: binary output, not inverted.
            return Threshold(imageIn, imageOut, thresholdLow, thresholdHigh, true, false);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value of thresholding in TholdLow and TholdHigh = 255.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="thresholdLow">low threshold value</param>
        /// <returns>image</returns>
        public Image2d Threshold(Image2d imageIn, Image2d imageOut, double thresholdLow)
        {
            // Lower threshold only: the upper bound is passed as double.MaxValue, which the full
            // overload replaces with the maximum of the input type.
            return Threshold(imageIn, imageOut, thresholdLow, double.MaxValue, true, false);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int -> int</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn1, Image2d imageOut1, Func<int, int> pixelOperation)
        {
            BeginFunction("PixelTransform");
            // Combine2d maps each input value to an output value through the delegate. Both images
            // are passed as given, with no CheckImages here.
            Combine2d.PixelTransform(imageIn1, imageOut1, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int -> float</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn1, Image2d imageOut1, Func<int, float> pixelOperation)
        {
            BeginFunction("PixelTransform");
            // Same as above, but the delegate returns float, so results that are not whole numbers
            // can be produced.
            Combine2d.PixelTransform(imageIn1, imageOut1, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">input/output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int -> int</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn1, Func<int, int> pixelOperation)
        {
            // In-place integer mapping.
            return PixelTransform(imageIn1, imageIn1, pixelOperation);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">input/output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int -> float</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn1, Func<int, float> pixelOperation)
        {
            // In-place float mapping.
            return PixelTransform(imageIn1, imageIn1, pixelOperation);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int x int -> int</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine2(Image2d imageIn1, Image2d imageIn2,
            Image2d imageOut1, Func<int, int, int> pixelOperation)
        {
            BeginFunction("PixelCombine2");
            // Combine2d.Combine2 hands the delegate the two input values of each pixel and stores
            // its result in imageOut1.
            Combine2d.Combine2(imageIn1, imageIn2, imageOut1, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int x int x int -> int</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine3(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut1, Func<int, int, int, int> pixelOperation)
        {
            BeginFunction("PixelCombine3");
            // Three-input delegate form; the result goes to imageOut1.
            Combine2d.Combine3(imageIn1, imageIn2, imageIn3, imageOut1, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageIn4">fourth input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int x int x int x int -> int</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine4(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageIn4,
            Image2d imageOut1, Func<int, int, int, int, int> pixelOperation)
        {
            BeginFunction("PixelCombine4");
            // Four-input delegate form; the result goes to imageOut1.
            Combine2d.Combine4(imageIn1, imageIn2, imageIn3, imageIn4, imageOut1, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function without event
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut1">first output image</param>
        /// <param name="imageOut2">second output image</param>
        /// <param name="imageOut3">third output image</param>
        /// <param name="pixelOperation">the func for pixel mapping int x int x int -> int x int x int</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine33(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut1, Image2d imageOut2, Image2d imageOut3, PixelOperation<int, int, int, int, int, int> pixelOperation)
        {
            BeginFunction("PixelCombine33");
            // The PixelOperation delegate yields three results per pixel, one for each output
            // image; the first output is returned.
            Combine2d.Combine33(imageIn1, imageIn2, imageIn3, imageOut1, imageOut2, imageOut3, pixelOperation);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine functions
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageIn4">fourth input image (can be null)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine4(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageIn4,
            Image2d imageOut, string expression)
        {
            BeginFunction("PixelCombine4");
            // GenerateProgram receives the inputs and outputs as arrays that stop at the first
            // null, so the expression sees only the leading images: (a, b, null, d) exposes just a
            // and b.
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(imageIn1, imageIn2, imageIn3, imageIn4), GetImageArray(imageOut), GenerateProgramIpMode.ClassicalSwitch);
            // GetInstance turns the generated program into an expression processor, which Combine
            // then initializes and runs over the full image.
            var proc = ExpressionIp.GetInstance(program);
            // Combine receives the four inputs and one output. This four-input overload makes no
            // CheckImages call, unlike the two- and three-input expression forms.
            Combine(imageIn1, imageIn2, imageIn3, imageIn4, imageOut, null, null, proc);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// pixel combine functions
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageIn4">fourth input image (can be null)</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine4(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageIn4,
                                    string expression)
        {
            // Expression form that writes its result into imageIn1.
            return PixelCombine4(imageIn1, imageIn2, imageIn3, imageIn4, imageIn1, expression);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine3(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut, string expression)
        {
            BeginFunction("PixelCombine3");
            // The three inputs and the output are checked before the expression is compiled.
            CheckImages(imageIn1, imageIn2, imageIn3, imageOut);
            // Every expression compiled in this class uses GenerateProgramIpMode.ClassicalSwitch.
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(imageIn1, imageIn2, imageIn3), GetImageArray(imageOut), GenerateProgramIpMode.ClassicalSwitch);
            var proc = ExpressionIp.GetInstance(program);
            Combine(imageIn1, imageIn2, imageIn3, null, imageOut, null, null, proc);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image input output image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine3(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
                                            string expression)
        {
            // Three-input expression form that writes into imageIn1.
            return PixelCombine3(imageIn1, imageIn2, imageIn3, imageIn1, expression);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine2(Image2d imageIn1, Image2d imageIn2,
            Image2d imageOut1, string expression)
        {
            BeginFunction("PixelCombine2");
            // Both inputs and the output are checked before the two-input expression is compiled.
            CheckImages(imageIn1, imageIn2, imageOut1);
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(imageIn1, imageIn2), GetImageArray(imageOut1), GenerateProgramIpMode.ClassicalSwitch);
            var proc = ExpressionIp.GetInstance(program);
            Combine(imageIn1, imageIn2, null, null, imageOut1, null, null, proc);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image (can be null) input output image</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine2(Image2d imageIn1, Image2d imageIn2, string expression)
        {
            // Two-input expression form that writes into imageIn1.
            return PixelCombine2(imageIn1, imageIn2, imageIn1, expression);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn">first input image (can be null)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn, Image2d imageOut, string expression)
        {
            BeginFunction("PixelTransform");
            // One-input expression: the output array holds just imageOut. If imageIn is null the
            // input array is empty, and Combine takes the size from imageOut.
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(imageIn), GetImageArray(imageOut), GenerateProgramIpMode.ClassicalSwitch);
            var proc = ExpressionIp.GetInstance(program);
            Combine(imageIn, null, null, null, imageOut, null, null, proc);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn">first input image (can be null)</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelTransform(Image2d imageIn, string expression)
        {
            // In-place expression transform.
            return PixelTransform(imageIn, imageIn, expression);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut1">first output image</param>
        /// <param name="imageOut2">second output image</param>
        /// <param name="imageOut3">third output image</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine33(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut1, Image2d imageOut2, Image2d imageOut3, string expression)
        {
            BeginFunction("PixelCombine33");
            // Up to three outputs are bound in order, stopping at the first null output, so (o1,
            // null, o3) binds only o1.
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(imageIn1, imageIn2, imageIn3), GetImageArray(imageOut1, imageOut2, imageOut3), GenerateProgramIpMode.ClassicalSwitch);
            var proc = ExpressionIp.GetInstance(program);
            Combine(imageIn1, imageIn2, imageIn3, null, imageOut1, imageOut2, imageOut3, proc);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// pixel combine function
        /// </summary>
        /// <param name="imageIn1">first input image input output image (can be null)</param>
        /// <param name="imageIn2">second input image input output image (can be null)</param>
        /// <param name="imageIn3">third input image input output image (can be null)</param>
        /// <param name="expression">pixel combine expression</param>
        /// <returns>first output image</returns>
        public Image2d PixelCombine33(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
                                            string expression)
        {
            // Three-plane in-place form: each input is also its own output.
            return PixelCombine33(imageIn1, imageIn2, imageIn3, imageIn1, imageIn2, imageIn3, expression);
        }

        /// <summary>
        /// convert RGB image to HLS image
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut1">first output image</param>
        /// <param name="imageOut2">second output image</param>
        /// <param name="imageOut3">third output image</param>
        /// <param name="vbpp">color depth (8-14 bit)</param>
        /// <returns>first output image</returns>
        public Image2d ConvertRGB2HLS(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut1, Image2d imageOut2, Image2d imageOut3, int vbpp)
        {
            BeginFunction("ConvertRGB2HLS");

            // ColourConversion2d writes the three converted planes into the three outputs; vbpp
            // gives the colour depth, and Int32Rect.Empty is passed as the region.
            ColourConversion2d.Calculate(imageIn1, imageIn2, imageIn3, imageOut1, imageOut2, imageOut3, vbpp, Int32Rect.Empty);

            return EndFunction(imageOut1);
        }

        /// <summary>
        /// convert RGB image to HLS image
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="vbpp">color depth (8-14 bit)</param>
        /// <returns>first output image</returns>
        public Image2d ConvertRGB2HLS(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, int vbpp)
        {
            // In-place colour conversion into the input planes.
            return ConvertRGB2HLS(imageIn1, imageIn2, imageIn3, imageIn1, imageIn2, imageIn3, vbpp);
        }

        /// <summary>
        /// a region is incremented from a seed point according to the given parameters
        /// </summary>
        /// <param name="imageIn1">first input image (can be null)</param>
        /// <param name="imageIn2">second input image (can be null)</param>
        /// <param name="imageIn3">third input image (can be null)</param>
        /// <param name="imageOut1">output image</param>
        /// <param name="seedX">x coordinate of seed point</param>
        /// <param name="seedY">y coordinate of seed point</param>
        /// <param name="intensityTolerance">intensity tolerance</param>
        /// <param name="colorTolerance">color tolerance</param>
        /// <param name="growCriterion">grow criterion</param>
        /// <param name="connectivity">region connectivity</param>
        /// <param name="createBinary">create binary</param>
        /// <returns>first output image</returns>
        public Image2d RegionGrowing(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3,
            Image2d imageOut1, int seedX, int seedY,
            double intensityTolerance, double colorTolerance, GrowCriterion growCriterion,
            GrowConnectivity connectivity, bool createBinary)
        {
            BeginFunction("RegionGrowing");
            // The three planes are passed to Convert2Color, and the image it returns becomes the
            // input to region growing.
            var imageIn = Convert2Color(imageIn1, imageIn2, imageIn3);
            // Growing starts at (seedX, seedY) and is governed by the intensity and colour
            // tolerances, the criterion and the connectivity; CreateBinary selects the output
            // form.
            var func = new RegionGrowing2d
            {
                IntensityTolerance = intensityTolerance,
                ColorTolerance = colorTolerance,
                Criterion = growCriterion,
                Connectivity = connectivity,
                CreateBinary = createBinary,
                SeedX = seedX,
                SeedY = seedY
            };
            func.Execute(imageIn, imageOut1);
            return EndFunction(imageOut1);
        }

        /// <summary>
        /// a region is incremented from a seed point according to the given parameters
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="seedX">x coordinate of seed point</param>
        /// <param name="seedY">y coordinate of seed point</param>
        /// <param name="intensityTolerance">intensity tolerance</param>
        /// <param name="colorTolerance">color tolerance</param>
        /// <param name="growCriterion">grow criterion</param>
        /// <param name="connectivity">region connectivity</param>
        /// <param name="createBinary">create binary</param>
        /// <returns>first output image</returns>
        public Image2d RegionGrowing(Image2d imageIn, Image2d imageOut, int seedX, int seedY,
            double intensityTolerance, double colorTolerance, GrowCriterion growCriterion,
            GrowConnectivity connectivity, bool createBinary)
        {
            BeginFunction("RegionGrowing");
            // Single-image form with the same settings and no plane conversion.
            var func = new RegionGrowing2d
            {
                IntensityTolerance = intensityTolerance,
                ColorTolerance = colorTolerance,
                Criterion = growCriterion,
                Connectivity = connectivity,
                CreateBinary = createBinary,
                SeedX = seedX,
                SeedY = seedY
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// generate images functions
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="expression">generate expression</param>
        /// <returns>first output image</returns>
        public Image2d Generate(Image2d imageOut, string expression)
        {
            BeginFunction("Generate");
            // Generate compiles the expression against an empty input array, and Combine takes the
            // size from imageOut, so the output is computed without any source pixels.
            var program = ExpressionIp.GenerateProgram(expression, GetImageArray(), GetImageArray(imageOut), GenerateProgramIpMode.ClassicalSwitch);
            var proc = ExpressionIp.GetInstance(program);
            Combine(null, null, null, null, imageOut, null, null, proc);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// gray reduces an image by shifting pixel values right by number of bits
        /// that are designated in BitCount
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="bitCount">shift and bit clear </param>
        /// <returns>image</returns>
        public Image2d GrayReduction(Image2d imageIn, Image2d imageOut, int bitCount)
        {
            BeginFunction("GrayReduction");
            // With bitCount 2, a right shift turns 203 into 50 (203 / 4 = 50.75, truncated).
            var func = new GrayReduction2d { BitCount = bitCount };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// IIR filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sigma">sigma of filter</param>
        /// <param name="filterType">type of filter</param>
        /// <returns>image</returns>
        public Image2d IIRFilter(Image2d imageIn, Image2d imageOut, double sigma, IirFilterTypes filterType)
        {
            BeginFunction("IIRFilter");
            // Input and output each get a FLOAT32 pooled twin, and ChangePixelType2d converts the
            // input into its twin before filtering.
            var imageCopy = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageCopyOut = TempImages.GetImage(imageOut, PixelType.Gray32Float);

            var funcConvert = new ChangePixelType2d { PixelType = imageCopy.PixelType };
            funcConvert.Execute(imageIn, imageCopy);

            // The filter type is mapped from IirFilterTypes, with LaplaceOfGauss for unknown
            // values, and the filter runs from float to float.
            var func = new XIIRFilter2d
            {
                Sigma = sigma,
                FilterType = GetFilterType(filterType)
            };

            func.Execute(imageCopy, imageCopyOut);
            // The same converter object then writes the filtered float image into imageOut, after
            // which both float images go back to the pool.
            funcConvert.Execute(imageCopyOut, imageOut);

            TempImages.PutImage(imageCopy);
            TempImages.PutImage(imageCopyOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// valleys function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sigma">sigma of filter</param>
        /// <param name="threshold">threshold</param>
        /// <returns>image</returns>
        public Image2d Valleys(Image2d imageIn, Image2d imageOut, double sigma, double threshold)
        {
            BeginFunction("Valleys");
            // Valleys runs on a FLOAT32 copy of the input and gets two more FLOAT32 pooled images
            // as scratch space; all three are returned after the result is written to imageOut.
            var imageCopy = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat0 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat1 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var funcConvert = new ChangePixelType2d { PixelType = imageCopy.PixelType };
            funcConvert.Execute(imageIn, imageCopy);
            var func = new Valleys2dFunction
            {
                Sigma = sigma,
                Threshold = threshold,
                ImageTmpFloat0 = imageTmpFloat0,
                ImageTmpFloat1 = imageTmpFloat1
            };
            func.Execute(imageCopy, imageOut);
            TempImages.PutImage(imageCopy);
            TempImages.PutImage(imageTmpFloat0);
            TempImages.PutImage(imageTmpFloat1);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// canny function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sigma">sigma of filter</param>
        /// <param name="threshold">threshold</param>
        /// <returns>image</returns>
        public Image2d Canny(Image2d imageIn, Image2d imageOut, double sigma, double threshold)
        {
            BeginFunction("Canny");
            // Canny follows the same pattern as Valleys: float copy of the input, two float
            // scratch images, result in imageOut, and all three temporaries returned at the end.
            var imageCopy = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat0 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat1 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var funcConvert = new ChangePixelType2d { PixelType = imageCopy.PixelType };
            funcConvert.Execute(imageIn, imageCopy);
            var func = new Canny2dFunction
            {
                Sigma = sigma,
                Threshold = threshold,
                ImageTmpFloat0 = imageTmpFloat0,
                ImageTmpFloat1 = imageTmpFloat1
            };
            func.Execute(imageCopy, imageOut);
            TempImages.PutImage(imageCopy);
            TempImages.PutImage(imageTmpFloat0);
            TempImages.PutImage(imageTmpFloat1);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// marr function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="sigma">sigma of filter</param>
        /// <param name="contourMode">contour mode</param>
        /// <returns>image</returns>
        public Image2d Marr(Image2d imageIn, Image2d imageOut, double sigma, MarrContourModes contourMode)
        {
            BeginFunction("Marr");
            // Marr uses the same float copy and two scratch images as Valleys and Canny.
            var imageCopy = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat0 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var imageTmpFloat1 = TempImages.GetImage(imageIn, PixelType.Gray32Float);
            var funcConvert = new ChangePixelType2d { PixelType = imageCopy.PixelType };
            funcConvert.Execute(imageIn, imageCopy);
            // Contour mode is mapped with Edges as the fallback for any value not listed.
            var func = new Marr2dFunction
            {
                Sigma = sigma,
                ContourMode = GetContourMode(contourMode),
                ImageTmpFloat0 = imageTmpFloat0,
                ImageTmpFloat1 = imageTmpFloat1
            };
            func.Execute(imageCopy, imageOut);
            TempImages.PutImage(imageCopy);
            TempImages.PutImage(imageTmpFloat0);
            TempImages.PutImage(imageTmpFloat1);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value of thresholding calculated by otsu algorithm.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="createBinary">createBinary</param>
        /// <param name="invertResult">invertResult</param>
        /// <param name="method">thresholding method</param>
        /// <returns>image</returns>
        public Image2d ThresholdAutomatic(Image2d imageIn, Image2d imageOut, bool createBinary, bool invertResult,
            Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod method)
        {
            BeginFunction("ThresholdAutomatic");
            // The method is mapped to ThresholdingMethod with Otsu as the fallback; the threshold
            // is computed inside the primitive from the image.
            var func = new ThresholdAutomatic2d
            {
                CreateBinary = createBinary,
                InvertResult = invertResult,
                Method = GetThresholdingMethod(method)
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value of thresholding calculated by otsu algorithm.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="createBinary">createBinary</param>
        /// <param name="invertResult">invertResult</param>
        /// <returns>image</returns>
        public Image2d ThresholdAutomatic(Image2d imageIn, Image2d imageOut, bool createBinary, bool invertResult)
        {
            // The default automatic method is Otsu.
            return ThresholdAutomatic(imageIn, imageOut, createBinary, invertResult,
                Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.Otsu);
        }

        /// <summary>
        /// thresholds an image and stores the result in an output image according
        /// to the value of thresholding calculated by dynamic algorithm.
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">filter kernel size</param>
        /// <param name="threshold">threshold value</param>
        /// <param name="createBinary">createBinary</param>
        /// <param name="invertResult">invertResult</param>
        /// <returns>image</returns>
        public Image2d ThresholdDynamic(Image2d imageIn, Image2d imageOut, int kernelSize, double threshold, bool createBinary, bool invertResult)
        {
            BeginFunction("ThresholdDynamic");
            var copyRequired = false;
            Image2d imageCopy = null;
            // When the images differ and the input is not 8-bit, imageOut itself becomes the
            // scratch image ImageTmpFloat0 and no pooled image is taken. For 8-bit input, or when
            // input and output are the same image, a pooled image shaped like imageIn is taken
            // instead.
            if (imageIn != imageOut)
            {
                if (imageIn.PixelType != PixelType.Gray8)
                    imageCopy = imageOut;
                else
                    copyRequired = true;
            }
            else
                copyRequired = true;

            if (copyRequired)
                imageCopy = TempImages.GetImage(imageIn);

            var func = new ThresholdDynamic2d
            {
                KernelSize = kernelSize,
                Threshold = threshold,
                CreateBinary = createBinary,
                InvertResult = invertResult,
                ImageTmpFloat0 = imageCopy
            };
            // When the images differ, the primitive writes imageOut directly. Otherwise it writes
            // a pooled image that is then copied into imageOut, so the input is not overwritten
            // while it is still being read.
            if (imageIn != imageOut)
                func.Execute(imageIn, imageOut);
            else
            {
                var imageTmp = TempImages.GetImage(imageIn);
                func.Execute(imageIn, imageTmp);
                Copy2d.Execute(imageTmp.Data, imageOut.Data);
                TempImages.PutImage(imageTmp);
            }
            // Only a pooled scratch image is returned; when imageOut was used as scratch it stays
            // with the caller.
            if (copyRequired)
                TempImages.PutImage(imageCopy);
            return EndFunction(imageOut);
        }


        public Image2d PixelTransform(Image2d imageIn1, Image2d imageOut1, int[] lut)
        {
            // Each pixel value is used as an index into lut, so lut needs an entry for every value
            // the input can hold: 256 for an 8-bit image. A larger value throws
            // IndexOutOfRangeException from the lambda.
            Func<int, int> func = value => lut[value];
            PixelTransform(imageIn1, imageOut1, func);
            return EndFunction(imageOut1);
        }

        public Image2d PixelTransform(Image2d imageIn1, Image2d imageOut1, float[] lut)
        {
            // Float table form: pixel values index the array in the same way, and the float
            // results are handed to the float PixelTransform overload.
            Func<int, float> func = value => lut[value];
            PixelTransform(imageIn1, imageOut1, func);
            return EndFunction(imageOut1);
        }

        public Image2d PixelTransform(Image2d imageIn1, int[] lut)
        {
            // In-place table lookup; the table is indexed by the old value of each pixel.
            Func<int, int> func = value => lut[value];
            PixelTransform(imageIn1, func);
            return EndFunction(imageIn1);
        }

        public Image2d PixelTransform(Image2d imageIn)
        {
            return GradientMax(imageIn, imageIn, NormalizeModes.Clip);
        }
        #endregion

        #region Intrinsic Functions

        /// <summary>
        /// Same pixel types: the images are checked and the raw data is copied with Copy2d.
        /// Different types: PixelConverter.CopyPixels converts while copying, with the full input
        /// extent as the region for both buffers and Int32Rect.Empty in the remaining rect slots.
        /// CheckImages is not called on that branch.
        /// </summary>
        static void Copy1(Image2d imageIn, Image2d imageOut)
        {
            if (imageIn.PixelType == imageOut.PixelType)
            {
                CheckImages(imageIn, imageOut);
                Copy2d.Execute(imageIn.Data, imageOut.Data);
            }
            else
            {
                var sourceRect = Int32Rect.Empty;
                var destRect = new Int32Rect(0, 0, imageIn.Width, imageIn.Height);
                // Access on both images is held only for the converter call and released in
                // finally.
                imageIn.BeginAccess();
                imageOut.BeginAccess();
                try
                {
                    PixelConverter.CopyPixels(imageIn.GetDataBuffer(), imageIn.Data.GetStride(), destRect, imageIn.PixelType, sourceRect,
                        imageOut.GetDataBuffer(), imageOut.Data.GetStride(), destRect, imageOut.PixelType, sourceRect, null);
                }
                finally
                {
                    imageIn.EndAccess();
                    imageOut.EndAccess();
                }
            }
        }

        static void Copy1(Image2d imageIn, Image2d imageOut, Int32Rect sourceRect)
        {
            // This copy always goes through PixelConverter: sourceRect selects the part of imageIn
            // that is read, the destination rectangle covers all of imageOut, and Int32Rect.Empty
            // fills the two mapping slots.
            var mapping = Int32Rect.Empty;
            var destRect = new Int32Rect(0, 0, imageOut.Width, imageOut.Height);
            imageIn.BeginAccess();
            imageOut.BeginAccess();
            try
            {
                PixelConverter.CopyPixels(imageIn.GetDataBuffer(), imageIn.Data.GetStride(), sourceRect, imageIn.PixelType, mapping,
                    imageOut.GetDataBuffer(), imageOut.Data.GetStride(), destRect, imageOut.PixelType, mapping, null);
            }
            finally
            {
                imageIn.EndAccess();
                imageOut.EndAccess();
            }
        }

        /// <summary>
        /// Collects the leading non-null images in order and stops at the first null, so (a, b,
        /// null, d) gives [a, b] and a null first argument gives an empty array. Called with no
        /// arguments, it gives the empty input array that Generate uses.
        /// </summary>
        static Image2d[] GetImageArray(Image2d image1 = null, Image2d image2 = null, Image2d image3 = null, Image2d image4 = null)
        {
            var result = new List<Image2d>();
            if (image1 != null)
            {
                result.Add(image1);
                if (image2 != null)
                {
                    result.Add(image2);
                    if (image3 != null)
                    {
                        result.Add(image3);
                        if (image4 != null)
                            result.Add(image4);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Maps the public NormalizeModes to the primitive's NormalizeMode; Clip and any value not
        /// listed become CLIP.
        /// </summary>
        static NormalizeMode GetNormalizeMode(NormalizeModes normalization)
        {
            switch (normalization)
            {
                case NormalizeModes.Wrap:
                    return NormalizeMode.Wrap;
                case NormalizeModes.ShiftClip:
                    return NormalizeMode.ShiftClip;
                case NormalizeModes.Absolute:
                    return NormalizeMode.Absolute;
                case NormalizeModes.Auto:
                    return NormalizeMode.Auto;
                case NormalizeModes.Clip:
                default:
                    return NormalizeMode.Clip;
            }
        }

        /// <summary>
        /// Maps the public structure element type to StructureElement; Horizontal and any value not
        /// listed both give Horizontal.
        /// </summary>
        static StructureElement GetStructureElement(StructureElementTypes structureElement)
        {
            switch (structureElement)
            {
                case StructureElementTypes.Diagonal45:
                    return StructureElement.Diagonal45;
                case StructureElementTypes.Vertical:
                    return StructureElement.Vertical;
                case StructureElementTypes.Diagonal135:
                    return StructureElement.Diagonal135;
                case StructureElementTypes.Cross:
                    return StructureElement.Cross;
                case StructureElementTypes.Square:
                    return StructureElement.Square;
                case StructureElementTypes.Octagon:
                    return StructureElement.Octagon;
                case StructureElementTypes.Horizontal:
				default:
					return StructureElement.Horizontal;
            }
        }

        /// <summary>
        /// Levialdi maps straight across; Arcelli and anything else give Arcelli.
        /// </summary>
        static ThinningElement GetThinningElement(ThinningTypes thinningElements)
        {
            switch (thinningElements)
            {
                case ThinningTypes.Levialdi:
                    return ThinningElement.Levialdi;
                case ThinningTypes.Arcelli:
                default:
                    return ThinningElement.Arcelli;
            }
        }

        /// <summary>
        /// SmoothOrder1 and SmoothOrder2 map straight across; LaplaceOfGauss and any other value
        /// give LaplaceOfGauss.
        /// </summary>
        static IirFilterType GetFilterType(IirFilterTypes filterType)
        {
            switch (filterType)
            {
                case IirFilterTypes.SmoothOrder1:
                    return IirFilterType.SmoothOrder1;
                case IirFilterTypes.SmoothOrder2:
                    return IirFilterType.SmoothOrder2;
                case IirFilterTypes.LaplaceOfGauss:
                default:
                    return IirFilterType.LaplaceOfGauss;
            }
        }

        /// <summary>
        /// Regions maps straight across; Edges and any other value give Edges.
        /// </summary>
        static ContourMode GetContourMode(MarrContourModes contourMode)
        {
            switch (contourMode)
            {
                case MarrContourModes.Regions:
                    return ContourMode.Regions;
                case MarrContourModes.Edges:
                default:
                    return ContourMode.Edges;
            }
        }

        /// <summary>
        /// Four named methods map straight across; Otsu and any value not listed give Otsu.
        /// </summary>
        internal static ThresholdingMethod GetThresholdingMethod(Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod thresholdingMethod)
        {
            switch (thresholdingMethod)
            {
                case Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.MaximumPeak:
                    return ThresholdingMethod.MaximumPeak;
                case Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.IsoData:
                    return ThresholdingMethod.IsoData;
                case Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.TriangleThreshold:
                    return ThresholdingMethod.TriangleThreshold;
                case Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.ThreeSigmaThreshold:
                    return ThresholdingMethod.ThreeSigmaThreshold;
                case Zenlelio.Micro.Analyzing.Parameters.AutomaticThresholdMethod.Otsu:
                default:
                    return ThresholdingMethod.Otsu;
            }
        }

        /// <summary>
        /// Constant multiplication shared by the public Multiply overloads: the images are checked,
        /// then MonadicArithmetic2d runs in Multiplication mode with value as Operand.
        /// </summary>
        Image2d Multiply(Image2d imageIn, Image2d imageOut, double value, NormalizeModes normalization)
        {
            BeginFunction("Multiply");
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = MonadicArithmeticMode.Multiplication,
                Operand = value
            };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        Image2d Divide(Image2d imageIn, Image2d imageOut, double value, NormalizeModes normalization)
        {
            // Division by a constant is carried out as multiplication by its reciprocal, so a
            // value of 8 gives an Operand of 0.125.
            BeginFunction("Divide");
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d();
            func.Operation = MonadicArithmeticMode.Multiplication;
            // An exact zero returns imageOut untouched, before any primitive runs, instead of
            // computing 1.0 / 0.0, which in double arithmetic is infinity.
            if (value == 0.0)//no divide by zero exception
                return imageOut;
            func.Operand = 1.0 / value;
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        Image2d PixelTransformCore(Image2d imageIn, Image2d imageOut, MonadicArithmeticMode mode)
        {
            // Shared body for the operand-free monadic functions; the BeginFunction name is
            // PixelTransformCore whichever public function called it.
            BeginFunction("PixelTransformCore");
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
            {
                Operation = mode
            };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        Image2d Add(Image2d imageIn, Image2d imageOut, double value, NormalizeModes normalization)
        {
            // Shared body for constant addition: the images are checked, then Addition mode runs
            // with the value as Operand.
            BeginFunction("Add");
            CheckImages(imageIn, imageOut);
            var func = new MonadicArithmetic2d
                           {
                               Operation = MonadicArithmeticMode.Addition,
                               Operand = value
                           };

            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        Image2d Subtract(Image2d imageIn, Image2d imageOut, double value, NormalizeModes normalization)
        {
            BeginFunction("Subtract");
            CheckImages(imageIn, imageOut);
            // Subtraction reuses Addition with the value negated, so subtracting 2.5 adds -2.5.
            var func = new MonadicArithmetic2d
                           {
                               Operation = MonadicArithmeticMode.Addition,
                               Operand = -value
                           };
            func.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }

        Image2d DyadicArithmetic(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, NormalizeModes normalization, DyadicArithmeticMode mode, string funcName)
        {
            BeginFunction(funcName);
            CheckImages(imageIn1, imageIn2, imageOut);
            var func = new DyadicArithmetic2d();
            // ArithFactor and ArithFactor2 at 1 and ArithOffset at 0 request no scaling or shift.
            // ValidBitsInput1 and ValidBitsInput2 carry the bits per pixel of each input's type.
            func.ArithFactor = 1.0f;
            func.ArithFactor2 = 1.0f;
            func.ArithOffset = 0;
            func.ValidBitsInput1 = PixelHelper.GetBitsPerPixel(imageIn1.PixelType);
            func.ValidBitsInput2 = PixelHelper.GetBitsPerPixel(imageIn2.PixelType);
            func.Operation = mode;
            func.Normalization = GetNormalizeMode(normalization);
            func.Execute(imageIn1, imageIn2, imageOut);
            // For Auto normalization the operation runs twice: once with the mapped AUTO mode,
            // then again with the mode forced to the raw value -1. Each run writes imageOut.
            if (normalization == NormalizeModes.Auto)
            {
                func.Normalization = unchecked((NormalizeMode)(-1));
                func.Execute(imageIn1, imageIn2, imageOut);
            }
            return EndFunction(imageOut);
        }

        Image2d Thinning(Image2d imageIn, Image2d imageOut, ThinningTypes thinningElement, bool prune, bool converge, int count)
        {
            // Shared thinning body: the input is copied from the pool, the thinning element is
            // mapped with Arcelli as fallback, and count, prune and converge are passed through
            // with a single-tile context.
            BeginFunction("Thinning");
            var imageCopy = TempImages.GetImageCopy(imageIn);
            var func = new Thinning2d
            {
                ThinningElement = GetThinningElement(thinningElement),
                Count = count,
                Prune = prune,
                Converge = converge,
                TileContext = new TileContext(new Image2dTile(0, 0, 0, 0, 0, 0, 1, 1))
            };

            func.Execute(imageCopy, imageOut);
            return EndFunction(imageOut);
        }

        Image2d Exoskeleton(Image2d imageIn, Image2d imageOut, int count, bool converge)
        {
            // Shared exoskeleton body, built the same way as thinning on a pooled copy of the
            // input.
            BeginFunction("Exoskeleton");
            var imageCopy = TempImages.GetImageCopy(imageIn);
            var func = new Exoskeleton2d
            {
                Converge = converge,
                Count = count,
                TileContext = new TileContext(new Image2dTile(0, 0, 0, 0, 0, 0, 1, 1))
            };
            func.Execute(imageCopy, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Joins three planes (red, green, blue) into one colour image of the matching colour type
        /// from the image pool; with a missing second or third plane the first image is the input
        /// as it is.
        /// </summary>
        Image2d Convert2Color(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3)
        {
            if (imageIn2 == null || imageIn3 == null)
            {
                return imageIn1;
            }

            PixelType colorType = imageIn1.PixelType == PixelType.Gray16 ? PixelType.Bgr48
                : imageIn1.PixelType == PixelType.Gray32Float ? PixelType.Bgr96Float : PixelType.Bgr24;
            var image = TempImages.GetImage(imageIn1, colorType);
            using (new ImageDataLock(imageIn1, imageIn2, imageIn3, image))
            {
                Image2dData[] planes = { imageIn3.Data, imageIn2.Data, imageIn1.Data };
                Image2dData color = image.Data;
                for (int y = 0; y < color.Height; y++)
                {
                    for (int x = 0; x < color.Width; x++)
                    {
                        for (int c = 0; c < 3; c++)
                        {
                            Image2dDataPixels.Set(color, x, y, c, Image2dDataPixels.Get(planes[c], x, y, 0));
                        }
                    }
                }
            }

            return image;
        }

        Image2d MorphologyBasics2d(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count, string op, bool binary)
        {
            // Shared body for the binary and grey morphology wrappers. The images are checked and
            // the primitive reads a pooled copy of imageIn. The operation is named by the op
            // string, which is not validated in this method.
            BeginFunction("MorphologyBasics2d");
            CheckImages(imageIn, imageOut);
            var imageCopy = TempImages.GetImageCopy(imageIn);
            var func = new TmMorphologyBasics2d
            {
                Binary = binary,
                Operation = op,
                TileContext = new TileContext(new Image2dTile(0, 0, 0, 0, 0, 0, 1, 1)),
                StructureElement = GetStructureElement(structureElement),
                Count = count
            };
            func.Execute(imageCopy, imageOut);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Runs a primitive with one input and one output count times, feeding each result into the
        /// next pass, and leaves the final result in imageOut.
        /// </summary>
        Image2d Iterate(ImageProcessingPrimitive2d1In1Out func, Image2d imageIn, Image2d imageOut, int count)
        {
            CheckImages(imageIn, imageOut);
            // One pooled image shaped like imageOut serves as the second buffer for the
            // alternating passes, and it is returned at the end on every path.
            var imageCopy = TempImages.GetImage(imageOut);

            // The count is clamped to 1..50, so 0 or a negative count gives one pass and 120 gives
            // 50.
            count = Math.Min(count, 50);
            count = Math.Max(count, 1);

            if (imageIn != imageOut)
            {
                // Distinct images with one pass: the primitive writes imageOut directly and the
                // pooled buffer is not touched.
                if (count == 1)
                    func.Execute(imageIn, imageOut);
                else
                {
                    // The first pass goes into the buffer; each later pass reads the previous
                    // result and writes the other image, then the roles swap. With count 3: input
                    // to buffer, buffer to output, output to buffer, then the odd count copies the
                    // buffer into imageOut. With count 2 the last pass already lands in imageOut.
                    func.Execute(imageIn, imageCopy);
                    var imageStage1 = imageCopy;
                    var imageStage2 = imageOut;

                    for (var i = 1; i < count; i++)
                    {
                        func.Execute(imageStage1, imageStage2);
                        Common.Swap(ref imageStage1, ref imageStage2);
                    }

                    // After the loop imageStage1 holds the newest result. An odd count means that
                    // result is in the pooled buffer, so it is copied into imageStage2, which is
                    // then imageOut.
                    if ((count % 2) != 0)
                        Copy2d.Execute(imageStage1.Data, imageStage2.Data);
                }
            }
            else
            {
                if (count == 1)
                {
                    // Same image in and out with one pass: the primitive writes the buffer and the
                    // buffer is copied back, so no single call both reads and writes the same
                    // image.
                    func.Execute(imageIn, imageCopy);
                    Copy2d.Execute(imageCopy.Data, imageOut.Data);
                }
                else
                {
                    // In-place alternation starts from the image itself. With count 2 it goes
                    // image to buffer, then buffer to image, so the result is already in place.
                    // With count 3 a third pass writes the buffer, and the odd count copies it
                    // back into imageOut.
                    var imageStage1 = imageIn;
                    var imageStage2 = imageCopy;

                    for (var i = 0; i < count; i++)
                    {
                        func.Execute(imageStage1, imageStage2);
                        Common.Swap(ref imageStage1, ref imageStage2);
                    }
                    if ((count % 2) != 0)
                        Copy2d.Execute(imageCopy.Data, imageOut.Data);
                }
            }
            TempImages.PutImage(imageCopy);
            return imageOut;
        }

        /// <summary>
        /// Binds the leading non-null inputs and outputs, stopping at the first null in each list,
        /// then initializes the expression processor and runs it over the whole image.
        /// </summary>
        void Combine(Image2d imageIn1, Image2d imageIn2, Image2d imageIn3, Image2d imageIn4,
            Image2d imageOut1, Image2d imageOut2, Image2d imageOut3, IExpressionProcessorIp procExpressionI)
        {
            var imageInAll = new List<Image2d>();
            var imageOutAll = new List<Image2d>();
            if (imageIn1 != null)
            {
                imageInAll.Add(imageIn1);
                if (imageIn2 != null)
                {
                    imageInAll.Add(imageIn2);
                    if (imageIn3 != null)
                    {
                        imageInAll.Add(imageIn3);
                        if (imageIn4 != null)
                            imageInAll.Add(imageIn4);
                    }
                }
            }
            if (imageOut1 != null)
            {
                imageOutAll.Add(imageOut1);
                if (imageOut2 != null)
                {
                    imageOutAll.Add(imageOut2);
                    if (imageOut3 != null)
                        imageOutAll.Add(imageOut3);
                }
            }

            // The working size comes from imageIn1, or from imageOut1 when there is no first
            // input. A 512 by 256 image gives a calculation rectangle at 0,0 of 512 by 256.
            var sizeImage = imageIn1 ?? imageOut1;
            // If Initialize reports failure, the method returns without calling Calculate; the
            // calling method still goes on to its EndFunction.
            if (!procExpressionI.Initialize(imageInAll.ToArray(), imageOutAll.ToArray(), sizeImage.Width, sizeImage.Height))
                return;
            // The whole frame is processed in one call, with the two trailing zeros passed as
            // given.
            procExpressionI.Calculate(new Int32Rect(0, 0, sizeImage.Width, sizeImage.Height), 0, 0);
        }
        #endregion

        #region IPP functions
        /// <summary>
        /// clear function
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <returns>image</returns>
        public Image2d ClearIpp(Image2d image)
        {
            BeginFunction("ClearIpp");
            // ClearIpp passes 0.0 to Fill2dIpp; unlike Clear, there is no int cast on the way in.
            Fill2dIpp.Execute(image, 0.0);
            return EndFunction(image);
        }

        /// <summary>
        /// set IPP functions
        /// </summary>
        /// <param name="image">image to clear</param>
        /// <param name="value">value to fill</param>
        /// <returns>image</returns>
        public Image2d FillIpp(Image2d image, double value)
        {
            BeginFunction("FillIpp");
            // The double goes to Fill2dIpp without the truncation that Fill applies, so how a
            // value like 12.9 is stored is left to the helper.
            Fill2dIpp.Execute(image, value);
            return EndFunction(image);
        }
        /// <summary>
		/// set IPP functions
		/// </summary>
		/// <param name="image">image to clear</param>
		/// <param name="value">value to fill</param>
		/// <returns>image</returns>
		public Image2d FillIpp(Image2d image, double value1, double value2, double value3)
		{
			BeginFunction("FillIpp");
			// The three values go to Fill2dIpp unchanged, in the order given.
			Fill2dIpp.Execute(image, value1, value2, value3);
			return EndFunction(image);
		}

        /// <summary>
        /// copy Ipp function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d CopyIpp(Image2d imageIn, Image2d imageOut)
        {
            BeginFunction("CopyIpp");
            // Copy2dIpp is called with no CheckImages and without the type-converting branch of
            // Copy1.
            Copy2dIpp.Execute(imageIn, imageOut);
            return EndFunction(imageOut);
        }
        #endregion
        #region IPPI arithmetic functions
        /// <summary>
        /// add two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, int rightShift)
        {
            BeginFunction("AddIpp");
            // Two-image IPP addition checks all three images and passes rightShift on to
            // Arithmetic2dIpp; the short overloads use 0.
            CheckImages(imageIn1, imageIn2, imageOut);
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, rightShift, Arithmetic2dIppMode.Add);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// add const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn1, double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("AddIpp");
            // Image-with-constant form: ArithmeticConstant2dIpp gets imageIn1, the value, imageOut
            // and rightShift in Add mode, after the two images are checked.
            CheckImages(imageIn1, imageOut);
            ArithmeticConstant2dIpp.Execute(imageIn1, value, imageOut, rightShift, ArithmeticConstant2dIppMode.Add);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// add const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("AddIpp");
            // Form with two images and no third: the ArithmeticInplace2dIpp helper gets imageIn1
            // as operand and imageOut as the image it writes, in Add mode.
            CheckImages(imageIn1, imageOut);
            ArithmeticInplace2dIpp.Execute(imageIn1, imageOut, rightShift, ArithmeticInplace2dIppMode.Add);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// add const to images
        /// </summary>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d AddIpp(double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("AddIpp");
            // Constant applied to imageOut alone through the in-place constant helper; there is no
            // image check since only one image is involved.
            ArithmeticConstantInplace2dIpp.Execute(imageOut, value, rightShift, ArithmeticConstantInplace2dIppMode.Add);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// add two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return AddIpp(imageIn1, imageIn2, imageOut, 0);
        }

        /// <summary>
        /// add const to images function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn, double value, Image2d imageOut)
        {
            // Constant form with rightShift 0.
            return AddIpp(imageIn, value, imageOut, 0);
        }

        /// <summary>
        /// add self image function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d AddIpp(Image2d imageIn, Image2d imageAccu)
        {
            // Form writing into imageAccu, with rightShift 0.
            return AddIpp(imageIn, imageAccu, 0);
        }

        /// <summary>
        /// add self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d AddIpp(double value, Image2d imageAccu)
        {
            // Constant into imageAccu with rightShift 0.
            return AddIpp(value, imageAccu, 0);
        }

        /// <summary>
        /// sub two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, int rightShift)
        {
            BeginFunction("SubtractIpp");
            // IPP subtraction checks all three images and runs Arithmetic2dIpp in Sub mode; the
            // order of the operands is decided by that helper.
            CheckImages(imageIn1, imageIn2, imageOut);
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, rightShift, Arithmetic2dIppMode.Sub);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sub const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn1, double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("SubtractIpp");
            // Image minus constant through ArithmeticConstant2dIpp in Sub mode, after the two
            // images are checked.
            CheckImages(imageIn1, imageOut);
            ArithmeticConstant2dIpp.Execute(imageIn1, value, imageOut, rightShift, ArithmeticConstant2dIppMode.Sub);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sub const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("SubtractIpp");
            // Two-image subtraction through ArithmeticInplace2dIpp, writing imageOut.
            CheckImages(imageIn1, imageOut);
            ArithmeticInplace2dIpp.Execute(imageIn1, imageOut, rightShift, ArithmeticInplace2dIppMode.Sub);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sub const to images
        /// </summary>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("SubtractIpp");
            // Constant subtraction on imageOut alone, with no image check.
            ArithmeticConstantInplace2dIpp.Execute(imageOut, value, rightShift, ArithmeticConstantInplace2dIppMode.Sub);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sub two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return SubtractIpp(imageIn1, imageIn2, imageOut, 0);
        }

        /// <summary>
        /// sub const to images function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn, double value, Image2d imageOut)
        {
            // Constant form with rightShift 0.
            return SubtractIpp(imageIn, value, imageOut, 0);
        }

        /// <summary>
        /// sub self image function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(Image2d imageIn, Image2d imageAccu)
        {
            // Form writing into imageAccu, with rightShift 0.
            return SubtractIpp(imageIn, imageAccu, 0);
        }

        /// <summary>
        /// sub self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d SubtractIpp(double value, Image2d imageAccu)
        {
            // Constant into imageAccu with rightShift 0.
            return SubtractIpp(value, imageAccu, 0);
        }

        /// <summary>
        /// multiply two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, int rightShift)
        {
            BeginFunction("MultiplyIpp");
            // IPP multiplication of two images in Mul mode, after all three are checked;
            // rightShift is passed through to the helper.
            CheckImages(imageIn1, imageIn2, imageOut);
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, rightShift, Arithmetic2dIppMode.Mul);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// multiply const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn1, double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("MultiplyIpp");
            // Image times constant through ArithmeticConstant2dIpp in Mul mode.
            CheckImages(imageIn1, imageOut);
            ArithmeticConstant2dIpp.Execute(imageIn1, value, imageOut, rightShift, ArithmeticConstant2dIppMode.Mul);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// multiply const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("MultiplyIpp");
            // Two-image multiplication through the in-place helper, writing imageOut.
            CheckImages(imageIn1, imageOut);
            ArithmeticInplace2dIpp.Execute(imageIn1, imageOut, rightShift, ArithmeticInplace2dIppMode.Mul);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// multiply const to images
        /// </summary>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("MultiplyIpp");
            // Constant multiplication on imageOut alone.
            ArithmeticConstantInplace2dIpp.Execute(imageOut, value, rightShift, ArithmeticConstantInplace2dIppMode.Mul);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// multiply two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return MultiplyIpp(imageIn1, imageIn2, imageOut, 0);
        }

        /// <summary>
        /// multiply const to images function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn, double value, Image2d imageOut)
        {
            // Constant form with rightShift 0.
            return MultiplyIpp(imageIn, value, imageOut, 0);
        }

        /// <summary>
        /// multiply self image function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(Image2d imageIn, Image2d imageAccu)
        {
            // Form writing into imageAccu, with rightShift 0.
            return MultiplyIpp(imageIn, imageAccu, 0);
        }

        /// <summary>
        /// multiply self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d MultiplyIpp(double value, Image2d imageAccu)
        {
            // Constant into imageAccu with rightShift 0.
            return MultiplyIpp(value, imageAccu, 0);
        }

        /// <summary>
        /// divide two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut, int rightShift)
        {
            BeginFunction("DivideIpp");
            // IPP division of two images in Div mode; this method makes no zero check, unlike the
            // managed constant Divide.
            CheckImages(imageIn1, imageIn2, imageOut);
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, rightShift, Arithmetic2dIppMode.Div);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// divide const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn1, double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("DivideIpp");
            // Image divided by constant through the IPP constant helper; a value of 0 is passed on
            // as it is, without the early return used by the managed Divide.
            CheckImages(imageIn1, imageOut);
            ArithmeticConstant2dIpp.Execute(imageIn1, value, imageOut, rightShift, ArithmeticConstant2dIppMode.Div);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// divide const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("DivideIpp");
            // Two-image division through the in-place helper, writing imageOut.
            CheckImages(imageIn1, imageOut);
            ArithmeticInplace2dIpp.Execute(imageIn1, imageOut, rightShift, ArithmeticInplace2dIppMode.Div);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// divide const to images
        /// </summary>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(double value, Image2d imageOut, int rightShift)
        {
            BeginFunction("DivideIpp");
            // Constant division on imageOut alone, with no image check.
            ArithmeticConstantInplace2dIpp.Execute(imageOut, value, rightShift, ArithmeticConstantInplace2dIppMode.Div);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// divide two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return DivideIpp(imageIn1, imageIn2, imageOut, 0);
        }

        /// <summary>
        /// divide const to images function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn, double value, Image2d imageOut)
        {
            // Constant form with rightShift 0.
            return DivideIpp(imageIn, value, imageOut, 0);
        }

        /// <summary>
        /// divide self image function
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(Image2d imageIn, Image2d imageAccu)
        {
            // Form writing into imageAccu, with rightShift 0.
            return DivideIpp(imageIn, imageAccu, 0);
        }

        /// <summary>
        /// divide self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageAccu">output image</param>
        /// <returns>image</returns>
        public Image2d DivideIpp(double value, Image2d imageAccu)
        {
            // Constant into imageAccu with rightShift 0.
            return DivideIpp(value, imageAccu, 0);
        }

        /// <summary>
        /// and two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AndIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("AndIpp");
            // IPP logical And of two images, after all three are checked; the logical helpers take
            // no rightShift.
            CheckImages(imageIn1, imageIn2, imageOut);
            Logical2dIpp.Execute(imageIn1, imageIn2, imageOut, Logical2dIppMode.And);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// and const to images function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AndIpp(Image2d imageIn1, double value, Image2d imageOut)
        {
            BeginFunction("AndIpp");
            // And with a constant: value stays a double on its way to LogicalConstant2dIpp.
            CheckImages(imageIn1, imageOut);
            LogicalConstant2dIpp.Execute(imageIn1, value, imageOut, LogicalConstant2dIppMode.And);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// and self image function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AndIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("AndIpp");
            // Two-image And through the in-place logical helper, writing imageOut.
            CheckImages(imageIn1, imageOut);
            LogicalInplace2dIpp.Execute(imageIn1, imageOut, LogicalInplace2dIppMode.And);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// and self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AndIpp(int value, Image2d imageOut)
        {
            BeginFunction("AndIpp");
            // Here the constant is an int and goes to the in-place constant helper, with no image
            // check.
            LogicalConstantInplace2dIpp.Execute(imageOut, value, LogicalConstantInplace2dIppMode.And);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// or two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d OrIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("OrIpp");
            // IPP Or of two images in the same pattern as AndIpp.
            CheckImages(imageIn1, imageIn2, imageOut);
            Logical2dIpp.Execute(imageIn1, imageIn2, imageOut, Logical2dIppMode.Or);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// or const to images function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d OrIpp(Image2d imageIn1, double value, Image2d imageOut)
        {
            BeginFunction("OrIpp");
            // Or with a double constant through LogicalConstant2dIpp.
            CheckImages(imageIn1, imageOut);
            LogicalConstant2dIpp.Execute(imageIn1, value, imageOut, LogicalConstant2dIppMode.Or);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// or self image function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d OrIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("OrIpp");
            // Two-image Or through the in-place logical helper.
            CheckImages(imageIn1, imageOut);
            LogicalInplace2dIpp.Execute(imageIn1, imageOut, LogicalInplace2dIppMode.Or);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// or self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d OrIpp(int value, Image2d imageOut)
        {
            BeginFunction("OrIpp");
            // In-place Or with an int constant.
            LogicalConstantInplace2dIpp.Execute(imageOut, value, LogicalConstantInplace2dIppMode.Or);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// xor two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d XorIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("XorIpp");
            // IPP Xor of two images in the same pattern.
            CheckImages(imageIn1, imageIn2, imageOut);
            Logical2dIpp.Execute(imageIn1, imageIn2, imageOut, Logical2dIppMode.Xor);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// xor const to images function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d XorIpp(Image2d imageIn1, double value, Image2d imageOut)
        {
            BeginFunction("XorIpp");
            // Xor with a double constant.
            CheckImages(imageIn1, imageOut);
            LogicalConstant2dIpp.Execute(imageIn1, value, imageOut, LogicalConstant2dIppMode.Xor);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// xor self image function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d XorIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("XorIpp");
            // Two-image Xor through the in-place logical helper.
            CheckImages(imageIn1, imageOut);
            LogicalInplace2dIpp.Execute(imageIn1, imageOut, LogicalInplace2dIppMode.Xor);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// xor self constance function
        /// </summary>
        /// <param name="value">constance</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d XorIpp(int value, Image2d imageOut)
        {
            BeginFunction("XorIpp");
            // In-place Xor with an int constant.
            LogicalConstantInplace2dIpp.Execute(imageOut, value, LogicalConstantInplace2dIppMode.Xor);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// abs compute image function
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AbsIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("AbsIpp");
            // Absolute value through Functional2dIpp with a fixed shift of 0, after the images are
            // checked.
            CheckImages(imageIn1, imageOut);
            Functional2dIpp.Execute(imageIn1, imageOut, 0, Functional2dIppMode.Abs);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// abs self image function
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AbsIpp(Image2d imageOut)
        {
            BeginFunction("AbsIpp");
            // In-place absolute value with shift 0 and no image check.
            FunctionalInplace2dIpp.Execute(imageOut, 0, FunctionalInplace2dIppMode.Abs);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sqrt compute image function with const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SqrtIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("SqrtIpp");
            // Square root through Functional2dIpp, with rightShift passed through.
            CheckImages(imageIn1, imageOut);
            Functional2dIpp.Execute(imageIn1, imageOut, rightShift, Functional2dIppMode.Sqrt);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sqrt compute self image function with const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SqrtIpp(Image2d imageOut, int rightShift)
        {
            BeginFunction("SqrtIpp");
            // In-place square root with rightShift.
            FunctionalInplace2dIpp.Execute(imageOut, rightShift, FunctionalInplace2dIppMode.Sqrt);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// sqrt compute image function with rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SqrtIpp(Image2d imageIn1, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return SqrtIpp(imageIn1, imageOut, 0);
        }

        /// <summary>
        /// sqrt compute self image function with rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SqrtIpp(Image2d imageOut)
        {
            // In-place square root with rightShift 0.
            return SqrtIpp(imageOut, 0);
        }

        /// <summary>
        /// square compute image function with const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SqrIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("SqrIpp");
            // Square through Functional2dIpp, with rightShift passed through; note the IPP name is
            // SqrIpp, while SqrtIpp above is the root.
            CheckImages(imageIn1, imageOut);
            Functional2dIpp.Execute(imageIn1, imageOut, rightShift, Functional2dIppMode.Sqr);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// square compute self image function with const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d SqrIpp(Image2d imageOut, int rightShift)
        {
            BeginFunction("SqrIpp");
            // In-place square with rightShift.
            FunctionalInplace2dIpp.Execute(imageOut, rightShift, FunctionalInplace2dIppMode.Sqr);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// square compute image function with rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SqrIpp(Image2d imageIn1, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return SqrIpp(imageIn1, imageOut, 0);
        }

        /// <summary>
        /// square compute self image function with rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SqrIpp(Image2d imageOut)
        {
            // In-place square with rightShift 0.
            return SqrIpp(imageOut, 0);
        }

        /// <summary>
        /// ln compute image function with const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d LogIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("LogIpp");
            // The IPP mode is Ln, the natural logarithm, whereas the managed Logarithm function
            // above is base 10.
            CheckImages(imageIn1, imageOut);
            Functional2dIpp.Execute(imageIn1, imageOut, rightShift, Functional2dIppMode.Ln);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// ln compute self image function with const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d LogIpp(Image2d imageOut, int rightShift)
        {
            BeginFunction("LogIpp");
            // In-place natural logarithm with rightShift.
            FunctionalInplace2dIpp.Execute(imageOut, rightShift, FunctionalInplace2dIppMode.Ln);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// ln compute image function with rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d LogIpp(Image2d imageIn1, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return LogIpp(imageIn1, imageOut, 0);
        }

        /// <summary>
        /// ln compute self image function with rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d LogIpp(Image2d imageOut)
        {
            // In-place natural logarithm with rightShift 0.
            return LogIpp(imageOut, 0);
        }

        /// <summary>
        /// exp compute image function with const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d ExpIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("ExpIpp");
            // Exponential through Functional2dIpp in Exp mode, with rightShift passed through.
            CheckImages(imageIn1, imageOut);
            Functional2dIpp.Execute(imageIn1, imageOut, rightShift, Functional2dIppMode.Exp);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// exp compute self image function with const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d ExpIpp(Image2d imageOut, int rightShift)
        {
            BeginFunction("ExpIpp");
            // In-place exponential with rightShift.
            FunctionalInplace2dIpp.Execute(imageOut, rightShift, FunctionalInplace2dIppMode.Exp);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// exp compute image function with rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d ExpIpp(Image2d imageIn1, Image2d imageOut)
        {
            // Forwards with rightShift 0.
            return ExpIpp(imageIn1, imageOut, 0);
        }

        /// <summary>
        /// exp compute self image function with rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d ExpIpp(Image2d imageOut)
        {
            // In-place exponential with rightShift 0.
            return ExpIpp(imageOut, 0);
        }

        /// <summary>
        /// not compute image function without const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d NotIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("NotIpp");
            CheckImages(imageIn1, imageOut);
            // The two-image Not is routed through LogicalInplace2dIpp in Not mode after the images
            // are checked.
            LogicalInplace2dIpp.Execute(imageIn1, imageOut, LogicalInplace2dIppMode.Not);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// not compute self image function without const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d NotIpp(Image2d imageOut)
        {
            BeginFunction("NotIpp");
            // Single-image Not uses the in-place constant helper with a constant of 0 in Not mode.
            LogicalConstantInplace2dIpp.Execute(imageOut, 0, LogicalConstantInplace2dIppMode.Not);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// transpose compute image function without const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d TransposeIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("TransposeIpp");
            CheckImages(imageIn1, imageOut);
            // Transpose swaps rows and columns, so for a non-square image the result has width and
            // height exchanged; CheckImages runs first as for the other functions.
            Functional2dIpp.Execute(imageIn1, imageOut, 0, Functional2dIppMode.Transpose);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// transpose compute image function without const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d TransposeIpp(Image2d imageOut)
        {
            BeginFunction("TransposeIpp");
            // In-place transpose through FunctionalInplace2dIpp, with shift 0.
            FunctionalInplace2dIpp.Execute(imageOut, 0, FunctionalInplace2dIppMode.Transpose);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// shift compute image function without const rightshift
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d ShiftIpp(Image2d imageIn1, Image2d imageOut, int rightShift)
        {
            BeginFunction("ShiftIpp");
            CheckImages(imageIn1, imageOut);
            // Shift mode takes its shift amount from rightShift.
            Functional2dIpp.Execute(imageIn1, imageOut, rightShift, Functional2dIppMode.Shift);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// shift compute image function without const rightshift
        /// </summary>
        /// <param name="imageOut">output image</param>
        /// <param name="rightShift">rightshift</param>
        /// <returns>image</returns>
        public Image2d ShiftIpp(Image2d imageOut, int rightShift)
        {
            BeginFunction("ShiftIpp");
            // In-place shift by rightShift.
            FunctionalInplace2dIpp.Execute(imageOut, rightShift, FunctionalInplace2dIppMode.Shift);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// add_square compute image function (in place)
        /// </summary>
        /// <param name="imageIn1">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AddSquareIpp(Image2d imageIn1, Image2d imageOut)
        {
            BeginFunction("AddSquareIpp");
            CheckImages(imageIn1, imageOut);
            // Add-square uses the in-place arithmetic helper with a shift of 0, after the two
            // images are checked.
            ArithmeticInplace2dIpp.Execute(imageIn1, imageOut, 0, ArithmeticInplace2dIppMode.AddSquare);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// abs_diff two images function
        /// </summary>
        /// <param name="imageIn2">input image 2</param>
        /// <param name="imageIn1">input image 1</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AbsDiffIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("AbsDiffIpp");
            CheckImages(imageIn1, imageIn2, imageOut);
            // Absolute difference of two images with a shift of 0.
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, 0, Arithmetic2dIppMode.AbsDiff);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// abs_diff const to images function
        /// </summary>
        /// <param name="imageIn1">input/output image(in place)</param>
        /// <param name="value">constante</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AbsDiffIpp(Image2d imageIn1, double value, Image2d imageOut)
        {
            BeginFunction("AbsDiffIpp");
            CheckImages(imageIn1, imageOut);
            // Absolute difference against a constant, shift 0.
            ArithmeticConstant2dIpp.Execute(imageIn1, value, imageOut, 0, ArithmeticConstant2dIppMode.AbsDiff);
            return EndFunction(imageOut);
        }
        #endregion


        #region IPPI Functional functions

        /// <summary>
        /// add_product compute image function (2 images only)
        /// </summary>
        /// <param name="imageIn1">input image1</param>
        /// <param name="imageIn2">input image2</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d AddProductIpp(Image2d imageIn1, Image2d imageIn2, Image2d imageOut)
        {
            BeginFunction("AddProductIpp");
            CheckImages(imageIn1, imageIn2, imageOut);
            // Add-product uses Arithmetic2dIpp with a shift of 0, after all three images are
            // checked.
            Arithmetic2dIpp.Execute(imageIn1, imageIn2, imageOut, 0, Arithmetic2dIppMode.AddProduct);
            return EndFunction(imageOut);
        }
        #endregion

        #region convolution functions

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            // Square kernel with one pass.
            return LowpassIpp(imageIn, imageOut, kernelSize, kernelSize, 1);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input/ output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, int kernelSize)
        {
            // In-place, square kernel, one pass.
            return LowpassIpp(imageIn, imageIn, kernelSize, kernelSize, 1);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, Image2d imageOut, int kernelSize, int count)
        {
            // Square kernel with a pass count chosen by the caller.
            return LowpassIpp(imageIn, imageOut, kernelSize, kernelSize, count);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel, if kernel size is 0 or 1, there is                                 nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, int kernelSize, int count)
        {
            // In-place, square kernel, pass count chosen by the caller.
            return LowpassIpp(imageIn, imageIn, kernelSize, kernelSize, count);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSizeX">the X size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="kernelSizeY">the Y size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, int kernelSizeX, int kernelSizeY, int count)
        {
            // In-place with separate X and Y sizes.
            return LowpassIpp(imageIn, imageIn, kernelSizeX, kernelSizeY, count);
        }

        /// <summary>
        /// lowpass filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSizeX">the X size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="kernelSizeY">the Y size of filter kernel, if kernel size is 0 or 1, there                                  is nothing todo</param>
        /// <param name="count">iteration count</param>
        /// <returns>image</returns>
        public Image2d LowpassIpp(Image2d imageIn, Image2d imageOut, int kernelSizeX, int kernelSizeY, int count)
        {
            BeginFunction("LowpassIpp");
            // Unlike Lowpass, no size check precedes the IPP path: sizes of 0 or 1 go straight to
            // the helper, and the pass count is clamped to 1..50 by IterateOperationIpp1.
            IterateOperationIpp(IterateOperationMode.Lowpass, imageIn, imageOut, count, kernelSizeX, kernelSizeY);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// gauss binomial
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d GaussBinomialIpp(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            BeginFunction("GaussBinomialIpp");
            // FilterGaussBinomialIpp takes no size, so kernelSize becomes 2 * kernelSize passes: 3
            // gives 6 and 30 is capped at 50.
            IterateOperationIpp(IterateOperationMode.GaussBinomial, imageIn, imageOut, 2 * kernelSize);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// gauss binomial
        /// </summary>
        /// <param name="imageIn">input/output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d GaussBinomialIpp(Image2d imageIn, int kernelSize)
        {
            // In-place IPP Gauss binomial.
            return GaussBinomialIpp(imageIn, imageIn, kernelSize);
        }

        /// <summary>
        /// sobel filter Horizontal
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SobelHorizontalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Uses the default 3x3 size of SpecialFilterIpp1.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.SobelHorizontal);
        }

        /// <summary>
        /// sobel filter Horizontal
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="size">3x3,5x5</param>
        /// <returns>image</returns>
        public Image2d SobelHorizontalIpp(Image2d imageIn, Image2d imageOut, SpecialFilterSize size)
        {
            // Passes the requested size to the horizontal Sobel.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.SobelHorizontal, size);
        }

        /// <summary>
        /// sobel filter Vertical
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SobelVerticalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Vertical Sobel at the default 3x3 size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.SobelVertical);
        }

        /// <summary>
        /// sobel filter Vertical
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="size">3x3,5x5</param>
        /// <returns>image</returns>
        public Image2d SobelVerticalIpp(Image2d imageIn, Image2d imageOut, SpecialFilterSize size)
        {
            // Vertical Sobel at the requested size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.SobelVertical, size);
        }

        /// <summary>
        /// prewitt filter Horizontal
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d PrewittHorizontalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Horizontal Prewitt, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.PrewittHorizontal);
        }

        /// <summary>
        /// prewitt filter Vertical
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d PrewittVerticalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Vertical Prewitt, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.PrewittVertical);
        }

        /// <summary>
        /// Scharr filter Horizontal
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d ScharrHorizontalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Horizontal Scharr, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.ScharrHorizontal);
        }

        /// <summary>
        /// Scharr filter Vertical
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d ScharrVerticalIpp(Image2d imageIn, Image2d imageOut)
        {
            // Vertical Scharr, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.ScharrVertical);
        }

        /// <summary>
        /// Roberts filter UpperRight
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d RobertsUpIpp(Image2d imageIn, Image2d imageOut)
        {
            // Roberts up variant, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.RobertsUp);
        }

        /// <summary>
        /// Roberts filter LowerRight
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d RobertsDownIpp(Image2d imageIn, Image2d imageOut)
        {
            // Roberts down variant, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.RobertsDown);
        }

        /// <summary>
        /// sharpen filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d SharpenIpp(Image2d imageIn, Image2d imageOut)
        {
            // Sharpen filter, default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.Sharpen);
        }

        /// <summary>
        /// laplace filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d LaplaceIpp(Image2d imageIn, Image2d imageOut)
        {
            // Laplace at the default 3x3 size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.Laplace);
        }

        /// <summary>
        /// laplace filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="size">1x3,3x3</param>
        /// <returns>image</returns>
        public Image2d LaplaceIpp(Image2d imageIn, Image2d imageOut, SpecialFilterSize size)
        {
            // Laplace at the requested size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.Laplace, size);
        }

        /// <summary>
        /// Highpass Filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <returns>image</returns>
        public Image2d HighpassIpp(Image2d imageIn, Image2d imageOut)
        {
            // Highpass at the default size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.Highpass);
        }

        /// <summary>
        /// Highpass Filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="size">1x3,3x3</param>
        /// <returns>image</returns>
        public Image2d HighpassIpp(Image2d imageIn, Image2d imageOut, SpecialFilterSize size)
        {
            // Highpass at the requested size.
            return SpecialFilterIpp1(imageIn, imageOut, SpecialFilterType.Highpass, size);
        }
        #endregion

        #region morphological functions

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement,
            int count)
        {
            BeginFunction("ErodeIpp");
            // Each pass uses a 3x3 kernel with the structure element flagged valid, so count
            // widens the effect: count 3 gives three successive 3x3 erosions.
            IterateOperationIpp(IterateOperationMode.Erode, imageIn, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement)
        {
            // One pass with the chosen element.
            return ErodeIpp(imageIn, imageOut, structureElement, 1);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageIn, Image2d imageOut)
        {
            // One pass with the Square element.
            return ErodeIpp(imageIn, imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageOut, StructureElementTypes structureElement,
            int count)
        {
            BeginFunction("ErodeIpp");
            // The in-place form requests ErodeInplace, whose CanInplace bit lets a single pass run
            // on imageOut without a scratch image.
            IterateOperationIpp(IterateOperationMode.ErodeInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageOut, StructureElementTypes structureElement)
        {
            // In-place, one pass.
            return ErodeIpp(imageOut, structureElement, 1);
        }

        /// <summary>
        /// erodes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <returns></returns>
        public Image2d ErodeIpp(Image2d imageOut)
        {
            // In-place, one pass, Square element.
            return ErodeIpp(imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("DilateIpp");
            // Dilation uses a 3x3 kernel per pass with the element flagged valid.
            IterateOperationIpp(IterateOperationMode.Dilate, imageIn, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement)
        {
            // One pass with the chosen element.
            return DilateIpp(imageIn, imageOut, structureElement, 1);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageIn, Image2d imageOut)
        {
            // One pass with the Square element.
            return DilateIpp(imageIn, imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("DilateIpp");
            // The in-place form uses DilateInplace and its CanInplace bit.
            IterateOperationIpp(IterateOperationMode.DilateInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageOut, StructureElementTypes structureElement)
        {
            // In-place, one pass.
            return DilateIpp(imageOut, structureElement, 1);
        }

        /// <summary>
        /// dilates gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <returns></returns>
        public Image2d DilateIpp(Image2d imageOut)
        {
            // In-place, one pass, Square element.
            return DilateIpp(imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("OpenIpp");
            // Opening is erosion followed by dilation with the same settings. The erosion writes
            // imageOut, then the dilation reads and writes imageOut, which IterateOperationIpp1
            // handles through a pooled buffer because Dilate lacks the CanInplace bit.
            IterateOperationIpp1(IterateOperationMode.Erode, imageIn, imageOut, count, 3, 3, true, structureElement);
            IterateOperationIpp1(IterateOperationMode.Dilate, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement)
        {
            // Opening with one pass of each step.
            return OpenIpp(imageIn, imageOut, structureElement, 1);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageIn, Image2d imageOut)
        {
            // Opening with one pass and the Square element.
            return OpenIpp(imageIn, imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("OpenIpp");
            // The in-place opening uses the Inplace modes for both steps, so with a count of 1
            // neither step needs a scratch image.
            IterateOperationIpp1(IterateOperationMode.ErodeInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            IterateOperationIpp1(IterateOperationMode.DilateInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageOut, StructureElementTypes structureElement)
        {
            // In-place opening, one pass.
            return OpenIpp(imageOut, structureElement, 1);
        }

        /// <summary>
        /// opens gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <returns></returns>
        public Image2d OpenIpp(Image2d imageOut)
        {
            // In-place opening, one pass, Square element.
            return OpenIpp(imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("CloseIpp");
            // Closing is dilation followed by erosion; the second step again reads and writes
            // imageOut through the buffer path.
            IterateOperationIpp1(IterateOperationMode.Dilate, imageIn, imageOut, count, 3, 3, true, structureElement);
            IterateOperationIpp1(IterateOperationMode.Erode, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageIn, Image2d imageOut, StructureElementTypes structureElement)
        {
            // Closing with one pass of each step.
            return CloseIpp(imageIn, imageOut, structureElement, 1);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageIn, Image2d imageOut)
        {
            // Closing with one pass and the Square element.
            return CloseIpp(imageIn, imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <param name="count">number of iterations</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageOut, StructureElementTypes structureElement, int count)
        {
            BeginFunction("CloseIpp");
            // The in-place closing uses the Inplace modes in the reverse order from opening.
            IterateOperationIpp1(IterateOperationMode.DilateInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            IterateOperationIpp1(IterateOperationMode.ErodeInplace, imageOut, imageOut, count, 3, 3, true, structureElement);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <param name="structureElement">Structuring element (mask)</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageOut, StructureElementTypes structureElement)
        {
            // In-place closing, one pass.
            return CloseIpp(imageOut, structureElement, 1);
        }

        /// <summary>
        /// closes gray value images
        /// </summary>
        /// <param name="imageOut">Input/output image.</param>
        /// <returns></returns>
        public Image2d CloseIpp(Image2d imageOut)
        {
            // In-place closing, one pass, Square element.
            return CloseIpp(imageOut, StructureElementTypes.Square, 1);
        }

        /// <summary>
        /// Black object on white background or vice versa
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="threshold">threshold value</param>
        /// <param name="size"> size of structuring element(MASK == 5x5)</param>
        /// <returns></returns>
        public Image2d DelineateIpp(Image2d imageIn, Image2d imageOut, int threshold, int size)
        {
            BeginFunction("DelineateIpp");
            var imageWork2 = TempImages.GetImage(imageIn);

            var imageWork3 = TempImages.GetImage(imageIn);
            // Dilation and erosion each run with size as the pass count and a 3x3 element, so size
            // 5 gives five 3x3 passes each, clamped at 50. Both read the unchanged imageIn, and
            // their results feed DelineateCombiner with the original.
            DilateIpp(imageIn, imageWork2, StructureElementTypes.Square, size);
            ErodeIpp(imageIn, imageWork3, StructureElementTypes.Square, size);
            var func = new DelineateCombiner { Threshold = threshold };

            func.Execute(imageIn, imageWork2, imageWork3, imageOut);
            TempImages.PutImage(imageWork2);
            TempImages.PutImage(imageWork3);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// medsian filter
        /// </summary>
        /// <param name="imageIn">input image</param>
        /// <param name="imageOut">output image</param>
        /// <param name="kernelSize">size of filter kernel</param>
        /// <returns>image</returns>
        public Image2d MedianIpp(Image2d imageIn, Image2d imageOut, int kernelSize)
        {
            BeginFunction("MedianIpp");
            CheckImages(imageIn, imageOut);
            // The median window is square, kernelSize on both axes, and the images are checked
            // first.
            FilterMedianIpp.Execute(imageIn, imageOut, kernelSize, kernelSize);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// distance transform using pixel Chamfer Method with an approximate
        /// Euclidean norm.
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d DistanceTransformIpp(Image2d imageIn, Image2d imageOut)
        {
            // Defaults to a 5x5 mask and the Euclidean norm.
            return DistanceTransformIpp(imageIn, imageOut, DistanceTransformSize.Size5x5, DistanceTransformMode.NormEuclidean);
        }

        /// <summary>
        /// distance transform using pixel Chamfer Method with an approximate
        /// Euclidean norm.
        /// </summary>
        /// <param name="imageIn">Input image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="size">size of masks for distance transform(3x3,5x5)</param>
        /// <param name="mode">norm modes for distance transform normL1,normL2, normEuclidean</param>
        /// <returns></returns>
        public Image2d DistanceTransformIpp(Image2d imageIn, Image2d imageOut, DistanceTransformSize size, DistanceTransformMode mode)
        {
            BeginFunction("DistanceTransformIpp");
            // Size and mode go straight to DistanceTransform2dIpp, with no image check.
            DistanceTransform2dIpp.Execute(imageIn, imageOut, size, mode);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// calculates the basins and the watershed lines of the input image
        /// </summary>
        /// <param name="imageIn">Input binary image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <returns></returns>
        public Image2d WatershedsIpp(Image2d imageIn, Image2d imageOut)
        {
            // Defaults to the L2 norm.
            return WatershedsIpp(imageIn, imageOut, WatershedsNorm.NormL2);
        }

        /// <summary>
        /// calculates the basins and the watershed lines of the input image
        /// </summary>
        /// <param name="imageIn">Input binary image.</param>
        /// <param name="imageOut">Output image.</param>
        /// <param name="mode">norm modes for watersheds normL1,normL2</param>
        /// <returns></returns>
        public Image2d WatershedsIpp(Image2d imageIn, Image2d imageOut, WatershedsNorm mode)
        {
            BeginFunction("WaterShedsIpp");
            // The norm goes straight to Watersheds2dIpp; no pooled copy is made, unlike the
            // managed Watersheds.
            Watersheds2dIpp.Execute(imageIn, imageOut, mode);
            return EndFunction(imageOut);
        }

        #endregion

        #region

        /// <summary>
        /// Shared body for the fixed-kernel IPP filters; size defaults to 3x3 when a caller passes
        /// none.
        /// </summary>
        Image2d SpecialFilterIpp1(Image2d imageIn, Image2d imageOut, SpecialFilterType type, SpecialFilterSize size = SpecialFilterSize.Size3x3)
        {
            BeginFunction("SpecialFilterIpp");
            CheckImages(imageIn, imageOut);
            SpecialFilterIpp.Execute(imageIn, imageOut, type, size);
            return EndFunction(imageOut);
        }

        /// <summary>
        /// Dispatches one pass of the chosen mode to its IPP helper. Lowpass uses both kernel sizes
        /// and GaussBinomial uses none. The four morphological modes pass the sizes, the pass
        /// index, the sevalid flag and the structure element to MorphologicalIpp; CanInplace or any
        /// other value does nothing.
        /// </summary>
        void IterateOperation(IterateOperationMode mode, Image2d imageIn, Image2d imageOut, int kernelSizeX = 0, int kernelSizeY = 0, int curIndex = 0, bool sevalid = false, StructureElementTypes se = StructureElementTypes.Square)
        {
            switch (mode)
            {
                case IterateOperationMode.Lowpass:
                    FilterLowpassIpp.Execute(imageIn, imageOut, kernelSizeX, kernelSizeY);
                    break;
                case IterateOperationMode.GaussBinomial:
                    FilterGaussBinomialIpp.Execute(imageIn, imageOut);
                    break;
                case IterateOperationMode.Erode:
                    MorphologicalIpp.Execute(imageIn, imageOut, MorphologicalOperationMode.Erode, kernelSizeX, kernelSizeY, curIndex, sevalid, se);
                    break;
                case IterateOperationMode.Dilate:
                    MorphologicalIpp.Execute(imageIn, imageOut, MorphologicalOperationMode.Dilate, kernelSizeX, kernelSizeY, curIndex, sevalid, se);
                    break;
                case IterateOperationMode.ErodeInplace:
                    MorphologicalIpp.Execute(imageIn, imageOut, MorphologicalOperationMode.ErodeInplace, kernelSizeX, kernelSizeY, curIndex, sevalid, se);
                    break;
                case IterateOperationMode.DilateInplace:
                    MorphologicalIpp.Execute(imageIn, imageOut, MorphologicalOperationMode.DilateInplace, kernelSizeX, kernelSizeY, curIndex, sevalid, se);
                    break;
            }
        }

        /// <summary>
        /// Thin wrapper that runs IterateOperationIpp1 and returns imageOut.
        /// </summary>
        Image2d IterateOperationIpp(IterateOperationMode mode, Image2d imageIn, Image2d imageOut,
            int count = 1, int kernelSizeX = 0, int kernelSizeY = 0, bool sevalid = false, StructureElementTypes se = StructureElementTypes.Square)
        {
            IterateOperationIpp1(mode, imageIn, imageOut, count, kernelSizeX, kernelSizeY, sevalid, se);
            return imageOut;
        }
        Image2d IterateOperationIpp1(IterateOperationMode mode, Image2d imageIn, Image2d imageOut,
	int count = 1, int kernelSizeX = 0, int kernelSizeY = 0, bool sevalid = false, StructureElementTypes se = StructureElementTypes.Square)
        {
            // Clamped to 1..50 as in Iterate: 0 gives 1 and 75 gives 50.
            count = Math.Min(count, 50);
            count = Math.Max(count, 1);

            // The CanInplace bit 0x0100 is set in ErodeInplace (0x0164) and DilateInplace (0x0165)
            // but not in Lowpass, GaussBinomial, Erode or Dilate. For example, 0x0164 & 0x0100 is
            // 0x0100, so ErodeInplace counts as inplaceable.
            var inplaceable = ((uint)(mode & IterateOperationMode.CanInplace) != 0);

            CheckImages(imageIn, imageOut);

            Image2d imageCopy = null;

            if (imageIn != imageOut)
            {
                // Distinct images with one pass: the result is written straight into imageOut.
                if (count == 1)
                    IterateOperation(mode, imageIn, imageOut, kernelSizeX, kernelSizeY, 0, sevalid, se);
                else
                {
                    // The scratch buffer is taken only when more than one pass is needed, and it
                    // is cleared before the first pass writes into it.
                    if (imageCopy == null)
                    {
                        imageCopy = TempImages.GetImage(imageOut);
                        imageCopy.Clear();
                    }
                    IterateOperation(mode, imageIn, imageCopy, kernelSizeX, kernelSizeY, 0, sevalid, se);
                    var imageStage1 = imageCopy;
                    var imageStage2 = imageOut;

                    // Later passes receive their index i, which the morphological helper gets as
                    // curIndex; the buffer and imageOut swap roles after each pass, as in Iterate.
                    for (var i = 1; i < count; i++)
                    {
                        IterateOperation(mode, imageStage1, imageStage2, kernelSizeX, kernelSizeY, i, sevalid, se);

                        Common.Swap(ref imageStage1, ref imageStage2);
                    }

                    // An odd count leaves the newest result in the buffer, so Copy2dIpp moves it
                    // into imageOut.
                    if ((count % 2) != 0)
                        Copy2dIpp.Execute(imageStage1, imageStage2);
                }
            }
            else
            {
                if (count == 1)
                {
                    // Same image in and out with one pass: inplaceable modes work directly on
                    // imageOut, while others write a scratch buffer that is then copied back.
                    if (inplaceable)
                        IterateOperation(mode, imageOut, imageOut, kernelSizeX, kernelSizeY, 0, sevalid, se);
                    else
                    {
                        if (imageCopy == null)
                            imageCopy = TempImages.GetImage(imageOut);
                        IterateOperation(mode, imageIn, imageCopy, kernelSizeX, kernelSizeY, 0, sevalid, se);
                        Copy2dIpp.Execute(imageCopy, imageOut);
                    }
                }
                else
                {
                    // Multi-pass in place alternates from the image into a cleared buffer, with
                    // indices 0 to count-1. With count 2 the result ends in imageOut; with count 3
                    // it ends in the buffer and is copied back.
                    if (imageCopy == null)
                    {
                        imageCopy = TempImages.GetImage(imageOut);
                        imageCopy.Clear();
                    }

                    var imageStage1 = imageIn;
                    var imageStage2 = imageCopy;

                    for (var i = 0; i < count; i++)
                    {
                        IterateOperation(mode, imageStage1, imageStage2, kernelSizeX, kernelSizeY, i, sevalid, se);
                        Common.Swap(ref imageStage1, ref imageStage2);
                    }
                    if ((count % 2) != 0)
                        Copy2dIpp.Execute(imageCopy, imageOut);
                }
            }
            // The scratch reference is handed back at the end of every path; on the single-pass
            // paths that never took one it is still null here.
            TempImages.PutImage(imageCopy);
            return imageOut;
        }

        #endregion
    }
}
