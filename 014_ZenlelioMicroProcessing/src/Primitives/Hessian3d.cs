/*
 * Computes the Hessian matrix and norm for a 3D registration step from a source volume, its
 * gradient volume and a mask. Execute demands three inputs and, if the source is not Gray32,
 * replaces it with a Gray32 conversion inside InputArray. It then locks all three, runs
 * ExecuteOnData and disposes the converted volume.
 */
using System;
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Hessian 3d calculates the gradients of the current image (optional) and the sum of the resiudals.
    /// </summary>
    public partial class Hessian3d : ImageProcessingPrimitive3d
    {
        /// <summary>
        /// Matches the count in Merit3d.
        /// </summary>
        private const int NPar = 13;

        private double norm;

        private Matrix hessian;

        [FunctionProperty]
        public BlockContext BlockContext { get; set; }

        /// <summary>
        /// Registration3d ties this to its MeritKind.
        /// </summary>
        [FunctionProperty]
        public EvaluationKind HessianKind { get; set; }

        public Matrix Hessian
        {
            get
            {
                return hessian;
            }
        }

        public double Norm
        {
            get
            {
                return norm;
            }
        }

        [FunctionProperty]
        public Vector Origin { get; set; }

        public override void Execute()
        {
            if (InputArray.Length != 3)
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(Hessian3d).Name, InputArray.Length, 3);

            IDisposable temp = null;

            // The conversion replaces InputArray[0] itself; temp keeps it for disposal in finally.
            if (InputArray[0].PixelType != PixelType.Gray32Float)
            {
                InputArray[0] = ChangePixelType3d.Execute(InputArray[0], PixelType.Gray32Float);
                temp = InputArray[0];
            }

            try
            {
                using (new ImageDataLock(InputArray))
                    ExecuteOnData(InputArray[0].Data, InputArray[1].Data, InputArray[2].Data);
            }
            finally
            {
                // Nothing is disposed when the source was already Gray32.
                if (temp != null)
                    temp.Dispose();
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
        }
    }
}
