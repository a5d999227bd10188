/*
 * Applies two fixed 3×3 kernels, the Sobel pair, by handing them together with Factor and Offset
 * to the KernelDemo2d primitive for each tile. PreExecuteOverride chooses matrix tiling or no
 * tiling from UseTiling at the start of each run. GetBorder2d derives the tile border from the
 * kernel size, and pixel-type support is delegated to the primitive.
 */
using System;
using Zenlelio.Micro.Reflection;
using System.Linq;
using System.Windows;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Primitives;

namespace Zenlelio.Micro.Processing
{
	[Function("__KernelDemo")]
	class __KernelDemo : ImageProcessingFunction1In1Out
	{
        float[,] kernelMatrixX;
        float[,] kernelMatrixY;

		public __KernelDemo()
		{
            kernelMatrixX = new float[3, 3] { { -1, 0, 1 }, { -2, 0, 2 }, { -1, 0, 1 } };
            kernelMatrixY = new float[3, 3] { { 1, 2, 1 }, { 0, 0, 0 }, { -1, -2, -1 } };
            Factor = 1;
            Offset = 0;
            // A large tile size is set for this function in the constructor.
            TileSize = 10000;
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();
            // The mode is chosen at the start of every run, so a change to UseTiling takes effect
            // on the next execution.
            TileMode = UseTiling ? Image2dTileMode.Matrix : Image2dTileMode.None;
        }

        public float[,] KernelMatrixX
        {
            get { return kernelMatrixX; }
        }

        public float[,] KernelMatrixY
        {
            get { return kernelMatrixY; }
        }

        public double Factor { get; set; }

        public double Offset { get; set; }

        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
        {
            // A new primitive is built for each tile call, bound to that tile's input and output.
            var func = new Zenlelio.Micro.Processing.Primitives.KernelDemo2d(input, output);

            // this must be done explicitly. Otherwise the output kernel is maximum size.
            output.InitializeFrom(input, Image2dInitializeModes.Extent);

            func.KernelMatrixX = KernelMatrixX;
            func.KernelMatrixY = KernelMatrixY;
            func.Factor = Factor;
            func.Offset = Offset;
            func.Execute();
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // A temporary primitive is built only to answer the pixel-type question.
            return new Zenlelio.Micro.Processing.Primitives.KernelDemo2d().SupportsInputPixelType(pixelType);
        }

        protected override Image2dBorder GetBorder2d()
        {
            // Only the X kernel is measured. Both kernels are 3×3, so the border is 3.
            var xSize = kernelMatrixX.GetLength(0);
            var ySize = kernelMatrixX.GetLength(1);

            return new Image2dBorder(Math.Max(xSize, ySize));
        }
	}
}
