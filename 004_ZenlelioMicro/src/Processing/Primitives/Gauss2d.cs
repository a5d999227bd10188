/*
 * Configures a 2d Gaussian smoothing primitive and holds the recursive (IIR) row filter used for
 * it. Execute locks input and output for the whole ExecuteOnData call. With UseCPP set, pixel type
 * support is answered by a freshly loaded C++ implementation that receives this object's
 * dimension, sigmas and execute site. Coeffs turns a sigma into a seven-entry coefficient array,
 * and IIRGauss_X runs one row through a causal pass and then an anti-causal pass seeded from the
 * Triggs matrix.
 */
using System;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Gauss2d : ImageProcessingPrimitive2d1In1Out
    {

        public Gauss2d()
        {
        }

        public Gauss2d(Boolean useCPP)
        {
            this.UseCPP = useCPP;
        }

        public Gauss2d(Image2d input, Image2d output)
            : base(input, output)
        {
        }

        public Boolean UseCPP
        {
            get;
            set;
        }

        public ProcessingDimensions Dimension
        {
            get;
            set;
        }

        public Double SigmaX
        {
            get;
            set;
        }

        public Double SigmaY
        {
            get;
            set;
        }

        public override void Execute()
        {
            using (var lck = new ImageDataLock(this.Input, this.Output))
            {
                this.ExecuteOnData(this.Input.Data, this.Output.Data);
            }
        }

        public override Boolean SupportsInputPixelType(PixelType pixelType)
        {
            if (this.UseCPP)
            {
                return this.GetCPPPrimitive().SupportsInputPixelType(pixelType);
            }
            else
            {
                // The managed path accepts only Float32.
                Boolean supports = (pixelType == PixelType.Gray32Float);
                return supports;
            }
        }

        /// <summary>
        /// Recursive Gauss filter of Float32 data: rows with SigmaX when Dimension holds X, then
        /// columns with SigmaY when it holds Y. With UseCPP set the native primitive runs instead.
        /// </summary>
        public virtual unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            if (this.UseCPP)
            {
                Gauss2d cppPrimitive = this.GetCPPPrimitive();
                cppPrimitive.ExecuteOnData(inputData, outputData);
                cppPrimitive.ExecuteSite = null;
                return;
            }

            if (inputData.PixelType != PixelType.Gray32Float)
            {
                throw ProcessingExceptionHelper.UnsupportedInputPixelType(this.GetType().Name, inputData.PixelType, 0);
            }

            int width = outputData.width;
            int height = outputData.height;
            float** inputLines = (float**)inputData.dataLines;
            float** outputLines = (float**)outputData.dataLines;

            if ((this.Dimension & ProcessingDimensions.X) != 0)
            {
                Double[] coefficients = GaussIIRHelper.Coeffs(this.SigmaX);
                for (int y = 0; y < height; y++)
                {
                    GaussIIRHelper.IIRGauss_X(inputLines[y], outputLines[y], width, coefficients);
                }
            }
            else
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        outputLines[y][x] = inputLines[y][x];
                    }
                }
            }

            if ((this.Dimension & ProcessingDimensions.Y) != 0)
            {
                Double[] coefficients = GaussIIRHelper.Coeffs(this.SigmaY);
                float[] column = new float[height];
                float[] filtered = new float[height];
                fixed (float* pColumn = column, pFiltered = filtered)
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            pColumn[y] = outputLines[y][x];
                        }
                        GaussIIRHelper.IIRGauss_X(pColumn, pFiltered, height, coefficients);
                        for (int y = 0; y < height; y++)
                        {
                            outputLines[y][x] = pFiltered[y];
                        }
                    }
                }
            }
        }

        private Gauss2d GetCPPPrimitive()
        {
            /* Load the C++ implementation of this primitive. */
            Gauss2d cppGauss2d1d = (Gauss2d)new InvokeAssembly("CppGauss2d", /* cached= */ false).GetInstance();

            // A new instance is loaded on every call (cached is false), so the settings are copied
            // each time; settings not copied here keep whatever the loaded instance has.
            cppGauss2d1d.Dimension = this.Dimension;
            cppGauss2d1d.SigmaX = this.SigmaX;
            cppGauss2d1d.SigmaY = this.SigmaY;
            cppGauss2d1d.ExecuteSite = this.ExecuteSite;

            return cppGauss2d1d;
        }


        //
        // Recursive (IIR) version of the Gauss convolution
        //
        public static class GaussIIRHelper
        {
            //
            // Filter one row: causal pass followed by the anti-causal pass.
            //
            public unsafe static void IIRGauss_X(Single* pInp, Single* pOut, Int32 size, Double[] coefficients)
            {
                // Coefficient layout from Coeffs: entries 0-2 hold the feedback terms in reverse
                // order, entry 3 the gain, and entries 4-6 the backward feedback terms.
                Double Band = coefficients[3];
                Double Band2 = Band * Band;

                Double b1 = coefficients[2];
                Double b2 = coefficients[1];
                Double b3 = coefficients[0];

                // The last input is read before any output is written, so the end-of-row
                // correction uses the original value.
                Double Final = pInp[size - 1];

                // The forward history starts from the first pixel divided by the gain entry
                // instead of from zeros.
                Double op0 = *pInp / Band;
                Double op1 = op0;
                Double op2 = op0;
                Int32 ii;

                // Causal pass: each output is the input plus the three previous outputs weighted
                // by the feedback terms; the input is not scaled here.
                for (ii = 0; ii < size; ii++)
                {
                    Double xx = pInp[ii] + b1 * op0 + b2 * op1 + b3 * op2;
                    pOut[ii] = (Single)xx;
                    op2 = op1;
                    op1 = op0;
                    op0 = xx;
                }

                // Mean is the forward pass's steady output for a constant input equal to the last
                // pixel, since y = x + (b1+b2+b3)y gives y = x/(1-b1-b2-b3).
                Double Mean = Final / (1.0 - b1 - b2 - b3);

                b1 = coefficients[4];
                b2 = coefficients[5];
                b3 = coefficients[6];
                Double Xm = Mean / (1.0 - b1 - b2 - b3);

                // The last three forward outputs, taken relative to that steady value, are mapped
                // by the 3x3 matrix from Triggs to the backward pass's starting state.
                Double Xilow = op0 - Mean;
                Double Ximid = op1 - Mean;
                Double Xihigh = op2 - Mean;
                Double[] trig = Triggs(coefficients);
                Double Xolow = trig[0] * Xilow + trig[1] * Ximid + trig[2] * Xihigh + Xm;
                Double Xomid = trig[3] * Xilow + trig[4] * Ximid + trig[5] * Xihigh + Xm;
                Double Xohigh = trig[6] * Xilow + trig[7] * Ximid + trig[8] * Xihigh + Xm;

                // The gain is applied squared, only in the backward pass, so it covers both passes
                // at once.
                Xolow *= Band2;
                Xomid *= Band2;
                Xohigh *= Band2;

                pOut[size - 1] = (Single)Xolow;
                op2 = Xohigh;
                op1 = Xomid;
                op0 = Xolow;

                // The anti-causal pass runs in place from the second-to-last position down to 0,
                // reading each forward result before overwriting it; size must be at least 1.
                for (ii = size - 2; ii >= 0; ii--)
                {
                    Double Xn = Band2 * pOut[ii] + b1 * op0 + b2 * op1 + b3 * op2;
                    pOut[ii] = (Single)Xn;
                    op2 = op1;
                    op1 = op0;
                    op0 = Xn;
                }
            }

            //
            // For a given sigma, compute the constants
            //

            public static Double[] Coeffs(Double sigma)
            {
                // Fixed constants of the pole model; only b depends on sigma.
                Double a0 = 1.1668;
                Double w0 = 1.10783;
                Double b0 = 1.40586;

                Double wsquared = w0 * w0;
                Double neg_b0_squared = b0 * b0;

                Double b;
                // Quadratic fit below 3.556 and linear fit above; at 3.556 the two nearly meet
                // (about 2.5094 against 2.5091). For example, sigma 2 gives b = -0.2568 + 1.1568 +
                // 0.2244 = 1.1244.
                if (sigma < 3.556)
                {
                    b = -0.2568 + 0.5784 * sigma + 0.0561 * sigma * sigma;
                }
                else
                {
                    b = 2.5091 + 0.9804 * (sigma - 3.556);
                }

                Double bsquared = b * b;
                // d is the common denominator that normalizes the three feedback terms and the
                // gain.
                Double d = (a0 + b) * (wsquared + neg_b0_squared + 2 * w0 * b + bsquared);

                Double b0_ = -b * (2 * a0 * w0 + wsquared + neg_b0_squared + (2 * a0 + 4 * w0) * b + 3 * bsquared) / d;
                Double b1 = bsquared * (a0 + 2 * w0 + 3 * b) / d;
                Double b2 = -bsquared * b / d;
                Double b3 = a0 * (wsquared + neg_b0_squared) / d;

                // The feedback terms come first, negated and in reverse order, then the gain, then
                // the same negated terms in forward order for the backward pass.
                return new Double[] { 
                -b2, -b1, -b0_, b3, 
                -b0_, -b1, -b2 };
            }

            //
            // Equation 28 from Triggs/Sdika (2005).
            //
            private static Double[] Triggs(Double[] coeffs)
            {
                // Reads the first three coefficient entries as b1, b2 and b3, and returns a
                // row-major 3x3 matrix scaled by mInv.
                Double b1 = coeffs[0];
                Double b2 = coeffs[1];
                Double b3 = coeffs[2];

                // output transformations
                Double mInv = 1.0 / ((1.0 + b3 - b2 + b1) * (1.0 - b3 - b2 - b1) * (1.0 + b2 + (b3 - b1) * b1));
                return new Double[] {
                mInv*(-b1*b3 + 1 - b1*b1 - b2), 
                mInv*(b1+b3)*(b2 + b1*b3), 
                mInv*b1*(b3 + b1*b2),

                mInv*(b3 + b1*b2), 
                -mInv*(b2 - 1)*(b2 + b1*b3), 
                -mInv*b1*(b1*b3 + b1*b1 + b2 - 1),

                mInv*(b1*b3+b2+b3*b3 - b2*b2), 
                mInv*(b3*b2 + b1*b2*b2 - b3*b1*b1 - b1*b1*b1 - b1*b2 + b1), 
                mInv*b1*(b3+b1*b2) };
            }
        }

    }


}
