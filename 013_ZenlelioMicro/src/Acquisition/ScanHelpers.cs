/*
 * Builds hardware settings for the transmitted-light halogen lamp, the pulse generator and the
 * trigger card, and sends them to the device service. Each public method builds one
 * ParameterCollection per component and fills it with parameters whose values are small XML
 * fragments from the internal Get...Config helpers. It then groups the collections in a
 * ParameterCollectionGroup and wraps that in a named HardwareSetting. Most methods call
 * ApplyToService at once. The constructor only prepares the PulsGeneratorOff setting, and the
 * Create... methods return collections for callers to place in their own settings.
 */
using Compounds = Zenlelio.Micro.Devices.Compounds;
using Zenlelio.Micro.Acquisition;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Devices;
using System.Windows;
using Zenlelio.Micro.LM;
using Zenlelio.Micro;
using System;
using System.Text;
namespace Zenlelio.Micro.Acquisition
{
    public class ScanHelpers
    {
        /// <summary>
        /// Built once by Initialize and then only read through PulsGeneratorOff; nothing in this
        /// class calls ApplyToService on it.
        /// </summary>
        private HardwareSetting pulsGeneratorOff;

        public ScanHelpers()
        {
            Initialize();
        }

        public HardwareSetting PulsGeneratorOff
        {
            get { return pulsGeneratorOff; }
        }

        /// <summary>
        /// Builds the setting that stops triggered mode. The lamp gets intensity 0 and trigger mode
        /// TriggerOff. The pulse generator port 0 gets interval, duration and count 0 with Start
        /// false. The trigger card collection holds only a reset.
        /// </summary>
        private void Initialize()
        {
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();
			ParameterCollection lampParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TLHalogenLamp)
                {
                    IsEventRoutingEnabled = true
                };
                lampParameterColl = spareParameterColl_1;
                lampParameterColl.Add(new Parameter("Intensity", 0.0d));
                lampParameterColl.Add(new Parameter("LampMode", "manual"));
                // All four numbers are -1, so GetLampConfig writes only the TriggerMode element
                // and leaves out TriggerList, StartPosition, StepSize and NumberOfSteps.
                lampParameterColl.Add(new Parameter("Trigger", GetLampConfig(-1, "TriggerOff", -1, -1, -1)));
            }

			// Intensity, LampMode and Trigger are created above without setting IsActivated, so
			// this loop is what sets it on them.
			ActivateAllParameters(lampParameterColl);

			parameterGroup.Add(lampParameterColl);

			ParameterCollection pulseParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.PulseGenerator)
                {
                    IsEventRoutingEnabled = true
                };
                pulseParameterColl = spareParameterColl_1;
                // The parameter is named Port0, the first four letters of Port plus the number 0.
                pulseParameterColl.Add(GetPulseGeneratorConfig("Port", 0, 0, 0, 0, false));
            }

			parameterGroup.Add(pulseParameterColl);

			ParameterCollection triggercardParameterColl;
            triggercardParameterColl = CreateTriggerCardResetCollection();
			parameterGroup.Add(triggercardParameterColl);

            pulsGeneratorOff = new HardwareSetting(parameterGroup);
            pulsGeneratorOff.Name = "PulsGeneratorOff";

        }

		/// <summary>
		/// Sets only trigger-card channel 2 (input 24, rising edge) to the given pulse duration and
		/// delay and applies it at once, with no reset. This is the same channel that
		/// StartTriggeredContinuousMode sets from pulseDurationVisLED and pulseDelayVisLED.
		/// </summary>
		public void SetLampPulseDuration(int pulseDuration, int pulseDelay) {
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();

			ParameterCollection visLedParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TriggerCard)
                {
                    IsEventRoutingEnabled = true
                };
                visLedParameterColl = spareParameterColl_1;
                // The parameter is named Chan2, and the input, duration and delay are written with
                // invariant formatting.
                visLedParameterColl.Add(GetTriggerCardChannelConfig("Channel", 2, 24, "RisingEdge", pulseDuration, pulseDelay));
            }


			parameterGroup.Add(visLedParameterColl);

			HardwareSetting triggerCardSetup = new HardwareSetting(parameterGroup) {Name = "SetLampPuls"};


			triggerCardSetup.ApplyToService();
		}

		/// <summary>
		/// Puts the lamp into trigger mode MoveToListPositionOnTriggerIn with one list entry, the
		/// given intensity, and start position, step size and step count all 0, then applies it.
		/// The plain Intensity parameter is still sent as 0. A negative intensity drops the
		/// TriggerList element (see GetLampConfig).
		/// </summary>
		public void SetLampIntensity(double intensity) {
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();

			ParameterCollection lampParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TLHalogenLamp)
                {
                    IsEventRoutingEnabled = true
                };
                lampParameterColl = spareParameterColl_1;
                lampParameterColl.Add(new Parameter("Intensity", 0.0d));
                lampParameterColl.Add(new Parameter("LampMode", "Manual"));
                lampParameterColl.Add(new Parameter("Trigger", GetLampConfig(intensity, "MoveToListPositionOnTriggerIn", 0, 0,  0)));
            }

			ActivateAllParameters(lampParameterColl);

			parameterGroup.Add(lampParameterColl);

			HardwareSetting triggerCardSetup = new HardwareSetting(parameterGroup) {Name = "SetLampIntensity"};

			triggerCardSetup.ApplyToService();
		}

		/// <summary>
		/// Configures all three devices in one HardwareSetting and applies it. The lamp is set as
		/// in SetLampIntensity. The pulse generator port 0 gets the given interval and count and
		/// Start true. The trigger card is reset and then gets channel 1 for the exposure trigger,
		/// channel 2 for the pulse (both on input 24) and outputs 16, 28 and 29.
		/// </summary>
		public void StartTriggeredContinuousMode(double intensity, int durationExposureTrigger, int pulseInterval, int pulseDurationVisLED, int pulseDelayVisLED, int pulseCount) {
			ParameterCollectionGroup parameterGroup = new ParameterCollectionGroup();

			ParameterCollection lampParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TLHalogenLamp)
                {
                    IsEventRoutingEnabled = true
                };
                lampParameterColl = spareParameterColl_1;
                lampParameterColl.Add(new Parameter("Intensity", 0.0d));
                lampParameterColl.Add(new Parameter("LampMode", "Manual"));
                lampParameterColl.Add(new Parameter("Trigger", GetLampConfig(intensity, "MoveToListPositionOnTriggerIn", 0, 0, 0)));
            }


			ActivateAllParameters(lampParameterColl);

			parameterGroup.Add(lampParameterColl);




			ParameterCollection pulseGeneratorParameterColl;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.PulseGenerator)
                {
                    IsEventRoutingEnabled = true
                };
                pulseGeneratorParameterColl = spareParameterColl_1;
                // The pulse duration is fixed at 10 here; only the interval and the count come
                // from the caller.
                pulseGeneratorParameterColl.Add(GetPulseGeneratorConfig("Port", 0, pulseInterval, 10, pulseCount, true));
            }

			parameterGroup.Add(pulseGeneratorParameterColl);

			ParameterCollection triggerCardParameterColl;

            // The reset parameter sits first in this trigger-card collection, ahead of the channel
            // and output entries added below.
            triggerCardParameterColl = CreateTriggerCardResetCollection();

			triggerCardParameterColl.Add(GetTriggerCardChannelConfig("Channel", 1, 24, "RisingEdge", durationExposureTrigger, 0));
			triggerCardParameterColl.Add(GetTriggerCardChannelConfig("Channel", 2, 24, "RisingEdge", pulseDurationVisLED, pulseDelayVisLED));

			//use 2, so it will activate the TlLampShutter also in DynamicScan
			triggerCardParameterColl.Add( GetTriggerCardOutputConfig("Output", 16, "FromORMask", 0, 0, 2, false));

			// Outputs 28 and 29 both get OR mask 1 here, while CreateTriggerCardConfiguration sets
			// at most one of them, depending on the camera adapter.
			triggerCardParameterColl.Add( GetTriggerCardOutputConfig("Output", 28, "FromORMask", 0, 0, 1, false));
			triggerCardParameterColl.Add( GetTriggerCardOutputConfig("Output", 29, "FromORMask", 0, 0, 1, false));

			parameterGroup.Add(triggerCardParameterColl);

            HardwareSetting triggerCardSetup = new HardwareSetting(parameterGroup) {Name = "ConfigureTriggeredAcquisition"};

			triggerCardSetup.ApplyToService();
		}

		/// <summary>
		/// Returns a reset trigger-card collection, without applying it. Every listed output uses
		/// InputSignalMode DirectInput with AND mask 0 and copies one direct input. All OR masks
		/// are 0 except on output 15, which gets 4. Outputs 28 and 29 both follow direct input 8.
		/// </summary>
		public ParameterCollection CreateFluorescenseTriggerCardConfiguration() {
            ParameterCollection parameterColl = CreateTriggerCardResetCollection();

			parameterColl.Add( GetTriggerCardOutputConfig("Output", 1, "DirectInput", 15, 0, 0,  false)); // DIA_Shutter_TransRed-Trigger_1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 2, "DirectInput", 9, 0, 0, false));  //DIA_TransLampShutter-Trigger
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 3, "DirectInput", 10, 0, 0,  false)); // DIA_Shutter_TransBlue-Trigger_1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 4, "DirectInput", 11, 0, 0,  false)); // DIA_Shutter_TransGreen-Trigger_1

            parameterColl.Add(GetTriggerCardOutputConfig("Output", 5, "DirectInput", 13, 0, 0, false)); // DIA_Shutter_EpiRed-Trigger_1

			parameterColl.Add( GetTriggerCardOutputConfig("Output", 6, "DirectInput", 14, 0, 0,  false)); // DIA_Shutter_EpiGreen-Trigger_1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 7, "DirectInput", 29, 0, 0,  false)); // DIA_Shutter_EpiYellowGrn-Trigger_IR
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 8, "DirectInput", 30, 0, 0,  false)); // DIA_Shutter_EpiBlue2-Trigger_UV2
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 9, "DirectInput", 2, 0, 0, false));  // DIA_Shutter_EpiBlue1-Trigger

			parameterColl.Add( GetTriggerCardOutputConfig("Output", 10, "DirectInput", 3, 0, 0,  false)); // DIA_Shutter_EpiWhite-Trigger_UV1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 11, "DirectInput", 4, 0, 0,  false)); // DIA_Shutter_EpiOrange-Trigger_V1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 13, "DirectInput", 5, 0, 0,  false)); // DIA_Shutter_EpiNIR-Trigger_Y1
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 14, "DirectInput", 6, 0, 0,  false)); // DIA_Shutter_EpiFarRed-Trigger_Y2
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 15, "DirectInput", 7, 0 , 4,  false)); // DIA_Shutter_CIRF

			// Shutter power supply for Spinning Disk
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 21, "DirectInput", 1, 0, 0,  false));

            // control the LED's for shading corr
            parameterColl.Add(GetTriggerCardOutputConfig("Output", 28, "DirectInput", 8, 0, 0, false));
			parameterColl.Add( GetTriggerCardOutputConfig("Output", 29, "DirectInput", 8, 0, 0,  false));

            return parameterColl;
		}

		/// <summary>
		/// Every collection in this class that begins with a reset comes from here;
		/// GetTriggerCardReset marks the Reset parameter as activated.
		/// </summary>
		public ParameterCollection CreateTriggerCardResetCollection() {
            ParameterCollection collection;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TriggerCard)
                {
                    IsEventRoutingEnabled = true
                };
                collection = spareParameterColl_1;
                collection.Add(GetTriggerCardReset());
            }

			return collection;
		}

		/// <summary>
		/// Returns a trigger-card collection for the exposure trigger and the pulse channel,
		/// without applying it. With isFocusMapSetup the channels are 3 and 4 on input 11;
		/// otherwise they are 1 and 2 on input 9. cameraAdapterComponentId must not be null,
		/// because Equals is called on it.
		/// </summary>
		public ParameterCollection CreateTriggerCardConfiguration(bool isFocusMapSetup, string cameraAdapterComponentId, int durationExposureTrigger, int pulseDurationVisLED, int pulseDelayVisLED) {
            ParameterCollection collection;

            {
                ParameterCollection spareParameterColl_1;

                spareParameterColl_1 = new ParameterCollection(ComponentIds.TriggerCard)
                {
                    IsEventRoutingEnabled = true
                };
                collection = spareParameterColl_1;
			    int inputPort = isFocusMapSetup ? 11 : 9;
			    // The first channel call uses number++, so it gets the starting number and the
			    // second call gets the next one: 3 then 4 in focus-map setup, otherwise 1 then 2.
			    int number = isFocusMapSetup ? 3 : 1;

			    collection.Add(GetTriggerCardReset());
			    collection.Add(GetTriggerCardChannelConfig("Channel", number++, inputPort, "RisingEdge", durationExposureTrigger, 0));
			    collection.Add(GetTriggerCardChannelConfig("Channel", number, inputPort, "RisingEdge", pulseDurationVisLED, pulseDelayVisLED));

			    //use 2, so it will activate the TlLampShutter also in DynamicScan
			    collection.Add(GetTriggerCardOutputConfig("Output", 16, "FromORMask", 0, 0, (isFocusMapSetup ? 8 : 2), false));

			    // The id is compared with the ToString text of the ComponentIds values. An id that
			    // matches neither Front nor Left adds neither output 28 nor output 29.
			    if (cameraAdapterComponentId.Equals(ComponentIds.CameraAdapterCameraPortChangerFront.ToString()))
			    {//=> Only if CameraPortChanger is Front!!!
				    collection.Add(GetTriggerCardOutputConfig("Output", 28, "FromORMask", 0, 0, (isFocusMapSetup ? 4 : 1), false));
			    }
			    else
			    {
				    if (cameraAdapterComponentId.Equals(ComponentIds.CameraAdapterCameraPortChangerLeft.ToString()))
				    {//=> Only if CameraPortChanger is Left!!!
					    collection.Add(GetTriggerCardOutputConfig("Output", 29, "FromORMask", 0, 0, (isFocusMapSetup ? 4 : 1), false));
				    }

			    }


			    // Output 11 is configured only in the normal setup; focus-map setup adds no entry
			    // for it.
			    if (!isFocusMapSetup)
			    {
				    collection.Add(GetTriggerCardOutputConfig("Output", 11, "FromORMask", 0, 0, 1, false));
			    }
            }

            return collection;
		}

		public Parameter GetTriggerCardReset() {
			return new Parameter("Reset", true) {IsActivated = true};
		}

		/// <summary>
		/// Sets IsActivated on the parameters already in the collection; parameters added
		/// afterwards are not touched.
		/// </summary>
		internal void ActivateAllParameters(ParameterCollection collection)
		{
			foreach (Parameter Param in collection)
					Param.IsActivated = true;
		}

		/// <summary>
		/// Builds a parameter named from the first four letters of type plus the number, e.g.
		/// Channel and 1 give Chan1. Its value is a Channel XML fragment with Input, SignalEdge,
		/// PulseDuration and PulseDelay, each marked IsActivated. Any type other than "Channel"
		/// returns null.
		/// </summary>
		internal Parameter GetTriggerCardChannelConfig(String type, int number, int inputPort, String signalEdge, int pulseDuration, int pulseDelay) {
			StringBuilder sb = new StringBuilder ( 255 );
			if ( type.Equals ( "Channel" ) ) 

			{
				Parameter parameter = new Parameter(type.Substring(0,4)+ number.ToString());
					
				sb.AppendLine ( "<" + type + ">" );
				sb.AppendLine ( "<Input IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(inputPort) + "</Input>" ) ;
				sb.AppendLine ( "<SignalEdge IsActivated=\"true\">" + signalEdge + "</SignalEdge>" );
				sb.AppendLine ( "<PulseDuration IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(pulseDuration) + "</PulseDuration>" );
				sb.AppendLine ( "<PulseDelay IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(pulseDelay) + "</PulseDelay>" );
				sb.AppendLine ( "</" + type + ">" );

				parameter.IsActivated = true;
				parameter.Value = sb.ToString();

				return parameter;
			}

			return null;
		}

		/// <summary>
		/// Uses the same pattern for trigger-card outputs, e.g. Output and 16 give Outp16; any
		/// other type returns null. The ints use their default ToString. invertSignal is written as
		/// True or False, as bool.ToString produces it.
		/// </summary>
		internal Parameter GetTriggerCardOutputConfig(String type, int number, String inputSignalMode, int directInput, int andMask, int orMask, bool invertSignal)
		{
			StringBuilder sb = new StringBuilder ( 255 );
			if ( type.Equals ( "Output" ) ) 

			{
				Parameter parameter = new Parameter(type.Substring(0,4)+ number.ToString());
					
				sb.AppendLine ( "<" + type + ">" );
				sb.AppendLine ( "<InputSignalMode IsActivated=\"true\">" + inputSignalMode + "</InputSignalMode>") ;
				sb.AppendLine ( "<DirectInput IsActivated=\"true\">" + directInput + "</DirectInput>" );
				sb.AppendLine ( "<AndMask IsActivated=\"true\">" + andMask +  "</AndMask>" );
				sb.AppendLine ( "<OrMask IsActivated=\"true\">" + orMask +  "</OrMask>" );
				sb.AppendLine ( "<InvertSignal IsActivated=\"true\">" + invertSignal +  "</InvertSignal>" );
				sb.AppendLine ( "</" + type + ">" );

				parameter.IsActivated = true;
				parameter.Value = sb.ToString();

				return parameter;
			}
			return null;
		}

		/// <summary>
		/// Only type "Port" yields a parameter, named Port plus the number (Port0). start is
		/// written as True or False.
		/// </summary>
		internal Parameter GetPulseGeneratorConfig(String type, int number, int pulseInterval, int pulseDuration, int pulseCount, bool start)
		{
			StringBuilder sb = new StringBuilder ( 255 );
			if ( type.Equals ( "Port" ) ) 

			{
				Parameter parameter = new Parameter(type.Substring(0,4)+ number.ToString());
					
				sb.AppendLine ( "<" + type + ">" );
				sb.AppendLine ( "<PulseInterval IsActivated=\"true\">" + pulseInterval + "</PulseInterval>" );
				sb.AppendLine ( "<PulseDuration IsActivated=\"true\">" + pulseDuration + "</PulseDuration>" );

				sb.AppendLine ( "<PulseCount IsActivated=\"true\">" + pulseCount+ "</PulseCount>" );
				sb.AppendLine ( "<Start IsActivated=\"true\">" + start+ "</Start>" );
				sb.AppendLine ( "</" + type + ">" );

				parameter.IsActivated = true;
				parameter.Value = sb.ToString();

				return parameter;
			}
			return null;
		}

		/// <summary>
		/// Returns the lamp Trigger fragment as a string rather than a Parameter. Any negative
		/// number drops its element, so -1 means leave it out, while 0 is still written. For
		/// example, (2.5, mode, 0, 0, 0) gives TriggerMode, TriggerList 2.5, StartPosition 0,
		/// StepSize 0 and NumberOfSteps 0, and (-1, mode, -1, -1, -1) gives only TriggerMode.
		/// </summary>
		internal String GetLampConfig(double intensity, String triggerMode, int startPosition, int stepSize, int numberOfSteps)
		{
			StringBuilder sb = new StringBuilder ( 1024 );
			sb.AppendLine ( "<Trigger>" );
			sb.AppendLine ( "<TriggerMode IsActivated=\"true\">" + triggerMode + "</TriggerMode>" ) ;

			if ( intensity >= 0 )
			{
				sb.AppendLine ( "<TriggerList IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromDouble(intensity) + "</TriggerList>" );
			}

			if ( startPosition >= 0 )
			{
				sb.AppendLine ( "<StartPosition IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(startPosition) + "</StartPosition>" );
			}

			if ( stepSize >= 0 )
			{
				sb.AppendLine ( "<StepSize IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(stepSize) + "</StepSize>" );
			}

			if ( numberOfSteps >= 0 )
			{
				sb.AppendLine ( "<NumberOfSteps IsActivated=\"true\">" + PropertyConverter.GetInvariantStringFromInt32(numberOfSteps) + "</NumberOfSteps>" );
			}

			sb.AppendLine ( "</Trigger>" );

			return sb.ToString();
		}
	}
}
