// Which ApoTome calibration a wizard runs: the grid focus (focus wizard), the full phase calibration (phase wizard),
// or the advanced run, where the grid focusing step finishes the wizard itself.
namespace Zenlelio.Micro.Acquisition.Wizards
{
    internal enum ApoTomeWizardType
    {
        GridFocus,
        FullPhase,
        Advanced
    }
}
