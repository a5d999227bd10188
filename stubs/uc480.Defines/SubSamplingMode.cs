// Stand-in for the uc480 camera SDK's binning modes as the camera drivers list them.
namespace uc480.Defines
{
    public enum SubSamplingMode
    {
        BinningDisable = 0,
        Binning2X,
        Binning4X,
    }
}
