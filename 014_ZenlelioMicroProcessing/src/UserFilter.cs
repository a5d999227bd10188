/*
 * Applies a user-defined convolution kernel with a factor and an offset to each 2D tile through
 * UserFilter2d. The tile border is half the kernel size on each side. The default kernel is a 3×3
 * identity, and tiling is switched on or off from UseTiling just before execution.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.AIM;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	public class UserFilter : ImageProcessingFunction1In1Out
	{
		private float[,] kernelMatrix;
		private double factor;
		private double offset;
		private int iterations;
		private bool optimizedCode;

		public UserFilter()
		{
            factor = 1.0;
            optimizedCode = false;
            offset = 0.0;
            iterations = 1;

            // Only the centre weight is 1, so by default each pixel maps to itself.
            this.kernelMatrix = new float[3,3]{{0.0f, 0.0f, 0.0f}, {0.0f, 1.0f, 0.0f}, {0.0f, 0.0f,0.0f}};

            this.TileMode = Image2dTileMode.TiledFull;
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // The tile mode is chosen at run time from UseTiling, replacing the one set in the
            // constructor.
            this.TileMode = UseTiling ? Image2dTileMode.TiledFull : Image2dTileMode.Untiled;
        }

        protected override Image2dBorder GetBorder2d()
        {
            // Dimension 1 is the number of columns and dimension 0 the number of rows. A kernel
            // with 3 rows and 5 columns gives borders of 2 horizontally and 1 vertically.
            int x = KernelMatrix.GetLength(1);
            int y = KernelMatrix.GetLength(0);

            return new Image2dBorder(x / 2, y / 2, x / 2, y / 2);
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
		{
            // Pixel type support is decided by a fresh UserFilter2d.
            return new UserFilter2d().SupportsInputPixelType(pixelType);
		}

		/// <summary>
		/// Each tile gets a new UserFilter2d with the current settings. ExecuteSite is cleared
		/// after the tile is done.
		/// </summary>
		protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
			UserFilter2d pixelFilter = new UserFilter2d();
			output.InitializeFrom(input);
			pixelFilter.KernelMatrix = KernelMatrix;
			pixelFilter.Factor = Factor;
			pixelFilter.Offset = Offset;
			pixelFilter.OptimizedCode = OptimizedCode;
			pixelFilter.ExecuteSite = this.ExecuteSite;
			pixelFilter.Execute(input, output);
			pixelFilter.ExecuteSite = null;
		}

		public float[,] KernelMatrix
		{
			get
			{
				return kernelMatrix;
			}
			set
			{
				kernelMatrix = value;
			}
		}

		public double Factor
		{
			get
			{
				return factor;
			}
			set
			{
				factor = value;
			}
		}

		public double Offset
		{
			get
			{
				return offset;
			}
			set
			{
				offset = value;
			}
		}

		public int Iterations
		{
			get
			{
				return iterations;
			}
			set
			{
				iterations = value;
			}
		}

		public bool OptimizedCode
		{
			get
			{
				return optimizedCode;
			}
			set
			{
				optimizedCode = value;
			}
		}
    }
}
