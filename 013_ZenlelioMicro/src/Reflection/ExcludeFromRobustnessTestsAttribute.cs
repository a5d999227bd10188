/*
 * Marks a property that tests which set every property to extreme values leave out, with the
 * reason.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ExcludeFromRobustnessTestsAttribute : Attribute
    {
        public ExcludeFromRobustnessTestsAttribute(string reason)
        {
            this.Reason = reason;
        }

        public string Reason { get; private set; }
    }
}
