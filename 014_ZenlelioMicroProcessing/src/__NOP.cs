/*
 * A processing step that leaves the output untouched: Execute2d is empty and every pixel type is
 * accepted. The second constructor lets the caller choose the tile mode, while the default one
 * keeps the base class's mode.
 */
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    [Function("__NOP")]
    public class __NOP : ImageProcessingFunction1In1Out
    {
        public __NOP()
        {
        }

        public __NOP(Image2dTileMode tileMode)
        {
            TileMode = tileMode;
        }
        
        protected override void Execute2d(Image2d input, Image2d output, TileContext tileContext)
		{
		}

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
	}
}
