// Stand-in for the uc480 camera SDK's binning factor values, one per axis, that make a Binning value when joined with |.
namespace uc480.Defines
{
    public enum BinningFactor
    {
        Binning_Off = 0,
        Binning2_X = Binning.Binning2X,
        Binning2_Y = Binning.Binning2Y,
        Binning4_X = Binning.Binning4X,
        Binning4_Y = Binning.Binning4Y,
    }
}
