/*
 * Records an optional temperature and an optional pressure, kept as nullable fields outside the
 * base value store. Because of that, the class overrides cloning, loading and saving itself.
 * Cloning copies both fields, loading sets a field when its element appears, and saving writes an
 * element only for a field that has a value.
 */
namespace Zenlelio.Micro.Metadata
{
    public class LinkamRecordingEventMetadata : MetadataStore
    {
        /// <summary>
        /// Null means the value was never set or loaded, which is distinct from 0.
        /// </summary>
        private double? temperature;
        private double? pressure;

        public double? Temperature
        {
            get { return this.temperature; }
            set { this.temperature = value; }
        }

        public double? Pressure
        {
            get { return this.pressure; }
            set { this.pressure = value; }
        }
        
        public LinkamRecordingEventMetadata Clone()
        {
            LinkamRecordingEventMetadata clone = new LinkamRecordingEventMetadata();
            this.AddClonedItems(clone);
            return clone;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            base.AddClonedItems(store);

            LinkamRecordingEventMetadata clone = store as LinkamRecordingEventMetadata;
            if (clone != null)
            {
                clone.temperature = this.temperature;
                clone.pressure = this.pressure;
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (base.LoadSingleElement(st1))
            {
                return true;
            }

            bool loaded = true;
            switch (st1.Name)
            {
                case ("Temperature"):
                    // 0 is passed as the fallback, so an element that is present always yields a
                    // value, never null.
                    this.temperature = st1.GetValue(0d);
                    break;
                case ("Pressure"):
                    this.pressure = st1.GetValue(0d);
                    break;
                default:
                    loaded = false;
                    break;
            }
            return loaded;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
            
            if (this.temperature.HasValue)
            {
                // Written with a formatting argument of 3. A null field writes no element at all,
                // so loading the result into a new instance leaves that field null.
                st.SetFormattedElementValue("Temperature", this.temperature.Value, 3);
            }

            if (this.pressure.HasValue)
            {
                st.SetFormattedElementValue("Pressure", this.pressure.Value, 3);
            }
        }

        protected override string[] GetSchemaPath()
        {
            return new string[] { "LinkamRecordingEvent" };
        }
    }
}
