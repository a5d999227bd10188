/*
 * Marks a sub hardware manager that the hardware manager loads: the order in which the managers
 * are created (lower first) and the static property that returns the manager's single instance.
 */
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Hardware
{
    /// <summary>
    /// Carries a sub hardware manager's creation order and instance property name, and persists
    /// both as the XML attributes InstantiationOrder and InstanceProperty beside what
    /// PlugInAttribute itself saves and loads.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SubHardwareManagerAttribute : PlugInAttribute
    {
        public SubHardwareManagerAttribute(int instantiationOrder)
            : this(instantiationOrder, "Instance")
        {
        }

        public SubHardwareManagerAttribute(int instantiationOrder, string instanceProperty)
            : base(typeof(SubHardwareManagerAttribute))
        {
            this.InstantiationOrder = instantiationOrder;
            this.InstanceProperty = instanceProperty;
        }

        /// <summary>
        /// Leaves InstantiationOrder at 0 and InstanceProperty at "Instance", the values
        /// OnLoadFromXml falls back to when an attribute is absent.
        /// </summary>
        internal SubHardwareManagerAttribute()
            : base(typeof(SubHardwareManagerAttribute))
        {
            this.InstanceProperty = "Instance";
        }

        public int InstantiationOrder { get; private set; }

        public string InstanceProperty { get; private set; }

        protected override void OnLoadFromXml(IXStorage st)
        {
            base.OnLoadFromXml(st);
            // Missing attributes read as order 0 and property "Instance", so an empty storage
            // gives the state of the internal constructor.
            this.InstantiationOrder = st.GetAttributeValue("InstantiationOrder", 0);
            this.InstanceProperty = st.GetAttributeValue("InstanceProperty", "Instance");
        }

        protected override void OnSaveToXml(IXStorage st)
        {
            base.OnSaveToXml(st);
            // These names must match those read in OnLoadFromXml, or saved values come back as
            // defaults.
            st.SetAttributeValue("InstantiationOrder", this.InstantiationOrder);
            st.SetAttributeValue("InstanceProperty", this.InstanceProperty);
        }
    }
}
