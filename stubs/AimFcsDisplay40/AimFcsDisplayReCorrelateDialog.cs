// Stand-in for the coclass interface AimFcsDisplayReCorrelateDialog of the FCS display COM type library (AimFcsDisplay40, not here): the interface of AimFcsDisplayReCorrelateDialogClass.
namespace AimFcsDisplay40
{
    public interface AimFcsDisplayReCorrelateDialog : IAimFcsDisplayReCorrelateDialog
    {
    }
}
