namespace Zenlelio.Micro.Extensions.ImageJ
{
    using Zenlelio.Micro.Processing;
    using Zenlelio.Micro.Reflection;

    /// <summary>Function that runs an ImageJ Java class on an image.</summary>
    [Function(FunctionKey)]
    [ImageProcessing(1, 1, CanProcessRois = false, CanProcessInPlace = true)]
    public class ImageJJavaClassFunction : ImageJFunction<ImageJJavaClass>
    {
        /// <summary>
        /// function key
        /// </summary>
        internal const string FunctionKey = "__ImageJJavaClass__";
    }
}
