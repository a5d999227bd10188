/*
 * Validates a single LED channel's protocol settings. Beyond a debug log line, it returns the
 * compound base validator's result unchanged, together with any changes the base makes to the
 * validation information passed by reference.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator( typeof( MtbLED ) )]
    public class MtbLEDLowLevelProtocolCompoundValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger( typeof( MtbLEDLowLevelProtocolCompoundValidator ) );

        public MtbLEDLowLevelProtocolCompoundValidator( IHardwareComponent component )
            : base( component )
        {
        }

        public override bool Validate( ref ILowLevelProtocolComponentValidationInformation validationInformation )
        {
            log.DebugFormat( this.ToString() + "Validate()" );

            return base.Validate( ref validationInformation );
        }
    }
}
