/*
 * Validates the LED control shutter's protocol settings by writing a debug log line and returning
 * the compound base validator's result unchanged, along with whatever the base writes into the
 * validation information passed by reference. It has no LowLevelProtocolValidator attribute.
 */
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    public class MtbLEDControlShutterLowLevelProtocolCompoundValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger( typeof( MtbLEDControlShutterLowLevelProtocolCompoundValidator ) );

        public MtbLEDControlShutterLowLevelProtocolCompoundValidator( IHardwareComponent component )
            : base( component ) {}

        public override bool Validate( ref ILowLevelProtocolComponentValidationInformation validationInformation )
        {
            log.DebugFormat( ToString() + "Validate()" );

            return base.Validate( ref validationInformation );
        }
    }
}
