/*
 * The computing half of Merit2d (absent): norm, chi-squared and gradient vector of the
 * registration step over the masked pixels, as defined in RegistrationKernels. The gradient
 * image input is not read: the source's derivatives are taken from the source itself.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Merit2d
    {
        private void ExecuteOnData(Image2dData source, Image2dData destination, Image2dData gradientImage, Image2dData mask)
        {
            var sums = new double[NPar];
            double chiSquared = 0;
            norm = RegistrationKernels.Accumulate2d(source, destination, mask, TileContext == null ? 0 : TileContext.OutputRect.X, TileContext == null ? 0 : TileContext.OutputRect.Y, RegistrationKernels.GetOrigin(Origin), expGamma, MeritKind, null, sums, ref chiSquared);
            chisq = chiSquared;
            gradient = new Vector(sums);
        }
    }
}
