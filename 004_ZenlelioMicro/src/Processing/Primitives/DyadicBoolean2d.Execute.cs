/*
 * The kernel of DyadicBoolean2d: the bitwise And, Or or Xor of the two input values of each pixel.
 */
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class DyadicBoolean2d
    {
        /// <summary>
        /// Combines the two input data bit by bit into the output data (same size and pixel type).
        /// </summary>
        public static void ExecuteOnData(Image2dData input1, Image2dData input2, Image2dData output, BooleanOperation operation, IFunctionExecuteSite site)
        {
            for (int y = 0; y < input1.Height; y++)
            {
                for (int x = 0; x < input1.Width; x++)
                {
                    ulong a = (ulong)Image2dDataPixels.Get(input1, x, y, 0);
                    ulong b = (ulong)Image2dDataPixels.Get(input2, x, y, 0);
                    ulong r;
                    switch (operation)
                    {
                        case BooleanOperation.And:
                            r = a & b;
                            break;
                        case BooleanOperation.Or:
                            r = a | b;
                            break;
                        default:
                            r = a ^ b;
                            break;
                    }

                    Image2dDataPixels.Set(output, x, y, 0, r);
                }
            }
        }
    }
}
