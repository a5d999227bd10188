/*
 * Validates the laser line's protocol settings. Beyond a debug log line it adds nothing and
 * returns whatever the compound base validator decides, including any changes it makes to the
 * validation information passed by reference.
 */
using Zenlelio.Micro.LM.AcquisitionEngine.LowLevelProtocol;
using Zenlelio.Micro.Components.Mtb;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Hardware;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.LM.AcquisitionEngine
{
    [LowLevelProtocolValidator( typeof( MtbLaserLine ) )]
    public class MtbLaserLineLowLevelProtocolCompoundValidator : LowLevelProtocolCompoundValidator
    {
        private static readonly ILog2 log = Log4NetWrapper.GetLogger( typeof( MtbLaserLineLowLevelProtocolCompoundValidator ) );

        public MtbLaserLineLowLevelProtocolCompoundValidator( IHardwareComponent component )
            : base( component )
        {
        }

        public override bool Validate( ref ILowLevelProtocolComponentValidationInformation validationInformation )
        {
            log.DebugFormat( ToString() + "Validate()" );

            return base.Validate( ref validationInformation );
        }
    }
}
