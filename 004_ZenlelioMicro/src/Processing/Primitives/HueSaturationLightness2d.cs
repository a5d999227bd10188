#pragma warning disable 1591

using System;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Diagnostics;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    ///   Imgae processing primitive for the modification of Hue, Saturation and Lightness (HSL).
    /// </summary>
    internal partial class HueSaturationLightness2d : ImageProcessingPrimitive2d1In1Out
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(HueSaturationLightness2d));
     
        /// <summary>
        ///   Gets or sets the rotational angle of the color circle in degrees.
        /// </summary>
        /// <value>The angle value.</value>
        public int Hue { get; set; }

        /// <summary>
        ///   Gets or sets the lightness factor [-100 .. +100].
        /// </summary>
        /// <value>The lightness.</value>
        public int Lightness { get; set; }

        /// <summary>
        ///   Gets or sets the saturation factor [-100 .. +100].
        /// </summary>
        /// <value>The saturation.</value>
        public int Saturation { get; set; }

        /// <summary>
        ///   Determines whether the given pixel type is supported as an
        ///   input parameter for this function (<c>true</c> or not (<c>false</c>).
        /// </summary>
        /// <remarks>
        ///   Overrides the <see cref="ImageProcessingPrimitive2d1In1Out.SupportsInputPixelType"/> method
        /// </remarks>
        /// <param name="pixelType">Type of the pixel.</param>
        /// <returns>
        ///   <c>true</c> if pixelType is a supported pixel type; otherwise, <c>false</c>.
        /// </returns>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Bgr24 || pixelType == PixelType.Bgra32 ||
                   pixelType == PixelType.Bgr96Float || pixelType == PixelType.Bgr48;
        }

        /// <summary>
        ///   Execute site helper.
        /// </summary>
        private readonly ExecutionSiteHelper siteHelper = new ExecutionSiteHelper();

        /// <summary>
        /// Initializes a new instance of the 
        ///   <see cref="HueSaturationLightness2d"/> class.
        /// </summary>
        public HueSaturationLightness2d()
        {
        }

        private static class ColorTwistHelper
        {
            private const double RelativeWeightR = 0.3086;
            private const double RelativeWeightG = 0.6094;
            private const double RelativeWeightB = 0.082;

            private const double Sqrt2 = 1.4142135623730951; // square root of 2
            private const double Sqrt3 = 1.7320508075688772; // square root of 3

            public static int AdaptSaturation(int saturation)
            {
                if (saturation > 100)
                {
                    return 3 * saturation - 200;
                }
                return saturation;
            }

            public static Matrix CreateHueSaturationLightnessMatrixBGR(double saturation, double rotationAngle, double lightness, double maxValue)
            {
                //will be multiplied by color twist matrix in hue saturation calculation                

                var hueSaturationMatrix = CreateHueSaturationMatrix(saturation, rotationAngle);

                //createing 4*3 color twist matrix for Hue Saturation calculation adjusted with Bgr type pixels.
                var m = new Matrix(4, 3);

                hueSaturationMatrix = ReOrderMatrixRgbToBgr(hueSaturationMatrix);

                //hueSaturationMatrix is a 3x3 matrix, however color twisting operation need a 4x3 matrix (the last line represent an adding effect)
                for (var row = 0; row < 3; row++)
                {
                    for (var col = 0; col < 3; col++)
                    {
                        m[row, col] = hueSaturationMatrix[row, col];
                    }
                }

                // take lightness factor into account using matrix multiplication
                if (lightness != 0)
                {
                    double l;
                    double m1;

                    //when lightness is above 0 extract 'normal' color by 1-lightness/maxValue multiplication. Then add a 'pure' ratio of the lightness top of it.
                    //when lightness is below 0 then just express the reverse ratio and separately multiply by 1!
                    if (lightness > 0)
                    {
                        l = lightness * maxValue;
                        m1 = (maxValue - l) / maxValue;
                    }
                    else
                    {
                        m1 = 1 + lightness;
                        l = 0;
                    }

                    m *= m1;
                    m[3, 0] = m[3, 1] = m[3, 2] = l;
                }
                return m;
            }

            private static Matrix CreateHueSaturationMatrix(double saturation, double rotationAngle)
            {
                var m = CreateSaturationMatrix(saturation);

                if (rotationAngle != 0)
                {
                    m = CreateHueRotateMatrix(rotationAngle) * m;
                }
                return m;
            }

            //for RGB*Col matrix the saturation matrix is a 3*3 matrix. The operation performed is:
            //
            //sRr sRg sRb
            //sGr sGg sGb
            //sBr sBg sBb
            //
            //Where R, G and B are the relative weights of the color components
            //Where sr is (1 - s) * R
            //sg is (1 - s) * G
            //sb is (1 - s) * B
            //s is the saturation constant
            private static Matrix CreateSaturationMatrix(double saturation)
            {
                var m = new Matrix(3, 3);

                m[0, 0] = (1 - saturation) * RelativeWeightR + saturation;
                m[0, 1] = (1 - saturation) * RelativeWeightR;
                m[0, 2] = (1 - saturation) * RelativeWeightR;

                m[1, 0] = (1 - saturation) * RelativeWeightG;
                m[1, 1] = (1 - saturation) * RelativeWeightG + saturation;
                m[1, 2] = (1 - saturation) * RelativeWeightG;

                m[2, 0] = (1 - saturation) * RelativeWeightB;
                m[2, 1] = (1 - saturation) * RelativeWeightB;
                m[2, 2] = (1 - saturation) * RelativeWeightB + saturation;

                return m;
            }

            //Where a is the input angle in degrees
            private static Matrix CreateHueRotateMatrix(double rotationAngle)
            {
                Matrix m;

                var rs = Math.Sin(rotationAngle * Math.PI / 180); // sin(pi*a/180)
                var rc = Math.Cos(rotationAngle * Math.PI / 180); // cos(pi*a/180)

                // rotate the grey vector into positive Z
                var rv1 = 0.7071067811865475; // 1/sqrt(2)
                var rv2 = 0.7071067811865475; // 1/sqrt(2)

                m = XRotateMatrix(rv2, rv1);

                var rv3 = 0.8164965809277261; // sqrt(2/3)
                var rv4 = -0.5773502691896258; // -1/sqrt(3)

                m *= YRotateMatrix(rv4, rv3);

                // shear the space to make the luminance plane horizontal
                var r = m[0, 0] * RelativeWeightR + m[1, 0] * RelativeWeightG + m[2, 0] * RelativeWeightB;
                var g = m[0, 1] * RelativeWeightR + m[1, 1] * RelativeWeightG + m[2, 1] * RelativeWeightB;
                var b = m[0, 2] * RelativeWeightR + m[1, 2] * RelativeWeightG + m[2, 2] * RelativeWeightB;
                var rvx = r / b;
                var rvy = g / b;
                m *= ZShearMatrix(rvx, rvy);

                // rotate the hue
                m *= ZRotateMatrix(rs, rc);

                // unshear the space to put the luminance plane back
                m *= ZShearMatrix(-rvx, -rvy);

                // rotate the complement angle
                m *= YRotateMatrix(-rv4, rv3);

                // rotate it back        
                m *= XRotateMatrix(-rv2, rv1);

                return m;
            }

            private static Matrix ReOrderMatrixRgbToBgr(Matrix matrix)
            {
                var m = new Matrix(3, 3);
                m[1, 1] = 1d;
                m[2, 0] = 1d;
                m[0, 2] = 1d;
                var q = m.Clone();
                q.Inverse();
                return m * matrix * q;
            }

            private static Matrix XRotateMatrix(double rs, double rc)
            {
                var m = new Matrix(3, 3);
                m[0, 0] = 1d;
                m[0, 1] = 0d;
                m[0, 2] = 0d;
                m[1, 0] = 0d;
                m[1, 1] = rc;
                m[1, 2] = rs;
                m[2, 0] = 0d;
                m[2, 1] = -rs;
                m[2, 2] = rc;
                return m;
            }

            private static Matrix YRotateMatrix(double rs, double rc)
            {
                var m = new Matrix(3, 3);
                m[0, 0] = rc;
                m[0, 1] = 0d;
                m[0, 2] = -rs;
                m[1, 0] = 0d;
                m[1, 1] = 1d;
                m[1, 2] = 0d;
                m[2, 0] = rs;
                m[2, 1] = 0d;
                m[2, 2] = rc;
                return m;
            }

            private static Matrix ZRotateMatrix(double rs, double rc)
            {
                var m = new Matrix(3, 3);
                m[0, 0] = rc;
                m[0, 1] = rs;
                m[0, 2] = 0d;
                m[1, 0] = -rs;
                m[1, 1] = rc;
                m[1, 2] = 0d;
                m[2, 0] = 0d;
                m[2, 1] = 0d;
                m[2, 2] = 1d;
                return m;
            }

            private static Matrix ZShearMatrix(double dx, double dy)
            {
                var m = new Matrix(3, 3);
                m[0, 0] = 1d;
                m[0, 1] = 0d;
                m[0, 2] = dx;
                m[1, 0] = 0d;
                m[1, 1] = 1d;
                m[1, 2] = dy;
                m[2, 0] = 0d;
                m[2, 1] = 0d;
                m[2, 2] = 1d;
                return m;
            }
        }
    }
}
