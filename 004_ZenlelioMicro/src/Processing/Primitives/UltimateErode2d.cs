/*
 * Ultimate erosion of the APL UltimateErode call: the morphology primitive run with its ultimate
 * erosion operation (UltimateErodeEnterMaxima of MorphologyImplementation2d).
 */
namespace Zenlelio.Micro.Processing.Primitives
{
    public class UltimateErode2d : TmMorphologyBasics2d
    {
        public UltimateErode2d()
        {
            Operation = "UltimateErodeEnterMaxima";
        }
    }
}
