// Stand-in for the device host's slide scanner tray changer (the magazine of tray slots): a changer whose elements are the magazine's slots (each a SlideScannerTrayConfiguration: tray type, slide places), that keeps the working state each slot is sent to, for the lights of the magazine.
using System.Globalization;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class TrayChanger : Changer
    {
        /// <summary>
        /// Slots of the simulated magazine.
        /// </summary>
        private const int SlotCount = 4;

        /// <summary>
        /// Slide places of each simulated tray.
        /// </summary>
        private const int SlidesPerTray = 4;

        public TrayChanger()
            : this(new ComponentId("MTBTrayChanger"))
        {
        }

        public TrayChanger(ComponentId componentId)
            : base(componentId)
        {
            // The magazine as the simulated scanner holds it: every slot carries a four-slide tray
            // with a slide on each place. A slot's content changes through its configuration and
            // UpdateConfiguration, as when trays are exchanged.
            for (int slot = 1; slot <= SlotCount; slot++)
            {
                var tray = new SlideScannerTrayConfiguration(slot, "Slot" + slot.ToString(CultureInfo.InvariantCulture), "Tray " + slot.ToString(CultureInfo.InvariantCulture))
                {
                    TrayType = SlideScannerTrayTypes.SlideScannerTray4SB,
                    TrayWorkingState = SlideScannerTrayWorkingState.Idle,
                    MaxNumOfSlides = SlidesPerTray,
                };
                for (int place = 0; place < SlidesPerTray; place++)
                {
                    tray.SlidesAvailable.Add(true);
                }

                Configuration.ChangerElements.Add(tray);
            }
        }

        /// <summary>
        /// The working state shown for a tray slot; Uncertain before any was sent.
        /// </summary>
        public SlideScannerTrayWorkingState ActualWorkingState(int trayPosition)
        {
            string text = GetParameterValue(ActualParameters, WorkingStateName(trayPosition), null);
            SlideScannerTrayWorkingState state;
            return text != null && System.Enum.TryParse(text, out state) ? state : SlideScannerTrayWorkingState.Uncertain;
        }

        /// <summary>
        /// A function that shows the working state of a tray slot when it runs.
        /// </summary>
        public HardwareFunction SetWorkingState(int trayPosition, SlideScannerTrayWorkingState state)
        {
            return new HardwareFunction(() =>
            {
                SetParameterValue(TargetParameters, WorkingStateName(trayPosition), state.ToString());
                Apply();
            });
        }

        private static string WorkingStateName(int trayPosition)
        {
            return "WorkingState" + trayPosition.ToString(CultureInfo.InvariantCulture);
        }
    }
}
