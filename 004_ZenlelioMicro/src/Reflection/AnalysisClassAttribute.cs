/*
 * Plug-in attribute that marks a class as an analysis class under a key and records a Type with
 * it, saved to the XML attribute "Type" as PropertyConverter's invariant type string. Loading
 * resolves it with Type.GetType. A missing attribute falls back to the name of System.Double, and
 * a name that cannot be resolved leaves Type null.
 */
using System;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Reflection
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisClassAttribute : PlugInAttribute
    {

        /// <summary>
        /// Passes only the attribute type to the base, so Type stays null until it is set or
        /// loaded.
        /// </summary>
        internal AnalysisClassAttribute()
            : base(typeof(AnalysisClassAttribute))
        {
        }

        public AnalysisClassAttribute(string key, Type type)
            : base(typeof(AnalysisClassAttribute), key)
        {
            Type = type;
        }

        public Type Type
        {
            get;
            set;
        }



        protected override void OnSaveToXml(Zenlelio.Micro.IXStorage storage)
        {
            base.OnSaveToXml(storage);
            storage.SetAttributeValue("Type", PropertyConverter.GetInvariantStringFromType(Type));
        }

        protected override void OnLoadFromXml(Zenlelio.Micro.IXStorage storage)
        {
            base.OnLoadFromXml(storage);
            Type = Type.GetType(storage.GetAttributeValue("Type", typeof(double).ToString()));
        }
    }
}
