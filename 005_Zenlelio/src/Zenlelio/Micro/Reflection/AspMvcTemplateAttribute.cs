using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     ASP.NET MVC attribute. Indicates property, parameter, or method return value which is
    ///     expected to contain the name of the template.
    ///     Use this attribute for custom wrappers similar to
    ///     System.ComponentModel.DataAnnotations.UIHintAttribute(System.String).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcTemplateAttribute : Attribute { }
}
