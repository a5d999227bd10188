// Stand-in for the coclass interface AimFcsDisplayPinholeAdjustmentDialog of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayPinholeAdjustmentDialogClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayPinholeAdjustmentDialog : IAimFcsDisplayPinholeAdjustmentDialog
    {
    }
}
