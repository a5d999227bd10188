/*
 * Registers ImageJMacro as an image-processing function under the key "__ImageJMacro__", allowed
 * to process in place but not ROIs.
 */
using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Extensions.ImageJ
{
    [Function(FunctionKey)]
    [ImageProcessing(0, 1, 0, 1, AffectedImageParts.Unspecified, CanProcessInPlace = true, CanProcessRois = false)]
    public class ImageJMacroFunction : ImageJFunction<ImageJMacro>
    {
        internal const string FunctionKey = "__ImageJMacro__";
    }
}
