/*
 * Applies one of two per-pixel pre-registration filters, chosen by FilterType, to a Gray32 image
 * by running a kernel over the locked input and output data.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class RegistrationFilters2d : FilterBase2d
    {
        [FunctionProperty]
        public RegistrationFilter FilterType { get; set; }
        

        public override void Execute()
        {
            Image2d[] array = { Input, Output};
            // Both images stay locked while the kernel runs.
            using (new ImageDataLock(array)) ExecuteOnData(Input.Data, Output.Data);
        }


        public unsafe void ExecuteOnData(Image2dData inputData, Image2dData outputData)
        {
            switch (FilterType)
            {
                case RegistrationFilter.SmoothDifference:
                    RunKernel(inputData, outputData, new KernelFloat(SmoothDifference));
                    break;
                case RegistrationFilter.EnhancedGradient:
                    // The enhanced gradient kernel runs only for GrayComplex32 output; any other
                    // output type leaves the output unchanged.
                    if (outputData.PixelType == PixelType.Gray64ComplexFloat)
                        RunKernel(inputData, outputData, new KernelFloat(EnhancedGradient));
                    break;
               
            }
        }
        
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float;
        }


        public override Image2dBorder GetBorder2d()
        {
            // Every filter needs one border pixel: the difference filter reflects it, the gradient
            // filter mirrors it symmetrically.
            return new Image2dBorder(1,
                                      FilterType == RegistrationFilter.SmoothDifference
                                          ? BorderMode.Reflect
                                          : BorderMode.Reflect);
        }
    }
}
