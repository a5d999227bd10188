/*
 * The computing half of Merit3d (absent): norm, chi-squared and gradient vector of the
 * registration step over the masked pixels, as defined in RegistrationKernels. The gradient
 * image input is not read: the source's derivatives are taken from the source itself.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Merit3d
    {
        private void ExecuteOnData(Image3dData source, Image3dData destination, Image3dData gradientImage, Image3dData mask)
        {
            var sums = new double[NPar];
            double chiSquared = 0;
            norm = RegistrationKernels.Accumulate3d(source, destination, mask, BlockContext == null ? 0 : BlockContext.OutputBox.X, BlockContext == null ? 0 : BlockContext.OutputBox.Y, BlockContext == null ? 0 : BlockContext.OutputBox.Z, RegistrationKernels.GetOrigin(Origin), expGamma, MeritKind, null, sums, ref chiSquared);
            chisq = chiSquared;
            gradient = new Vector(sums);
        }
    }
}
