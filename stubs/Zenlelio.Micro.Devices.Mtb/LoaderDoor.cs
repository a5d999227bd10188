// Stand-in for the device host's slide scanner loader door: a changer with two states, open (1) and closed (2), that can be locked; it keeps the state it is sent to.
namespace Zenlelio.Micro.Devices.Mtb
{
    public class LoaderDoor : Changer
    {
        public LoaderDoor()
            : this(new ComponentId("MTBLoaderDoor"))
        {
        }

        public LoaderDoor(ComponentId componentId)
            : base(componentId)
        {
            Configuration.ChangerElements.Add(new ShutterStateConfiguration(1, "Open", "Open", true));
            Configuration.ChangerElements.Add(new ShutterStateConfiguration(2, "Closed", "Closed", false));
        }

        /// <summary>
        /// Whether the door is locked.
        /// </summary>
        public bool ActualIsLocked
        {
            get { return GetParameterValue(ActualParameters, "IsLocked", false); }
        }

        /// <summary>
        /// The element of the state the door stands in.
        /// </summary>
        public ChangerElementConfiguration GetCurrentChangerItem()
        {
            return CurrentChangerItem;
        }

        /// <summary>
        /// A function that locks or unlocks the door when it runs.
        /// </summary>
        public HardwareFunction Lock(bool lockDoor)
        {
            return new HardwareFunction(() =>
            {
                SetParameterValue(TargetParameters, "IsLocked", lockDoor);
                Apply();
            });
        }
    }
}
