/*
 * Describes one feature column header as a name and a measure unit, raising PropertyChanged
 * whenever either property is assigned. Through IXPersistable, it reads and writes both as the XML
 * attributes Name and Unit. The constructors assign through the properties, so Unit starts as
 * pixel unless a unit is given.
 */
using System;

namespace Zenlelio.Micro.Analyzing
{
    /// <summary>
    /// The feature header descriptor
    /// </summary>
    [Serializable]
    public class FeatureHeaderDescriptor : System.ComponentModel.INotifyPropertyChanged, IXPersistable
    {
        private string name; public string Name { get { return this.name; } set { this.name = value; this.OnPropertyChanged("Name"); } }
        private MeasureUnit unit; public MeasureUnit Unit { get { return this.unit; } set { this.unit = value; this.OnPropertyChanged("Unit"); } }

        /// <summary>
        /// Initializes a new instance of the FeatureHeaderDescriptor class.
        /// </summary>
        public FeatureHeaderDescriptor()
        {
            this.Unit = MeasureUnit.pixel;
        }

        /// <summary>
        /// Initializes a new instance of the FeatureHeaderDescriptor class.
        /// </summary>
        /// <param name="name">The name.</param>
        public FeatureHeaderDescriptor(string name)
        {
            this.Name = name;
            this.Unit = MeasureUnit.pixel;
        }

        /// <summary>
        /// Initializes a new instance of the FeatureHeaderDescriptor class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="unit">The unit.</param>
        public FeatureHeaderDescriptor(string name, MeasureUnit unit)
        {
            this.Name = name;
            this.Unit = unit;
        }

        void IXPersistable.LoadFromXml(IXStorage st)
        {
            this.Name = st.GetAttributeValue("Name", string.Empty);
            // The unit value passed here is um, not the pixel that the constructors start with.
            // Both properties are set through their setters, so loading raises two PropertyChanged
            // events.
            this.Unit = st.GetConvertedAttributeValue("Unit", MeasureUnit.um);
        }

        void IXPersistable.SaveToXml(IXStorage st)
        {
            st.SetAttributeValue("Name", this.Name);
            st.SetConvertedAttributeValue("Unit", this.Unit);
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The null test skips raising the event when nobody is subscribed, which is always the
            // case while a constructor runs.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
