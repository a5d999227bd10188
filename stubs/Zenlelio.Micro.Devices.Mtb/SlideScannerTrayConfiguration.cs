// Stand-in for the device host's description of one slot of the slide scanner's tray changer: the tray it holds, its slides and its working state.
using System.Collections.Generic;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SlideScannerTrayConfiguration : ChangerElementConfiguration
    {
        private readonly List<bool> slidesAvailable = new List<bool>();

        public SlideScannerTrayConfiguration()
        {
        }

        public SlideScannerTrayConfiguration(int position, string uniqueName, string name)
            : base(position, uniqueName, name)
        {
        }

        public SlideScannerTrayTypes TrayType { get; set; }

        public SlideScannerTrayWorkingState TrayWorkingState { get; set; }

        /// <summary>
        /// How many slides the tray can hold.
        /// </summary>
        public int MaxNumOfSlides { get; set; }

        /// <summary>
        /// How many slides are mounted on the tray: the occupied places of <see cref="SlidesAvailable"/>.
        /// </summary>
        public int NumOfSlides
        {
            get { return slidesAvailable.FindAll(occupied => occupied).Count; }
        }

        /// <summary>
        /// One entry a slide place of the tray, true where a slide lies.
        /// </summary>
        public List<bool> SlidesAvailable
        {
            get { return slidesAvailable; }
        }
    }
}
