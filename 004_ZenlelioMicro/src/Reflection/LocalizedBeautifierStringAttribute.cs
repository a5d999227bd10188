/*
 * Names the localization key of the readable text of an enumeration member.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class LocalizedBeautifierStringAttribute : Attribute
    {
        public LocalizedBeautifierStringAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
