/*
 * Marks a property of an image-processing primitive as a parameter: the parameter set it belongs
 * to, whether the user interface shows it, and its place in the order.
 */
using System;

namespace Zenlelio.Micro.Processing.Primitives
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class FunctionParameterAttribute : Attribute
    {
        public string ParameterSetName { get; set; }

        public bool ShowInUI { get; set; }

        public int Order { get; set; }
    }
}
