/*
 * Marks a setup property that the setup's XML constructor (its load from XML) sets.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class XmlConstructorAttribute : Attribute
    {
    }
}
