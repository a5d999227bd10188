/*
 * Names the helper setup that a class loads and saves, and the context in which it does.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class HelperSetupAttribute : ExperimentBlockAttribute
    {
        public HelperSetupAttribute()
        {
        }

        public HelperSetupAttribute(string setupName)
            : base(setupName)
        {
        }

        public HelperSetupAttribute(string setupName, ContextMode context)
            : base(setupName, context)
        {
        }

        public string SetupName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
