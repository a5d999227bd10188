/*
 * Plug-in attribute that names a control type for selecting analysis classes and whether that
 * selection allows a hierarchy. ControlType is saved as an assembly-qualified name and
 * AllowHierarchy as a value. Both are read back on load.
 */
using System;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// Attribute used to describe a control for selecting analysis classes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AnalysisClassSelectControlAttribute : PlugInAttribute
    {
        public AnalysisClassSelectControlAttribute()
            : base(typeof(AnalysisClassSelectControlAttribute))
        {
        }

        public AnalysisClassSelectControlAttribute(string key, Type controlType,bool allowHierarchy)
            : base(typeof(AnalysisClassSelectControlAttribute), key)
        {
            ControlType = controlType;
            AllowHierarchy = allowHierarchy;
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

        private bool allowHierarchy;

        public bool AllowHierarchy
        {
            get
            {
                return allowHierarchy;
            }
            set
            {
                allowHierarchy = value;
            }
        }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);
            if (ControlType != null)
            {
                storage.SetAttributeValue("ControlType", ControlType.AssemblyQualifiedName);
            }
            // AllowHierarchy is written only when ControlType is set, so without a control type
            // nothing is saved for it and it loads as false.
            if (ControlType != null)
            {
                storage.SetAttributeValue("AllowHierarchy", AllowHierarchy);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);
            // A missing or empty ControlType leaves the current value, and a name that cannot be
            // resolved sets it to null.
            string typeName = storage.GetAttributeValue("ControlType", null);
            if (!string.IsNullOrEmpty(typeName))
            {
                ControlType = Type.GetType(typeName);
            }
            // A missing AllowHierarchy attribute reads as false and overwrites any value set
            // before loading.
            AllowHierarchy = storage.GetAttributeValue("AllowHierarchy", false);
        }
    }
}
