/*
 * Decides whether LED control settings can run in fast acquisition. After the base validation
 * passes, the stored parameters are logged at debug level and every parameter collection is
 * scanned. Fast acquisition is the default, and it is replaced by controlled acquisition, with a
 * reason, when any collection sets an external or gated lamp mode or carries a shutter state.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Devices.Mtb;
using Zenlelio.Micro.Devices;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;
using System.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator( typeof( MtbLEDControl ) )]
    public class MtbLEDControlLowLevelProtocolValidator : LowLevelProtocolValidatorBase
    {
        #region Constructor

        public MtbLEDControlLowLevelProtocolValidator( IHardwareComponent component )
            : base( component )
        {
        }

        #endregion

        #region IAcquisitionEngineComponent member

        public override bool Validate( ref ILowLevelProtocolComponentValidationInformation validationInformation )
        {
            // A failed base validation returns false before the trigger mode is computed, leaving
            // the validation information as the base class left it.
            if ( base.Validate( ref validationInformation ) == false )
            {
                return false;
            }

            this.Parameters.Debug( this.Component.ComponentId, true );
            
            validationInformation.ReasonForTriggerMode = string.Empty;
            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.FastAcquisition;
            // Nothing sets the mode back to fast, so one offending collection decides for the
            // whole experiment. When several collections offend, the reason written last is kept.
            // For example, coGated in one collection and an IsClosed key in a later one leave the
            // shutter reason.
            foreach ( var entry in this.Parameters )
            {
                foreach ( ParameterCollection parameterCollection in entry.ParameterGroup )
                {
                    if (parameterCollection.Contains("LampMode"))
                    {
                        // A lamp mode string that cannot be converted falls back to
                        // default(ColibriMode).
                        ColibriMode mode = PropertyConverter.GetEnumFromString<ColibriMode>( parameterCollection["LampMode"].Value, default(ColibriMode) );

                        if (mode == ColibriMode.coExternal || mode == ColibriMode.coGated)
                        {
                            validationInformation.ReasonForTriggerMode = "Can't handle 'external' or 'gated' mode with fast acquisition.";
                            validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.ControlledAcquisition;
                        }
                    }

                    // Only the presence of the IsClosed key counts, whatever its value.
                    if ( parameterCollection.Contains( "IsClosed" ) )
                    {
                        validationInformation.ReasonForTriggerMode = "Can't handle shutter with fast acquisition.";
                        validationInformation.CalculatedTriggerMode = ExperimentTriggerMode.ControlledAcquisition;
                    }
                }
            }

            return true;
        }

        #endregion
    }
}
