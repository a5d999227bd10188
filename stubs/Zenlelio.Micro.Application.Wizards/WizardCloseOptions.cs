// Stand-in for the wizard framework of the absent application assembly: how a wizard was closed.
namespace Zenlelio.Micro.Application.Wizards
{
    public class WizardCloseOptions
    {
        public WizardCloseOptions(bool wasCanceled)
        {
            this.WasCanceled = wasCanceled;
        }

        public bool WasCanceled { get; private set; }
    }
}
