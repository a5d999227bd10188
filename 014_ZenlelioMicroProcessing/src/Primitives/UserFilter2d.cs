/*
 * Applies a caller-supplied float kernel to an image. A scaling Factor, an added Offset and an
 * OptimizedCode switch are passed straight to ExecuteOnData together with the execution site.
 * Execute opens Input and Output around that call and closes both in finally. Gray8, Gray16, Bgr24
 * and Bgr48 are the only accepted pixel types.
 */
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class UserFilter2d : ImageProcessingPrimitive2d1In1Out
    {
        /// <summary>
        /// These fields belong to the instance, so their values persist between Execute calls on
        /// the same filter.
        /// </summary>
        object lastKernel;
        PrecompiledKernel lastPrecompiledKernel;

        public float[,] KernelMatrix
        {
            get;
            set;
        }

        /// <summary>
        /// Factor and Offset start at 0 and OptimizedCode starts at false, because none of them has
        /// an initializer.
        /// </summary>
        public double Factor
        {
            get;
            set;
        }

        public double Offset
        {
            get;
            set;
        }

        public bool OptimizedCode
        {
            get;
            set;
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                case PixelType.Gray16:
                case PixelType.Bgr24:
                case PixelType.Bgr48: return true;
            }
            return false;
        }

		public override void Execute()
		{
            Input.BeginAccess();
            Output.BeginAccess();
            try
			{
                ExecuteOnData(Input.Data, Output.Data, KernelMatrix, Factor, Offset, OptimizedCode, ExecuteSite); 
            }
            finally
			{
                Input.EndAccess();
                Output.EndAccess();
            }
		}
    }
}
