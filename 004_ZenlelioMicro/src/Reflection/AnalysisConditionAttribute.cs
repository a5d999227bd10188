/*
 * Plug-in attribute that marks a class as an analysis condition under a key and records a Type
 * with it. Saving writes the type to the XML attribute "Type" as PropertyConverter's invariant
 * type string. Loading resolves it with Type.GetType and falls back to System.Double when the
 * attribute is missing.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisConditionAttribute : PlugInAttribute
    {
        internal AnalysisConditionAttribute()
            : base(typeof(AnalysisConditionAttribute))
        {
        }

        public AnalysisConditionAttribute(string key, Type type)
            : base(typeof(AnalysisConditionAttribute), key)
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
            // type name. A name it cannot resolve gives null, which leaves Type null.
            Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
        }
    }
}
