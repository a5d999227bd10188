/*
 * Describes one incubation sensor. IsEnabled, TargetValue and Value live in the inherited value
 * store, while Name is kept in a plain field and persisted as an XML attribute. The two
 * WithSensorName properties pair the name with a value only when that value is set.
 */
namespace Zenlelio.Micro.Metadata
{
    public class IncubationSensorMetadata : MetadataStore
    {
        /// <summary>
        /// Not stored through GetValue/SetValue, so cloning, loading and saving handle it by hand
        /// below.
        /// </summary>
        private string name;

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public bool IsEnabled
        {
            get { return this.GetValue<bool>("IsEnabled", false); }
            set { this.SetValue("IsEnabled", value); }
        }

        public double TargetValue
        {
            // NaN marks a target value that has never been set, and the WithSensorName properties
            // rely on that.
            get { return this.GetValue<double>("TargetValue", double.NaN); }
            set { this.SetValue("TargetValue", value); }
        }

        public double Value
        {
            get { return this.GetValue<double>("Value", double.NaN); }
            set { this.SetValue("Value", value); }
        }
		
        public object TargetValueWithSensorName
        {
            get
            {
                double d = TargetValue;
                // For the name "Heater" and the value 5.0 this returns an array holding "Heater:
                // {1}" and 5.0; an unset (NaN) value gives an empty string instead.
                if(!double.IsNaN(d))
                    return new object[] { this.name + ": {1}", d };
                return string.Empty;
            }
        }
        public object ValueWithSensorName
        {
            get
            {
                double d = Value;
                if(!double.IsNaN(d))
                    return new object[] { this.name + ": {1}", d };
                return string.Empty;
            }
        }

        public IncubationSensorMetadata Clone()
        {
            IncubationSensorMetadata imcm = new IncubationSensorMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);
            IncubationSensorMetadata evi = store as IncubationSensorMetadata;
            if (evi != null)
            {
                // Copied here because the name is kept outside the value store.
                evi.name = name;
            }
        }
        protected override void LoadFromXmlCore(IXStorage st)
        {
            base.LoadFromXmlCore(st);
            // A missing Name attribute leaves the name as an empty string.
            this.name = st.GetAttributeValue("Name", string.Empty);
        }
        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            // A null or empty name writes no attribute, and loading then yields an empty string.
            if (!string.IsNullOrEmpty(this.name))
                st.SetAttributeValue("Name", name);
        }
    }
}
