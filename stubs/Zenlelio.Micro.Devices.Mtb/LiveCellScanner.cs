// Stand-in for the device host's live cell scanner system: keeps the stage and focus positions it is sent to (reached on Apply) and reports its working state.
using System;

namespace Zenlelio.Micro.Devices.Mtb
{
    public class LiveCellScanner : Device
    {
        public LiveCellScanner()
            : this(new ComponentId("MTBLiveCellScanner"))
        {
        }

        public LiveCellScanner(ComponentId componentId)
            : base(componentId)
        {
        }

        /// <summary>
        /// Target stage position; reached on Apply.
        /// </summary>
        public LiveCellScannerStagePosition StagePosition
        {
            get { return Parse(GetParameterValue(TargetParameters, "StagePosition", (string)null), ActualStagePosition); }
            set { SetParameterValue(TargetParameters, "StagePosition", value.ToString()); }
        }

        public LiveCellScannerStagePosition ActualStagePosition
        {
            get { return Parse(GetParameterValue(ActualParameters, "StagePosition", (string)null), LiveCellScannerStagePosition.PosInitialPosition); }
        }

        /// <summary>
        /// Target focus position; reached on Apply.
        /// </summary>
        public LiveCellScannerFocusPosition FocusPosition
        {
            get { return Parse(GetParameterValue(TargetParameters, "FocusPosition", (string)null), ActualFocusPosition); }
            set { SetParameterValue(TargetParameters, "FocusPosition", value.ToString()); }
        }

        public LiveCellScannerFocusPosition ActualFocusPosition
        {
            get { return Parse(GetParameterValue(ActualParameters, "FocusPosition", (string)null), LiveCellScannerFocusPosition.ScanPosition); }
        }

        /// <summary>
        /// The working state the system reports (empty until it reports one).
        /// </summary>
        public string ActualSystemWorkingState
        {
            get { return GetParameterValue(ActualParameters, "SystemWorkingState", string.Empty); }
        }

        private static T Parse<T>(string text, T defaultValue) where T : struct
        {
            T value;
            return text != null && Enum.TryParse(text, out value) ? value : defaultValue;
        }
    }
}
