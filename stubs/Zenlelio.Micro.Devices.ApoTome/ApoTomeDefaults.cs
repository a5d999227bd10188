// Stand-in for the device host's ApoTome defaults: no camera is chosen until the user picks one.
namespace Zenlelio.Micro.Devices.ApoTome
{
    public static class ApoTomeDefaults
    {
        /// <summary>
        /// Component id of the default camera: empty, the "-" entry of the camera list.
        /// </summary>
        public const string GenericCamera = "";
    }
}
