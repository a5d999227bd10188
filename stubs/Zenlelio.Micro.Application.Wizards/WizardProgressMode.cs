// Stand-in for the wizard framework of the absent application assembly: how a wizard shows progress.
namespace Zenlelio.Micro.Application.Wizards
{
    public enum WizardProgressMode
    {
        Enabled,
        Waiting,
        Windowed,
        Sidebar
    }
}
