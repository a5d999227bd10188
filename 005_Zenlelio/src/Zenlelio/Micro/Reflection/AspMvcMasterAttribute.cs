using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    ///     ASP.NET MVC attribute. Indicates property, parameter, or method return value which is
    ///     expected to contain the name of the master view.
    ///     Use this attribute for custom wrappers similar to System.Web.Mvc.Controller.View(String, String).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class AspMvcMasterAttribute : Attribute
    {
        /// <summary>
        /// A marker with no state. AttributeUsage lists Parameter alone, so only parameters can
        /// carry it.
        /// </summary>
        public AspMvcMasterAttribute() { }
    }
}
