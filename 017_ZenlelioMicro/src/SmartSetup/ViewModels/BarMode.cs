// How a bar of the smart setup chart is drawn: plain, or as the excitation or the emission part of a spectrum.
namespace Zenlelio.Micro.SmartSetup.ViewModels
{
    public enum BarMode
    {
        Default,
        Excitation,
        Emission
    }
}
