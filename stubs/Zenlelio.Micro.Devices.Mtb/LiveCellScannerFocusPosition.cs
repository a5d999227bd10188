// Stand-in for the device host's live cell scanner focus positions (the positions LiveCellScannerViewModel offers).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum LiveCellScannerFocusPosition
    {
        ObjectiveChangePosition,
        TubelensChangePosition,
        ScanPosition,
    }
}
