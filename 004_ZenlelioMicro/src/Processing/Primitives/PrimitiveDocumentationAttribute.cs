/*
 * Points from an image-processing primitive to its help: the help topics and the page address.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PrimitiveDocumentationAttribute : Attribute
    {
        public string Topics { get; set; }

        public string Uri { get; set; }
    }
}
