/*
 * Wraps an ImageDocument as an operand in an expression, so that arithmetic with a number or with
 * another image runs an image processing job. Each operation writes its result back into this
 * operand's own image, because the job's output is set to its input, and then returns this same
 * operand. When JustCheckValidity is set, no job runs: the operation only checks the type of the
 * right operand and returns this, which lets a syntax check run without touching pixels. A right
 * operand that is neither a double nor an image ends in a ParserException.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyriTix;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Helper class for Image storage.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    public class ImageOperand : BaseOperand
    {
        #region Constructors

        /// <summary>
        /// Leaves the value unset; the value is set later through SetValue.
        /// </summary>
        public ImageOperand()
        {
        }

        /// <summary>
        /// Constructor for pre-setted image objects.
        /// </summary>
        /// <param name="value">ImageDocument</param>
        public ImageOperand(ImageDocument value, bool justCheck)
        {
            // justCheck decides whether operations run image jobs (false) or only check types
            // (true).
            SetValue(value);
            JustCheckValidity = justCheck;
        }

        /// <summary>
        /// Constructor for pre-setted image objects.
        /// </summary>
        /// <param name="value">ImageDocument</param>
        public ImageOperand(ImageDocument value)
        {
            SetValue(value);
            JustCheckValidity = false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Handles image + number (AddConstant) and image + image (Addition). In both cases the
        /// result is written into this operand's image.
        /// </summary>
        public override BaseOperand AddOperation([SuppressMessage(
            "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]BaseOperand obj)
        {
            if (obj != null)
            {
                // + - Operator
                if (obj.GetValue() is double)
                {
                    // Constant
                    if (!this.JustCheckValidity)
                    {
                        // The constant is added to every pixel of this image in place, because
                        // Input and Output are the same document.
                        using (var acFunc = new AddConstant())
                        {
                            acFunc.Input = (ImageDocument)this.GetValue();
                            acFunc.Output = (ImageDocument)GetValue();
                            acFunc.Operand = (double)obj.GetValue();

                            Execute(acFunc, 1.0, 0);
                        }
                    }
                    return this;
                }

                if (obj.GetValue() is ImageDocument)
                {
                    // Image
                    if (!this.JustCheckValidity)
                    {
                        new ImageOperand((ImageDocument)GetValue(), JustCheckValidity);

                        using (var addFunc = new Addition())
                        {
                            addFunc.Input = (ImageDocument)GetValue();
                            addFunc.Input2 = (ImageDocument)obj.GetValue();
                            // The result overwrites the left image, and the right image is only
                            // read.
                            addFunc.Output = addFunc.Input;
                            // The environment's AbsoluteValues flag, true by default, selects
                            // Clip (to the pixel type). Otherwise Auto scales linearly.
                            addFunc.Normalization = ExpressionTree.Environment.AbsoluteValues
                                ? NormalizeMode.Clip
                                : NormalizeMode.Auto;

                            Execute(addFunc, 1.0, 0);
                        }
                    }
                    return this;
                }
            }

            // This is reached when the right value has another type, or when the right operand is
            // null.
            throw new ParserException("Undefined operation '+' for right operand " + obj.GetValue());
        }

        /// <summary>
        /// Addition is commutative, so number + image reuses the image + number path.
        /// </summary>
        public override BaseOperand AddLeftOperation(BaseOperand obj)
        {
            return AddOperation(obj);
        }

        /// <summary>
        /// A unary plus leaves the image unchanged.
        /// </summary>
        public override BaseOperand UnaryPlusOperation()
        {
            return this;
        }

        /// <summary>
        /// Handles image - number and image - image. The result is written into the left image.
        /// </summary>
        public override BaseOperand SubOperation([SuppressMessage(
            "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]BaseOperand obj)
        {
            if (obj != null)
            {
                if (obj.GetValue() is double)
                {
                    // Constant
                    if (!this.JustCheckValidity)
                    {
                        using (var acFunc = new AddConstant())
                        {
                            acFunc.Input = (ImageDocument)GetValue();
                            acFunc.Output = (ImageDocument)GetValue();
                            // The subtraction is done by adding the negated constant, so "img-10"
                            // runs AddConstant with an operand of -10.
                            acFunc.Operand = -((double)obj.GetValue());

                            Execute(acFunc, 1.0, 0);
                        }
                    }
                    return this;
                }

                if (obj.GetValue() is ImageDocument)
                {
                    // Image
                    if (!this.JustCheckValidity)
                    {
                        new ImageOperand((ImageDocument)GetValue(), JustCheckValidity);

                        using (var subFunc = new Subtraction())
                        {
                            subFunc.Input = (ImageDocument)GetValue();
                            subFunc.Input2 = (ImageDocument)obj.GetValue();
                            subFunc.Output = subFunc.Input;
                            subFunc.Normalization = ExpressionTree.Environment.AbsoluteValues
                                ? NormalizeMode.Clip
                                : NormalizeMode.Auto;

                            Execute(subFunc, 1.0, 0);
                        }
                    }

                    return this;
                }
            }

            throw new ParserException("Undefined operation '-' for right operand " + obj.GetValue());
        }

        /// <summary>
        /// Handles the case where a number is subtracted from this image's side, with the number
        /// given as obj, by running a Negation job that takes the constant as its operand. When obj
        /// is an image, the work is handed to SubOperation.
        /// </summary>
        public override BaseOperand SubLeftOperation([SuppressMessage(
            "Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]BaseOperand obj)
        {
            if (obj != null)
            {
                if (obj.GetValue() is double)
                {
                    // Constant

                    if (!this.JustCheckValidity)
                    {
                        using (var negFunc = new Negation())
                        {
                            negFunc.Input = (ImageDocument)GetValue();
                            negFunc.Output = (ImageDocument)GetValue();
                            negFunc.Operand = (double)obj.GetValue();

                            Execute(negFunc, 1.0, 0);
                        }
                    }
                    return this;
                }

                if (obj.GetValue() is ImageDocument)
                {
                    // Image
                    return SubOperation(obj);
                }
            }

            throw new ParserException("Undefined operation '-' for right operand " + obj.GetValue());
        }

        public override BaseOperand UnaryMinusOperation()
        {
            // A unary minus is handed to SubLeftOperation with the constant 0.
            return SubLeftOperation(new DoubleOperand(0));
        }

        /// <summary>
        /// Handles image * number (MultiplyConstant) and image * image (Multiplication), writing
        /// the result into the left image.
        /// </summary>
        public override BaseOperand MultiOperation(BaseOperand obj)
        {
            if (obj != null)
            {
                // * Operator
                if (obj.GetValue() is double)
                {
                    // Constant
                    if (!this.JustCheckValidity)
                    {
                        using (var mCFunc = new MultiplyConstant())
                        {
                            mCFunc.Input = (ImageDocument)GetValue();
                            mCFunc.Output = (ImageDocument)GetValue();
                            mCFunc.Operand = (double)obj.GetValue();

                            Execute(mCFunc, 1.0, 0);
                        }
                    }
                    return this;
                }

                if (obj.GetValue() is ImageDocument)
                {
                    // Image
                    if (!this.JustCheckValidity)
                    {
                        new ImageOperand((ImageDocument)GetValue(), JustCheckValidity);

                        using (var multFunc = new Multiplication())
                        {
                            multFunc.Input = (ImageDocument)GetValue();
                            multFunc.Input2 = (ImageDocument)obj.GetValue();
                            multFunc.Output = multFunc.Input;

                            Execute(multFunc, 1.0, 0);
                        }
                    }

                    return this;
                }
            }

            throw new ParserException("Undefined operation '*' for right operand " + obj.GetValue());
        }

        /// <summary>
        /// Handles image / number by running an Inversion job with the constant as its operand.
        /// Image / image uses Division, with the result written into the left image.
        /// </summary>
        public override BaseOperand DivOperation(BaseOperand obj)
        {
            if (obj != null)
            {
                // / Operator
                if (obj.GetValue() is double)
                {
                    // Constant
                    if (!this.JustCheckValidity)
                    {
                        using (var diFunc = new Inversion())
                        {
                            diFunc.Input = (ImageDocument)GetValue();
                            diFunc.Output = (ImageDocument)GetValue();
                            diFunc.Operand = (double)obj.GetValue();

                            Execute(diFunc, 1.0, 0);
                        }
                    }
                    return this;
                }

                if (obj.GetValue() is ImageDocument)
                {
                    // Image
                    if (!this.JustCheckValidity)
                    {
                        new ImageOperand((ImageDocument)GetValue(), JustCheckValidity);

                        using (var divFunc = new Division())
                        {
                            divFunc.Input = (ImageDocument)GetValue();
                            divFunc.Input2 = (ImageDocument)obj.GetValue();
                            divFunc.Output = divFunc.Input;

                            Execute(divFunc, 1.0, 0);
                        }
                    }

                    return this;
                }
            }

            throw new ParserException("Undefined operation '/' for right operand " + obj.GetValue());
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public ImageDocument GetImageValue()
        {
            return (ImageDocument)GetValue();
        }

        /// <summary>
        /// Makes a new ImageDocument filled by a CopyImageFlat job, so later in-place operations on
        /// the copy leave this image untouched. In check-only mode no copy is made and this same
        /// operand is returned.
        /// </summary>
        public override BaseOperand CreateCopy()
        {
            if (!JustCheckValidity)
            {
                var result = new ImageDocument();
                using (var copyFunc = new CopyImageFlat())
                {
                    copyFunc.Input = GetImageValue();
                    copyFunc.Output = result;

                    Execute(copyFunc, 1.0, 0);
                }

                return new ImageOperand(result, JustCheckValidity);
            }

            return this;
        }
        #endregion
    }
}
