/*
 * The device type names that the device view models register under (DeviceViewModel attribute).
 * Each value is the primary component id of the device type, so that the light path finds the
 * view model for a configured device by comparing the two.
 */
namespace Zenlelio.Micro.Devices.Mtb.ViewModels
{
    /// <summary>
    /// Device type keys of the MTB devices.
    /// </summary>
    public static class MicroDeviceTypeValues
    {
        public const string MTBExtLamp = "MTBExtLamp";

        public const string MTBEyePiece = "MTBEyePiece";

        public const string MTBFLAttenuator = "MTBFLAttenuator";

        public const string MTBFRAP = "MTBFRAP";

        public const string MTBFiberlight1 = "MTBFiberlight1";

        public const string MTBFiberlight2 = "MTBFiberlight2";

        public const string MTBFiberlight3 = "MTBFiberlight3";

        public const string MTBFluoLamp = "MTBFluoLamp";

        public const string MTBFocus = "MTBFocus";

        public const string MTBOtherLamp_Fiberlight1 = "MTBOtherLamp_Fiberlight1";

        public const string MTBOtherLamp_Fiberlight2 = "MTBOtherLamp_Fiberlight2";

        public const string MTBOtherLamp_Fiberlight3 = "MTBOtherLamp_Fiberlight3";

        public const string MTBRLExtFilterChanger = "MTBRLExtFilterChanger";

        public const string MTBRLFilterChanger1 = "MTBRLFilterChanger1";

        public const string MTBRLFilterChanger2 = "MTBRLFilterChanger2";

        public const string MTBRLVirtualFilterChanger = "MTBRLVirtualFilterChanger";

        public const string MTBTLFilterChanger1 = "MTBTLFilterChanger1";

        public const string MTBTLFilterChanger2 = "MTBTLFilterChanger2";

        public const string MTBTLVirtualFilterChanger = "MTBTLVirtualFilterChanger";
    }
}
