/*
 * Names the device parameter that a setup property reads and writes.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class SettingParameterAttribute : Attribute
    {
        public SettingParameterAttribute(string parameterName)
        {
            this.ParameterName = parameterName;
        }

        public string ParameterName { get; private set; }
    }
}
