// Stand-in for the device host's slide scanner: loads a tray from a slot of the magazine, moves the slide it carries to the position it is sent to and shows its working state; it reaches every value at once and raises the matching settled event.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class SlideScanner : Device
    {
        public SlideScanner()
            : this(new ComponentId("MTBSlideScanner"))
        {
        }

        public SlideScanner(ComponentId componentId)
            : base(componentId)
        {
        }

        public event EventHandler<EventArgs> ActualSlideScannerPositionSettled;

        public event EventHandler<EventArgs> ActualSlideScannerWorkingStateSettled;

        public event EventHandler<EventArgs> ActualSlotNumberOfLoadedTraySettled;

        public event EventHandler<EventArgs> ActualLEDStateSettled;

        /// <summary>
        /// Target position of the slide; reached on Apply.
        /// </summary>
        public SlideScannerPositions SlideScannerPosition
        {
            get { return GetEnumParameterValue(TargetParameters, "SlideScannerPosition", ActualSlideScannerPosition); }
            set { SetParameterValue(TargetParameters, "SlideScannerPosition", value.ToString()); }
        }

        public SlideScannerPositions ActualSlideScannerPosition
        {
            get { return GetEnumParameterValue(ActualParameters, "SlideScannerPosition", SlideScannerPositions.Idle); }
        }

        /// <summary>
        /// Target working state; shown on Apply.
        /// </summary>
        public SlideScannerWorkingStates SlideScannerWorkingState
        {
            get { return GetEnumParameterValue(TargetParameters, "SlideScannerWorkingState", ActualSlideScannerWorkingState); }
            set { SetParameterValue(TargetParameters, "SlideScannerWorkingState", value.ToString()); }
        }

        public SlideScannerWorkingStates ActualSlideScannerWorkingState
        {
            get { return GetEnumParameterValue(ActualParameters, "SlideScannerWorkingState", SlideScannerWorkingStates.SlideWorkingState_Idle); }
        }

        /// <summary>
        /// The magazine slot whose tray is loaded, 0 when none is.
        /// </summary>
        public int ActualSlotNumberOfLoadedTray
        {
            get { return GetParameterValue(ActualParameters, "SlotNumberOfLoadedTray", 0); }
        }

        /// <summary>
        /// The light of a magazine slot: on for the slot whose tray is loaded.
        /// </summary>
        public SlideScannerSlotLEDState ActualSlotLEDState(int slot)
        {
            return slot > 0 && slot == ActualSlotNumberOfLoadedTray ? SlideScannerSlotLEDState.ActuallyLoaded : SlideScannerSlotLEDState.Off;
        }

        /// <summary>
        /// A function that loads the tray of a slot when it runs (a loaded tray goes back first).
        /// </summary>
        public HardwareFunction LoadTray(int slot)
        {
            return new HardwareFunction(() =>
            {
                SetParameterValue(TargetParameters, "SlotNumberOfLoadedTray", slot);
                Apply();
            });
        }

        /// <summary>
        /// A function that brings the loaded tray back to its slot when it runs.
        /// </summary>
        public HardwareFunction UnloadTray()
        {
            return LoadTray(0);
        }

        /// <summary>
        /// Reaches the target values and raises the settled event of each value that changed.
        /// </summary>
        public override void Apply()
        {
            SlideScannerPositions position = ActualSlideScannerPosition;
            SlideScannerWorkingStates workingState = ActualSlideScannerWorkingState;
            int loadedTray = ActualSlotNumberOfLoadedTray;
            base.Apply();
            if (position != ActualSlideScannerPosition)
            {
                ActualSlideScannerPositionSettled?.Invoke(this, EventArgs.Empty);
            }

            if (workingState != ActualSlideScannerWorkingState)
            {
                ActualSlideScannerWorkingStateSettled?.Invoke(this, EventArgs.Empty);
            }

            if (loadedTray != ActualSlotNumberOfLoadedTray)
            {
                ActualSlotNumberOfLoadedTraySettled?.Invoke(this, EventArgs.Empty);
                ActualLEDStateSettled?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
