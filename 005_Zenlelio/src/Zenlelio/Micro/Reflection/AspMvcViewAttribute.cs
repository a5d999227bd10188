using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     ASP.NET MVC attribute. Indicates property, parameter, or method return value which is
    ///     expected to contain the name of the view.
    ///     Use this attribute for custom wrappers similar to System.Web.Mvc.Controller.View(String, String).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
    public sealed class AspMvcViewAttribute : PathReferenceAttribute
    {
        /// <summary>
        /// Derives from PathReferenceAttribute, so lookups for that base type also match this
        /// attribute. Only methods and parameters may carry it.
        /// </summary>
        public AspMvcViewAttribute() { }
    }
}
