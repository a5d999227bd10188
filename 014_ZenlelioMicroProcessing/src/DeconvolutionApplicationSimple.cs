/*
 * Declares a deconvolution application frame that adds nothing to its DeconvolutionApplication
 * base and registers under a reflection Function attribute.
 */
namespace Zenlelio.Micro.Processing
{
    [Zenlelio.Micro.Reflection.Function("DeconvolutionApplicationSimple",
            "Application frame object for running a complete deconvolution process")]
    public class DeconvolutionApplicationSimple : Zenlelio.Micro.Processing.DeconvolutionApplication
    {
        public DeconvolutionApplicationSimple()
            : base()
        { }
    }
}
