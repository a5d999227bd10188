/*
 * Plug-in attribute that marks a class as an analysis channel under a key and records a Type with
 * it. Saving writes the type to the XML attribute "Type" as PropertyConverter's invariant type
 * string. Loading resolves it with Type.GetType, and a missing attribute falls back to
 * System.Double.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Reflection {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisChannelAttribute : PlugInAttribute
    {
        internal AnalysisChannelAttribute()
            : base(typeof(AnalysisChannelAttribute))
        {
        }

        public AnalysisChannelAttribute(string key, Type type)
            : base(typeof(AnalysisChannelAttribute), key)
        {
            Type = type;
        }

        public Type Type { get; set; }



        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);
            storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);
            // Type.GetType here is the static System.Type method, reached through the property's
            // type name. It returns null for a name it cannot resolve, which leaves Type null.
            Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
        }
    }
}
