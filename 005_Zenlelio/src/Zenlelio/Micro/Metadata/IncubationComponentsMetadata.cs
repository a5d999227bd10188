/*
 * Collects twelve incubation sensor entries, each an IncubationSensorMetadata in its own field.
 * The entries are four temperature channels, a calibration sensor, a humidity sensor, an air
 * heater channel, CO2 and O2 channels, a temperature switch and two switch channels. Every entry
 * is created lazily by its property, and the same twelve fields drive cloning, clearing, loading
 * and saving through the MetadataStore hooks, base first. Each entry loads from and saves to the
 * XML element named exactly like its property.
 */
namespace Zenlelio.Micro.Metadata
{
    public class IncubationComponentsMetadata : MetadataStore
    {
        #region Member
		/// <summary>
		/// Each of the twelve fields stays null until its property is read or its element is
		/// loaded; null means the sensor has no entry, and the entry is then skipped on clone and
		/// save.
		/// </summary>
		private IncubationSensorMetadata mtbIncubationTemperatureChannel1;
		private IncubationSensorMetadata mtbIncubationTemperatureChannel2;
		private IncubationSensorMetadata mtbIncubationTemperatureChannel3;
		private IncubationSensorMetadata mtbIncubationTemperatureChannel4;
		private IncubationSensorMetadata mtbIncubationCalibrationSensor;
		private IncubationSensorMetadata mtbIncubationHumiditySensor;
		private IncubationSensorMetadata mtbIncubationAirHeaterChannel;
		private IncubationSensorMetadata mtbIncubationCO2Channel;
		private IncubationSensorMetadata mtbIncubationO2Channel;
		private IncubationSensorMetadata mtbIncubationTemperatureSwitch;
		private IncubationSensorMetadata mtbIncubationTemperatureSwitchChannel1;
		private IncubationSensorMetadata mtbIncubationTemperatureSwitchChannel2;

        #endregion // Member

        #region Properties

        public IncubationSensorMetadata MTBIncubationTemperatureChannel1
        {
            get
            {
                // The first read creates an empty sensor entry, so a caller can set IsEnabled or
                // Value on it directly; the class has no Has flags, so from then on the entry is
                // cloned and saved like a real one.
                if (this.mtbIncubationTemperatureChannel1 == null)
                    this.mtbIncubationTemperatureChannel1 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureChannel1;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureChannel2
        {
            get
            {
                // Returns the same instance on every read until ClearCore drops it, after which a
                // new empty entry is made.
                if (this.mtbIncubationTemperatureChannel2 == null)
                    this.mtbIncubationTemperatureChannel2 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureChannel2;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureChannel3
        {
            get
            {
                if (this.mtbIncubationTemperatureChannel3 == null)
                    this.mtbIncubationTemperatureChannel3 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureChannel3;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureChannel4
        {
            get
            {
                if (this.mtbIncubationTemperatureChannel4 == null)
                    this.mtbIncubationTemperatureChannel4 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureChannel4;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationCalibrationSensor
        {
            get
            {
                // The calibration sensor is created and persisted the same way as the temperature
                // channels; only its field and element name differ.
                if (this.mtbIncubationCalibrationSensor == null)
                    this.mtbIncubationCalibrationSensor = new IncubationSensorMetadata();
                return this.mtbIncubationCalibrationSensor;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationHumiditySensor
        {
            get
            {
                if (this.mtbIncubationHumiditySensor == null)
                    this.mtbIncubationHumiditySensor = new IncubationSensorMetadata();
                return this.mtbIncubationHumiditySensor;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationAirHeaterChannel
        {
            get
            {
                if (this.mtbIncubationAirHeaterChannel == null)
                    this.mtbIncubationAirHeaterChannel = new IncubationSensorMetadata();
                return this.mtbIncubationAirHeaterChannel;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationCO2Channel
        {
            get
            {
                if (this.mtbIncubationCO2Channel == null)
                    this.mtbIncubationCO2Channel = new IncubationSensorMetadata();
                return this.mtbIncubationCO2Channel;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationO2Channel
        {
            get
            {
                // The O2 and CO2 channels have separate fields, so reading one never creates or
                // changes the other.
                if (this.mtbIncubationO2Channel == null)
                    this.mtbIncubationO2Channel = new IncubationSensorMetadata();
                return this.mtbIncubationO2Channel;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureSwitch
        {
            get
            {
                // The switch entry and its two channel entries are three separate objects;
                // creating one does not create the others.
                if (this.mtbIncubationTemperatureSwitch == null)
                    this.mtbIncubationTemperatureSwitch = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureSwitch;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureSwitchChannel1
        {
            get
            {
                if (this.mtbIncubationTemperatureSwitchChannel1 == null)
                    this.mtbIncubationTemperatureSwitchChannel1 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureSwitchChannel1;
            }
        }
		
        public IncubationSensorMetadata MTBIncubationTemperatureSwitchChannel2
        {
            get
            {
                if (this.mtbIncubationTemperatureSwitchChannel2 == null)
                    this.mtbIncubationTemperatureSwitchChannel2 = new IncubationSensorMetadata();
                return this.mtbIncubationTemperatureSwitchChannel2;
            }
        }
		

        #endregion //Properties

        #region IXPersistable Members

        /// <summary>
        /// Starts from an empty instance, so any entry that is null here stays null in the copy.
        /// </summary>
        public IncubationComponentsMetadata Clone()
        {
            IncubationComponentsMetadata imcm = new IncubationComponentsMetadata();
            this.AddClonedItems(imcm);
            return imcm;
        }
        protected override void ClearCore()
        {
            // After the base is cleared, all twelve entries are dropped; the next property read
            // creates a fresh empty entry rather than bringing back the old one.
            base.ClearCore();
			// Assigning null rather than clearing each entry means that sensor objects handed out
			// earlier keep their values but are no longer part of this object.
			this.mtbIncubationTemperatureChannel1 = null;
			this.mtbIncubationTemperatureChannel2 = null;
			this.mtbIncubationTemperatureChannel3 = null;
			this.mtbIncubationTemperatureChannel4 = null;
			this.mtbIncubationCalibrationSensor = null;
			this.mtbIncubationHumiditySensor = null;
			this.mtbIncubationAirHeaterChannel = null;
			this.mtbIncubationCO2Channel = null;
			this.mtbIncubationO2Channel = null;
			this.mtbIncubationTemperatureSwitch = null;
			this.mtbIncubationTemperatureSwitchChannel1 = null;
			this.mtbIncubationTemperatureSwitchChannel2 = null;
        }

        protected override void AddClonedItems(MetadataStore store)
        {
            // Base items are copied first, then the entries in the order the fields are declared.
            base.AddClonedItems(store);

            // If the target is not an IncubationComponentsMetadata, the cast gives null and only
            // the base items are copied.
            IncubationComponentsMetadata evi = store as IncubationComponentsMetadata;
            if (evi != null)
            {
                // Each entry is copied through IncubationSensorMetadata.Clone, which also carries
                // over its Name, so the copy can be changed without touching this instance.
                if (this.mtbIncubationTemperatureChannel1 != null)
                    evi.mtbIncubationTemperatureChannel1 = this.mtbIncubationTemperatureChannel1.Clone();
                if (this.mtbIncubationTemperatureChannel2 != null)
                    evi.mtbIncubationTemperatureChannel2 = this.mtbIncubationTemperatureChannel2.Clone();
                if (this.mtbIncubationTemperatureChannel3 != null)
                    evi.mtbIncubationTemperatureChannel3 = this.mtbIncubationTemperatureChannel3.Clone();
                if (this.mtbIncubationTemperatureChannel4 != null)
                    evi.mtbIncubationTemperatureChannel4 = this.mtbIncubationTemperatureChannel4.Clone();
                if (this.mtbIncubationCalibrationSensor != null)
                    evi.mtbIncubationCalibrationSensor = this.mtbIncubationCalibrationSensor.Clone();
                if (this.mtbIncubationHumiditySensor != null)
                    evi.mtbIncubationHumiditySensor = this.mtbIncubationHumiditySensor.Clone();
                if (this.mtbIncubationAirHeaterChannel != null)
                    evi.mtbIncubationAirHeaterChannel = this.mtbIncubationAirHeaterChannel.Clone();
                if (this.mtbIncubationCO2Channel != null)
                    evi.mtbIncubationCO2Channel = this.mtbIncubationCO2Channel.Clone();
                if (this.mtbIncubationO2Channel != null)
                    evi.mtbIncubationO2Channel = this.mtbIncubationO2Channel.Clone();
                if (this.mtbIncubationTemperatureSwitch != null)
                    evi.mtbIncubationTemperatureSwitch = this.mtbIncubationTemperatureSwitch.Clone();
                if (this.mtbIncubationTemperatureSwitchChannel1 != null)
                    evi.mtbIncubationTemperatureSwitchChannel1 = this.mtbIncubationTemperatureSwitchChannel1.Clone();
                if (this.mtbIncubationTemperatureSwitchChannel2 != null)
                    evi.mtbIncubationTemperatureSwitchChannel2 = this.mtbIncubationTemperatureSwitchChannel2.Clone();
            }
        }

        protected override bool LoadSingleElement(IXStorage st1)
        {
            // The base gets the first chance; only element names it does not claim reach the
            // switch.
            if (base.LoadSingleElement(st1))
                return true;
            bool isMine = true;
            switch (st1.Name)
            {
				// Each case name matches its property name, and loading goes through the property,
				// so the entry is created before its data is read in.
				case "MTBIncubationTemperatureChannel1":
                    st1.LoadElementData(this.MTBIncubationTemperatureChannel1);
                    break;
				case "MTBIncubationTemperatureChannel2":
                    st1.LoadElementData(this.MTBIncubationTemperatureChannel2);
                    break;
				case "MTBIncubationTemperatureChannel3":
                    st1.LoadElementData(this.MTBIncubationTemperatureChannel3);
                    break;
				case "MTBIncubationTemperatureChannel4":
                    st1.LoadElementData(this.MTBIncubationTemperatureChannel4);
                    break;
				case "MTBIncubationCalibrationSensor":
                    st1.LoadElementData(this.MTBIncubationCalibrationSensor);
                    break;
				case "MTBIncubationHumiditySensor":
                    st1.LoadElementData(this.MTBIncubationHumiditySensor);
                    break;
				case "MTBIncubationAirHeaterChannel":
                    st1.LoadElementData(this.MTBIncubationAirHeaterChannel);
                    break;
				case "MTBIncubationCO2Channel":
                    st1.LoadElementData(this.MTBIncubationCO2Channel);
                    break;
				case "MTBIncubationO2Channel":
                    st1.LoadElementData(this.MTBIncubationO2Channel);
                    break;
				case "MTBIncubationTemperatureSwitch":
                    st1.LoadElementData(this.MTBIncubationTemperatureSwitch);
                    break;
				case "MTBIncubationTemperatureSwitchChannel1":
                    st1.LoadElementData(this.MTBIncubationTemperatureSwitchChannel1);
                    break;
				case "MTBIncubationTemperatureSwitchChannel2":
                    st1.LoadElementData(this.MTBIncubationTemperatureSwitchChannel2);
                    break;
                // Any other element name returns false, which tells the caller the element was not
                // handled here.
                default:
                    isMine = false;
                    break;
            }
            return isMine;
        }

        protected override void SaveToXmlCore(IXStorage st)
        {
            base.SaveToXmlCore(st);
			// The backing fields are passed, so saving does not create entries that were never
			// read or loaded; each saved name must match a load case, or that entry would not be
			// read back.
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel1", this.mtbIncubationTemperatureChannel1);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel2", this.mtbIncubationTemperatureChannel2);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel3", this.mtbIncubationTemperatureChannel3);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureChannel4", this.mtbIncubationTemperatureChannel4);
			st.SaveElementDataOrRemoveElement("MTBIncubationCalibrationSensor", this.mtbIncubationCalibrationSensor);
			st.SaveElementDataOrRemoveElement("MTBIncubationHumiditySensor", this.mtbIncubationHumiditySensor);
			st.SaveElementDataOrRemoveElement("MTBIncubationAirHeaterChannel", this.mtbIncubationAirHeaterChannel);
			st.SaveElementDataOrRemoveElement("MTBIncubationCO2Channel", this.mtbIncubationCO2Channel);
			st.SaveElementDataOrRemoveElement("MTBIncubationO2Channel", this.mtbIncubationO2Channel);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitch", this.mtbIncubationTemperatureSwitch);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitchChannel1", this.mtbIncubationTemperatureSwitchChannel1);
			st.SaveElementDataOrRemoveElement("MTBIncubationTemperatureSwitchChannel2", this.mtbIncubationTemperatureSwitchChannel2);
        }

        #endregion
    }
}
