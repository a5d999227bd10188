// How an ApoTome wizard step or the wizard ended: normally, with a warning or with an error.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    public enum ApoTomeWizardStatus
    {
        Normal,
        Warning,
        Error
    }
}
