// Stand-in for the device host's description of one state of a shutter-like changer (the loader door): an element that tells whether it stands open.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class ShutterStateConfiguration : ChangerElementConfiguration
    {
        public ShutterStateConfiguration(int position, string uniqueName, string name, bool isOpen)
            : base(position, uniqueName, name)
        {
            IsOpen = isOpen;
        }

        /// <summary>
        /// Whether the changer stands open at this element.
        /// </summary>
        public bool IsOpen { get; set; }
    }
}
