// Stand-in for the device host's configuration of the VivaTome optical sectioning unit: the configurations of its parts (grid wheel, filter wheel, shutter) and the largest image averaging it supports.
namespace Zenlelio.Micro.Devices.VivaTome
{
    public class VivaTomeConfiguration : DeviceConfiguration
    {
        public VivaTomeConfiguration()
        {
            SpinningDiskGridConfiguration = new DeviceConfiguration();
            FilterWheelConfiguration = new DeviceConfiguration();
            ShutterConfiguration = new DeviceConfiguration();
            MaximumImageAveraging = 1;
        }

        public DeviceConfiguration SpinningDiskGridConfiguration { get; set; }

        public DeviceConfiguration FilterWheelConfiguration { get; set; }

        public DeviceConfiguration ShutterConfiguration { get; set; }

        /// <summary>
        /// The largest number of images the unit averages into one.
        /// </summary>
        public int MaximumImageAveraging { get; set; }

        public override void LoadFromXml(IXStorage st)
        {
            base.LoadFromXml(st);
            MaximumImageAveraging = st.GetElementValue("MaximumImageAveraging", 1);
        }

        public override void SaveToXml(IXStorage st)
        {
            base.SaveToXml(st);
            st.SetElementValue("MaximumImageAveraging", MaximumImageAveraging);
        }
    }
}
