/*
 * States which pixel type an image-processing primitive gives its output (OutputPixelTypes).
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class OutputPixelTypeAttribute : Attribute
    {
        public OutputPixelTypes Type { get; set; }
    }
}
