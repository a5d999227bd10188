// Stand-in for the device host's slide scanner tray changer (the magazine of tray slots): a changer that keeps the working state each slot is sent to, for the lights of the magazine.
using System.Globalization;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class TrayChanger : Changer
    {
        public TrayChanger()
            : this(new ComponentId("MTBTrayChanger"))
        {
        }

        public TrayChanger(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// The working state shown for a tray slot; Uncertain before any was sent.
        /// </summary>
        public SlideScannerTrayWorkingState ActualWorkingState(int trayPosition)
        {
            string text = GetParameterValue(ActualParameters, WorkingStateName(trayPosition), (string)null);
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
