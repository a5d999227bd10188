/*
 * The fifth method of MultiMethodEdf, ExtendedFocusMethod.StackAlignment (the slide scanner's
 * fluorescence default, which also sets length scale 7, smoothing 5 and reconstruction factor 0.05):
 * the extended depth of focus with its Z stack aligned before the fusion. Its merit is the
 * function's first, Variance; the alignment is High, the value the scan profile takes for a stack
 * alignment it cannot read. Without this entry the enum value had no method, and LoadFromXml and
 * SaveToXml, which walk every enum value, indexed past the methods array.
 */
namespace Zenlelio.Micro.Processing
{
    using Zenlelio.Micro.Reflection;

    public sealed partial class MultiMethodEdf
    {
        private static ExtendedDepthOfFocus CreateStackAlignmentMethod()
        {
            var method = new ExtendedDepthOfFocus
            {
                IsJobmanagerVisible = false,
                FusionMethod = ExtendedDepthOfFocus.MeritMethod.Variance,
                EDFZStackAlignment = AlignmentQuality.High
            };

            method.Metadata[nameof(method.FusionMethod)] = new FunctionPropertyMetadata(nameof(method.FusionMethod), null, ExtendedDepthOfFocus.MeritMethod.Variance, ShowAllMode.ShowAlways);

            method.EDFLengthScale = 7;
            method.EDFSmoothing = 5;
            method.EDFReconstructionFactor = 0.05;

            return method;
        }
    }
}
