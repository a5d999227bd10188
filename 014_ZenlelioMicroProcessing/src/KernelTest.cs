/*
 * A user filter whose kernel is always an identity matrix of adjustable size. The KernelSize
 * setter forces the size to be odd, and fillKernelMatrix rebuilds the matrix as all zeros with a
 * single 1 at the centre. Factor is 1 and Offset is 0.
 */
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    [Function("KernelTest")]
    class KernelTest : UserFilter
    {
        public KernelTest()
        {
            Factor = 1;
            Offset = 0;
            // This first 3×3 kernel is replaced once fillKernelMatrix runs at the end of the
            // constructor.
            float[,] kernel = new float[3, 3];
            kernel[1, 1] = 1;
            this.KernelMatrix = kernel;
            kernelSize = 3;
            fillKernelMatrix();
        }

        private int kernelSize;

        public int KernelSize
        {
            get
            {
                return this.kernelSize;
            }
            set
            {
                // Only odd number
                value |= 1;
                // After the OR, 4 becomes 5 and 0 becomes 1. Odd sizes always have a single centre
                // cell.
                kernelSize = value;
                fillKernelMatrix();
            }
        }

        private void fillKernelMatrix()
        {
            float[,] kernel = new float[this.KernelSize, this.KernelSize];
            for (int i = 0; i < this.KernelSize; i++)
            {
                for (int j = 0; j < this.KernelSize; j++)
                {
                    kernel[i, j] = 0;
                }
            }
            // Integer halving gives the centre index. For example, size 5 gives k=2 within 0..4.
            int k = this.KernelSize / 2;
            kernel[k, k] = 1;
            this.KernelMatrix = kernel;
        }
    }
}
