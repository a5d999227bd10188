/*
 * Supplies concrete elastic settings with fixed LSigma and GSigma defaults. It also offers a
 * helper that re-expresses a 4x4 affine matrix about the centre of a width by height by depth
 * volume, with the Y axis flipped.
 */
#region Using directives

using Zenlelio.Micro.Diagnostics;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;

#endregion

namespace Zenlelio.Micro.Processing.Primitives
{
    public class ElasticParameters : ElasticParameterBase.ElasticSmoothingParameterBase
    {
        public ElasticParameters()
        {
            LSigma = 0.1f;
            GSigma = 0.01f;
        }

        public static Matrix MakeAffineMatrix(int width, int height, int depth, Matrix matrix)
        {
            var x2Y = new Matrix(4, 4, true) { [0, 3] = (width - 1) * 0.5, [1, 3] = (height - 1) * 0.5, [2, 3] = (depth - 1) * 0.5 };

            var yToXy = new Matrix(4, 4, true) { [0, 3] = -(width - 1) * 0.5, [1, 3] = -(height - 1) * 0.5, [2, 3] = -(depth - 1) * 0.5 };


            var yToY2 = new Matrix(4, 4, true) { [1, 1] = -1 };

            // For a column vector the rightmost factor acts first: shift the centre to the origin,
            // flip Y, apply matrix, flip Y back, shift back. Example: a width of 512 gives an x
            // offset of 255.5.
            var result = x2Y * yToY2 * matrix * yToY2 * yToXy;

            return result;
        }
    }
}
