// Stand-in for the wizard framework of the absent application assembly: what a wizard result asks of its caller.
namespace Zenlelio.Micro.Application.Wizards
{
    public enum WizardCallerHint
    {
        None,
        ShowMessage,
        Problem,
        Error,
        NotAccepted,
        InapplicableItem,
        WaitForHelperToFinish,
        NoAbortionRequired,
        AbortionRequired,
        Abort,
        Cancel,
        Close,
        StopWizard,
        RemoveWizard
    }
}
