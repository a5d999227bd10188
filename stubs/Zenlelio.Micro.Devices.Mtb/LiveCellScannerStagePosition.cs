// Stand-in for the device host's live cell scanner stage positions (the positions LiveCellScannerViewModel offers).
namespace Zenlelio.Micro.Devices.Mtb
{
    public enum LiveCellScannerStagePosition
    {
        PosInitialPosition,
        PosLoadUnloadPosition,
        PosScanPosition,
    }
}
