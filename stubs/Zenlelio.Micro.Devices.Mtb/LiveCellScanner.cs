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
            get { return GetEnumParameterValue(TargetParameters, "StagePosition", ActualStagePosition); }
            set { SetParameterValue(TargetParameters, "StagePosition", value.ToString()); }
        }

        public LiveCellScannerStagePosition ActualStagePosition
        {
            get { return GetEnumParameterValue(ActualParameters, "StagePosition", LiveCellScannerStagePosition.PosInitialPosition); }
        }

        /// <summary>
        /// Target focus position; reached on Apply.
        /// </summary>
        public LiveCellScannerFocusPosition FocusPosition
        {
            get { return GetEnumParameterValue(TargetParameters, "FocusPosition", ActualFocusPosition); }
            set { SetParameterValue(TargetParameters, "FocusPosition", value.ToString()); }
        }

        public LiveCellScannerFocusPosition ActualFocusPosition
        {
            get { return GetEnumParameterValue(ActualParameters, "FocusPosition", LiveCellScannerFocusPosition.ScanPosition); }
        }

        /// <summary>
        /// The working state the system reports (empty until it reports one).
        /// </summary>
        public string ActualSystemWorkingState
        {
            get { return GetParameterValue(ActualParameters, "SystemWorkingState", string.Empty); }
        }
    }
}
