/*
 * Gives a parameter of an image-processing primitive its group name and help line (HTML text).
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class ParameterInfoAttribute : Attribute
    {
        public string groupName;

        public string helpLine;
    }
}
