namespace Zenlelio.Micro.Metadata {

    /// <summary>
    /// Metadata of the environment conditions.
    /// </summary>
    public class InformationEnvironmentMetadata : MetadataStore {
        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        /// <value>
        /// The temperature.
        /// </value>
        public double Temperature {
            get {
                // NaN means no temperature was stored; a stored value, zero included, is returned
                // as it is.
                return this.GetValue("Temperature", double.NaN);
            }

            set {
                // Values go into the base store under a fixed key, which must match the getter's
                // key for the value to be read back.
                this.SetValue("Temperature", value);
            }
        }

        /// <summary>
        /// Gets or sets the air pressure.
        /// </summary>
        /// <value>
        /// The air pressure.
        /// </value>
        public double AirPressure {
            get {
                return this.GetValue("AirPressure", double.NaN);
            }

            set {
                this.SetValue("AirPressure", value);
            }
        }

        /// <summary>
        /// Gets or sets the humidity.
        /// </summary>
        /// <value>
        /// The humidity.
        /// </value>
        public double Humidity {
            get {
                return this.GetValue("Humidity", double.NaN);
            }

            set {
                this.SetValue("Humidity", value);
            }
        }

        /// <summary>
        /// Gets or sets the CO2 percent.
        /// </summary>
        /// <value>
        /// The CO2 percent.
        /// </value>
        public double CO2Percent {
            get {
                return this.GetValue("CO2Percent", double.NaN);
            }

            set {
                this.SetValue("CO2Percent", value);
            }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>
        /// The cloned instance.
        /// </returns>
        public new InformationEnvironmentMetadata Clone() {
            InformationEnvironmentMetadata result = new InformationEnvironmentMetadata();
            // Only the base store items exist here, so copying them clones all four values.
            this.AddClonedItems(result);
            return result;
        }

        /// <summary>
        /// Gets the schema path.
        /// </summary>
        /// <returns>
        /// The schema path.
        /// </returns>
        protected override string[] GetSchemaPath() {
            return new string[] { "Environment" };
        }
    }
}
