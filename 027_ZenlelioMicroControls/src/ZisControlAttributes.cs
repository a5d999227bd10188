using System;
namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Attribute for attaching indications if and advanced detector mode is supported or not.
    /// Attribute is attached to the control. In the advanced mode only enabledand visible controls are usedto inquire.
    /// </summary>
    public class ZisSupportsAdvancedModeAttribute : System.Attribute
    {
        /// <summary>
        /// True when the control supports the advanced mode. The value is fixed when the attribute
        /// is applied.
        /// </summary>
        public readonly bool Does;
        public ZisSupportsAdvancedModeAttribute(bool does)
        {
            this.Does = does;
        }
    }

    /// <summary>
    /// Attribute for attaching indications if a control can be in the enabled / disabled state.
    /// Attribute is attached to the control.
    /// </summary>
    public class ZisSupportsEnabledAttribute : System.Attribute
    {
        /// <summary>
        /// True when the control can switch between the enabled and disabled states.
        /// </summary>
        public readonly bool Does;
        public ZisSupportsEnabledAttribute(bool does)
        {
            this.Does = does;
        }
    }
    /// <summary>
    /// Attribute for attaching indications if a control displays an item that has a Info property.
    /// In the advanced mode only enabledand visible controls are used to inquire.
    /// Attribute is attached to the control that has the item, not the item. 
    /// </summary>
    public class ZisSupportsInfoAttribute : System.Attribute
    {
        /// <summary>
        /// True when the item shown by the control has an Info property; this is read from the
        /// control, not the item.
        /// </summary>
        public readonly bool Does;
        public ZisSupportsInfoAttribute(bool does)
        {
            this.Does = does;
        }
    }
    /// <summary>
    /// Attribute for attaching icons to controls. 
    /// Attribute is attached to the control, not the item. 
    /// </summary>
    public class ZisIconAttribute : System.Attribute
    {
        /// <summary>
        /// The icon is given as a Type, not as an image instance.
        /// </summary>
        public readonly System.Type Icon;
        public ZisIconAttribute(System.Type icon)
        {
            this.Icon = icon;
        }
    }

}
