/*
 * The proxy helpers ScalarArithmetic's 3D path calls (absent): the memory a set of accessors needs
 * when held as proxies (their pixel data in bytes), proxy volumes over the accessors' sub blocks
 * along the third dimension (Z for the 3D processing dimension), and the plane z of each volume.
 */
using System.Linq;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    internal static class ScalarArithmeticProxyExtensions
    {
        public static double RequiredProxyMemoryUsage(this ImageAccessor[] accessors)
        {
            return accessors == null ? 0 : accessors.Where(a => a != null).Sum(a => (double)a.GetDataSizeInBytes());
        }

        public static Image3d[] CreateProxy(this ImageAccessor[] accessors, bool isOutput, ImageDimension dimension)
        {
            ImageDimension third = dimension == ImageDimension.Dimension3d ? ImageDimension.Z : dimension;
            return accessors.Select(a => Image3d.CreateProxy(a.GetSubBlocks(), third)).ToArray();
        }

        public static Image2d[] GetImage2dArray(this Image3d[] images, int z)
        {
            return images.Select(image => image[z]).ToArray();
        }
    }
}
