/*
 * Marks a type as a graphic manipulator plug-in with a key and a categories string, and persists
 * the categories as an XML attribute alongside the base attribute data.
 */
using System;

namespace Zenlelio.Micro.Reflection
{
    /// <summary>
    /// This attribute describes types that can be used as graphic manipulator plug-ins.
    /// </summary>
    public sealed class GraphicManipulatorAttribute : PlugInAttribute
    {
        public GraphicManipulatorAttribute(String key, String categories) : base( typeof (GraphicManipulatorAttribute), key )
        {
            this.Categories = categories;
        }

        internal GraphicManipulatorAttribute() : base( typeof (GraphicManipulatorAttribute) )
        {
        }

        public String Categories
        {
            get;
            private set;
        }

        protected override void OnSaveToXml(IXStorage storage)
        {
            base.OnSaveToXml(storage);

            // Null or empty categories are not written.
            if (!String.IsNullOrEmpty(this.Categories))
                storage.SetAttributeValue("Categories", this.Categories);
        }

        protected override void OnLoadFromXml(IXStorage storage)
        {
            base.OnLoadFromXml(storage);

            // The current value serves as the default, so a missing attribute leaves Categories
            // unchanged.
            this.Categories = storage.GetAttributeValue("Categories", this.Categories);
        }
    }
}
