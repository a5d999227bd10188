/*
 * Plug-in attribute that links a key to a viewer type. The type is written to XML by its
 * assembly-qualified name, read back only as a string, and turned into a Type on the first
 * ViewerType read.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    public sealed class ViewControlAttribute : PlugInAttribute
    {
        private Type viewerType;

        /// <summary>
        /// Used for deserialization.
        /// </summary>
        private string viewerTypeString;

        public ViewControlAttribute(string key, Type viewerType)
            : base(typeof(ViewControlAttribute), key)
        {
            this.viewerType = viewerType;  
        }

        internal ViewControlAttribute()
        : base(typeof(ViewControlAttribute))
        {
        }

        public Type ViewerType
        {
            get
            {
                if (viewerType == null && !String.IsNullOrEmpty(viewerTypeString))
                {
                    // With throwOnError false, a name that cannot be resolved yields null, so the
                    // lookup is tried again on each read.
                    viewerType = Type.GetType(viewerTypeString, false);
                }

                return viewerType;
            }
        }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            // A resolved type wins; otherwise the unresolved name is written back unchanged, so a
            // save after a failed lookup keeps it.
            if (this.viewerType != null)
            {
                storage.SetAttributeValue("ViewerType", this.ViewerType.AssemblyQualifiedName);
            }
            else if (!String.IsNullOrEmpty(this.viewerTypeString))
            {
                storage.SetAttributeValue("ViewerType", this.viewerTypeString);
            }
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            this.viewerTypeString = storage.GetAttributeValue("ViewerType", null);
        }
    }
}
