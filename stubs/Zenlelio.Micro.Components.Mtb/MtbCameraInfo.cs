// Stand-in for the MTB camera adapter's description of the camera mounted on it.
namespace Zenlelio.Micro.Components.Mtb
{
    public class MtbCameraInfo
    {
        /// <summary>
        /// How the camera is wired for triggering (a name the protocol descriptions are keyed by).
        /// </summary>
        public string TriggerSetting { get; set; }
    }
}
