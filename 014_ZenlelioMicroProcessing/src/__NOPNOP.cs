/*
 * Like __NOP, but this step's empty override is the accessor-level ExecuteImageAccessor2d hook. It
 * also accepts every pixel type.
 */
using System.Windows;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing
{
    [Function("__NOPNOP")]
    public class __NOPNOP : ImageProcessingFunction1In1Out
    {
        protected override void ExecuteImageAccessor2d(ImageAccessor input, ImageAccessor output)
        {
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true;
        }
    }
}
