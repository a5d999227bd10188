/*
 * Plug-in attribute that pairs an analysis channel type with a control type, both saved to XML as
 * assembly-qualified names. Saving skips either property when it is null. Loading sets a property
 * only when its attribute is present and non-empty, so a missing value leaves the current one in
 * place.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Reflection {
    /// <summary>
    /// Atttribute used to describe a <see cref="IAnalysisChannel"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisChannelControlAttribute : PlugInAttribute
    {
        /// <summary>
        /// Leaves both types null; only the constructor that takes a key sets them.
        /// </summary>
        public AnalysisChannelControlAttribute()
            : base(typeof(AnalysisChannelControlAttribute))
        {
        }

        public AnalysisChannelControlAttribute(string key, Type type, Type controlType)
            : base(typeof(AnalysisChannelControlAttribute), key)
        {
            Type = type;
            ControlType = controlType;
        }

        private Type controlType;

        public Type ControlType
        {
            get
            {
                return controlType;
            }
            set
            {
                controlType = value;
            }
        }

        private Type type;

        public Type Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);
            if (Type != null)
            {
                // An assembly-qualified name lets Type.GetType find the type in its own assembly
                // on loading, not only in the calling assembly or mscorlib.
                storage.SetAttributeValue("Type", Type.AssemblyQualifiedName);
            }
            if (ControlType != null)
            {
                storage.SetAttributeValue("ControlType", ControlType.AssemblyQualifiedName);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);
            string typeName = storage.GetAttributeValue("Type", null);
            if (!string.IsNullOrEmpty(typeName))
            {
                // Type.GetType returns null for a name it cannot resolve, so Type can become null
                // here even though the attribute was present.
                Type = Type.GetType(typeName);
            }
            typeName = storage.GetAttributeValue("ControlType", null);
            if (!string.IsNullOrEmpty(typeName))
            {
                ControlType = Type.GetType(typeName);
            }
        }
    }
}
