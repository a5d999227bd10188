/*
 * The computing half of Hessian3d (absent): norm and Hessian (sum of K^T K) of the
 * registration step over the masked pixels, as defined in RegistrationKernels. The gradient
 * image input is not read: the source's derivatives are taken from the source itself.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Hessian3d
    {
        private void ExecuteOnData(Image3dData source, Image3dData gradientImage, Image3dData mask)
        {
            var sums = new double[NPar, NPar];
            double unused = 0;
            norm = RegistrationKernels.Accumulate3d(source, null, mask, BlockContext == null ? 0 : BlockContext.OutputBox.X, BlockContext == null ? 0 : BlockContext.OutputBox.Y, BlockContext == null ? 0 : BlockContext.OutputBox.Z, RegistrationKernels.GetOrigin(Origin), 1.0, HessianKind, sums, null, ref unused);
            hessian = new Matrix(sums);
        }
    }
}
