// Stand-in for the device host's incubation system (temperature, CO2, O2 and air heater modules): keeps the values it is sent to and reports them as measured.
namespace Zenlelio.Micro.Devices.Compounds
{
    /// <summary>
    /// Exposes incubation module values as properties over the base device's two parameter maps,
    /// with one string key per value. Actual and Current getters read ActualParameters and give 0.0
    /// or false when the key is absent; each Current getter reads the same key as its Actual twin.
    /// Settable properties write to TargetParameters and read the target back, falling back first
    /// to the actual value and then to 0.0 or false. CreateConfiguration supplies an
    /// IncubationConfiguration, and Configuration casts the base configuration to that type, giving
    /// null for any other type.
    /// </summary>
    public class Incubation : LightPathDevice
    {
        public Incubation()
        {
        }

        public Incubation(ComponentId componentId)
            : base(componentId)
        {
        }

        public new IncubationConfiguration Configuration
        {
            get { return base.Configuration as IncubationConfiguration; }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentOxygenModuleChannelConcentration
        {
            get { return GetParameterValue(ActualParameters, "OxygenModuleChannelConcentration", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentCarbonDioxideModuleChannelConcentration
        {
            get { return GetParameterValue(ActualParameters, "CarbonDioxideModuleChannelConcentration", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentAirHeaterModuleChannelTemperature
        {
            get { return GetParameterValue(ActualParameters, "AirHeaterModuleChannelTemperature", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureSwitchModuleChannel1Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel1Temperature", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureSwitchModuleChannel2Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel2Temperature", 0.0); }
        }

        public double ActualTemperatureModuleCalibrationTemperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleCalibrationTemperature", 0.0); }
        }

        public bool ActualTemperatureModuleChannel1Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel1Enabled", false); }
        }

        public bool TemperatureModuleChannel1Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel1Enabled", GetParameterValue(ActualParameters, "TemperatureModuleChannel1Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel1Enabled", value); }
        }

        public double ActualTemperatureModuleChannel1Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel1Temperature", 0.0); }
        }

        public double TemperatureModuleChannel1Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel1Temperature", GetParameterValue(ActualParameters, "TemperatureModuleChannel1Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel1Temperature", value); }
        }

        public bool ActualTemperatureModuleChannel2Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel2Enabled", false); }
        }

        public bool TemperatureModuleChannel2Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel2Enabled", GetParameterValue(ActualParameters, "TemperatureModuleChannel2Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel2Enabled", value); }
        }

        public double ActualTemperatureModuleChannel2Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel2Temperature", 0.0); }
        }

        public double TemperatureModuleChannel2Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel2Temperature", GetParameterValue(ActualParameters, "TemperatureModuleChannel2Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel2Temperature", value); }
        }

        public bool ActualTemperatureModuleChannel3Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel3Enabled", false); }
        }

        public bool TemperatureModuleChannel3Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel3Enabled", GetParameterValue(ActualParameters, "TemperatureModuleChannel3Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel3Enabled", value); }
        }

        public double ActualTemperatureModuleChannel3Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel3Temperature", 0.0); }
        }

        public double TemperatureModuleChannel3Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel3Temperature", GetParameterValue(ActualParameters, "TemperatureModuleChannel3Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel3Temperature", value); }
        }

        public bool ActualTemperatureModuleChannel4Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel4Enabled", false); }
        }

        public bool TemperatureModuleChannel4Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel4Enabled", GetParameterValue(ActualParameters, "TemperatureModuleChannel4Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel4Enabled", value); }
        }

        public double ActualTemperatureModuleChannel4Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel4Temperature", 0.0); }
        }

        public double TemperatureModuleChannel4Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureModuleChannel4Temperature", GetParameterValue(ActualParameters, "TemperatureModuleChannel4Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureModuleChannel4Temperature", value); }
        }

        public bool ActualOxygenModuleChannelEnabled
        {
            get { return GetParameterValue(ActualParameters, "OxygenModuleChannelEnabled", false); }
        }

        public bool OxygenModuleChannelEnabled
        {
            get { return GetParameterValue(TargetParameters, "OxygenModuleChannelEnabled", GetParameterValue(ActualParameters, "OxygenModuleChannelEnabled", false)); }
            set { SetParameterValue(TargetParameters, "OxygenModuleChannelEnabled", value); }
        }

        public double ActualOxygenModuleChannelConcentration
        {
            get { return GetParameterValue(ActualParameters, "OxygenModuleChannelConcentration", 0.0); }
        }

        public double OxygenModuleChannelConcentration
        {
            get { return GetParameterValue(TargetParameters, "OxygenModuleChannelConcentration", GetParameterValue(ActualParameters, "OxygenModuleChannelConcentration", 0.0)); }
            set { SetParameterValue(TargetParameters, "OxygenModuleChannelConcentration", value); }
        }

        public bool ActualCarbonDioxideModuleChannelEnabled
        {
            get { return GetParameterValue(ActualParameters, "CarbonDioxideModuleChannelEnabled", false); }
        }

        public bool CarbonDioxideModuleChannelEnabled
        {
            get { return GetParameterValue(TargetParameters, "CarbonDioxideModuleChannelEnabled", GetParameterValue(ActualParameters, "CarbonDioxideModuleChannelEnabled", false)); }
            set { SetParameterValue(TargetParameters, "CarbonDioxideModuleChannelEnabled", value); }
        }

        public double ActualCarbonDioxideModuleChannelConcentration
        {
            get { return GetParameterValue(ActualParameters, "CarbonDioxideModuleChannelConcentration", 0.0); }
        }

        public double CarbonDioxideModuleChannelConcentration
        {
            get { return GetParameterValue(TargetParameters, "CarbonDioxideModuleChannelConcentration", GetParameterValue(ActualParameters, "CarbonDioxideModuleChannelConcentration", 0.0)); }
            set { SetParameterValue(TargetParameters, "CarbonDioxideModuleChannelConcentration", value); }
        }

        public double CarbonDioxideModuleFanSpeed
        {
            get { return GetParameterValue(TargetParameters, "CarbonDioxideModuleFanSpeed", GetParameterValue(ActualParameters, "CarbonDioxideModuleFanSpeed", 0.0)); }
            set { SetParameterValue(TargetParameters, "CarbonDioxideModuleFanSpeed", value); }
        }

        public double ActualCarbonDioxideModuleFanSpeed
        {
            get { return GetParameterValue(ActualParameters, "CarbonDioxideModuleFanSpeed", 0.0); }
        }

        public bool ActualAirHeaterModuleChannelEnabled
        {
            get { return GetParameterValue(ActualParameters, "AirHeaterModuleChannelEnabled", false); }
        }

        public bool AirHeaterModuleChannelEnabled
        {
            get { return GetParameterValue(TargetParameters, "AirHeaterModuleChannelEnabled", GetParameterValue(ActualParameters, "AirHeaterModuleChannelEnabled", false)); }
            set { SetParameterValue(TargetParameters, "AirHeaterModuleChannelEnabled", value); }
        }

        public double ActualAirHeaterModuleChannelTemperature
        {
            get { return GetParameterValue(ActualParameters, "AirHeaterModuleChannelTemperature", 0.0); }
        }

        public double AirHeaterModuleChannelTemperature
        {
            get { return GetParameterValue(TargetParameters, "AirHeaterModuleChannelTemperature", GetParameterValue(ActualParameters, "AirHeaterModuleChannelTemperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "AirHeaterModuleChannelTemperature", value); }
        }

        public double AirHeaterModuleFanSpeed
        {
            get { return GetParameterValue(TargetParameters, "AirHeaterModuleFanSpeed", GetParameterValue(ActualParameters, "AirHeaterModuleFanSpeed", 0.0)); }
            set { SetParameterValue(TargetParameters, "AirHeaterModuleFanSpeed", value); }
        }

        public double ActualAirHeaterModuleFanSpeed
        {
            get { return GetParameterValue(ActualParameters, "AirHeaterModuleFanSpeed", 0.0); }
        }

        public bool ActualTemperatureSwitchModuleChannel1Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel1Enabled", false); }
        }

        public bool TemperatureSwitchModuleChannel1Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel1Enabled", GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel1Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel1Enabled", value); }
        }

        public double ActualTemperatureSwitchModuleChannel1Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel1Temperature", 0.0); }
        }

        public double TemperatureSwitchModuleChannel1Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel1Temperature", GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel1Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel1Temperature", value); }
        }

        public bool ActualTemperatureSwitchModuleChannel2Enabled
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel2Enabled", false); }
        }

        public bool TemperatureSwitchModuleChannel2Enabled
        {
            get { return GetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel2Enabled", GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel2Enabled", false)); }
            set { SetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel2Enabled", value); }
        }

        public double ActualTemperatureSwitchModuleChannel2Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel2Temperature", 0.0); }
        }

        public double TemperatureSwitchModuleChannel2Temperature
        {
            get { return GetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel2Temperature", GetParameterValue(ActualParameters, "TemperatureSwitchModuleChannel2Temperature", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureSwitchModuleChannel2Temperature", value); }
        }

        public double ActualTemperatureSwitchModulePosition
        {
            get { return GetParameterValue(ActualParameters, "TemperatureSwitchModulePosition", 0.0); }
        }

        public double TemperatureSwitchModulePosition
        {
            get { return GetParameterValue(TargetParameters, "TemperatureSwitchModulePosition", GetParameterValue(ActualParameters, "TemperatureSwitchModulePosition", 0.0)); }
            set { SetParameterValue(TargetParameters, "TemperatureSwitchModulePosition", value); }
        }

        public double ActualTemperatureModuleHumidityConcentration
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleHumidityConcentration", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureModuleChannel1Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel1Temperature", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureModuleChannel2Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel2Temperature", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureModuleChannel3Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel3Temperature", 0.0); }
        }

        /// <summary>
        /// The value the module measures now; the stand-in reaches its target at once.
        /// </summary>
        public double CurrentTemperatureModuleChannel4Temperature
        {
            get { return GetParameterValue(ActualParameters, "TemperatureModuleChannel4Temperature", 0.0); }
        }

        protected override DeviceConfiguration CreateConfiguration()
        {
            return new IncubationConfiguration();
        }
    }
}
