/*
 * The computing half of Hessian2d (absent): norm and Hessian (sum of K^T K) of the
 * registration step over the masked pixels, as defined in RegistrationKernels. The gradient
 * image input is not read: the source's derivatives are taken from the source itself.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Hessian2d
    {
        private void ExecuteOnData(Image2dData source, Image2dData gradientImage, Image2dData mask)
        {
            var sums = new double[NPar, NPar];
            double unused = 0;
            norm = RegistrationKernels.Accumulate2d(source, null, mask, TileContext == null ? 0 : TileContext.OutputRect.X, TileContext == null ? 0 : TileContext.OutputRect.Y, RegistrationKernels.GetOrigin(Origin), 1.0, HessianKind, sums, null, ref unused);
            hessian = new Matrix(sums);
        }
    }
}
