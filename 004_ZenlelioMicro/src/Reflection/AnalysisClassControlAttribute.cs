/*
 * Plug-in attribute that pairs an analysis class type with a control type. Each is written to XML
 * as an assembly-qualified name only when set, and read back only when its attribute is present
 * and non-empty. Loading therefore never clears a value that the storage lacks.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Reflection {
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisClassControlAttribute : PlugInAttribute
    {
        public AnalysisClassControlAttribute()
            : base(typeof(AnalysisClassControlAttribute))
        {
        }

        public AnalysisClassControlAttribute(string key, Type type, Type controlType)
            : base(typeof(AnalysisClassControlAttribute), key)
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
            // Each type is written on its own, so an attribute with only a control type saves just
            // ControlType.
            if (Type != null)
            {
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
                // A name that no longer resolves makes Type.GetType return null, and that null
                // replaces the previous value.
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
