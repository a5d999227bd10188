using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     Indicates that a parameter is a path to a file or a folder within a web project.
    ///     Base of the ASP.NET MVC view attributes (AspMvcViewAttribute), so lookups for this type
    ///     also match them.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class PathReferenceAttribute : Attribute
    {
        public PathReferenceAttribute() { }
    }
}
