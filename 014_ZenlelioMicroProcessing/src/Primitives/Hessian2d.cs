/*
 * Builds the Hessian matrix and norm for a registration step from a source image, its gradient
 * image and a mask. Execute takes exactly three inputs in that order and converts the source to
 * Gray32 if needed. It then locks the data and calls ExecuteOnData, disposing any converted image
 * afterwards.
 */
using System;
using CyriTix;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;



namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Hessian 2d calculates the gradients of the current image (optional) and the sum of the resiudals.
    /// </summary>
    public partial class Hessian2d : ImageProcessingPrimitive2d
    {
        /// <summary>
        /// Same value as in Merit2d.
        /// </summary>
        private const int NPar = 13;

        private double norm;

        private Matrix hessian;

        [FunctionProperty]
        public TileContext TileContext { get; set; }

        /// <summary>
        /// Registration2d sets this together with MeritKind so that both evaluate the same kind.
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
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(Hessian2d).Name, InputArray.Length, 3);

            IDisposable temp = null;

            // The converted image replaces InputArray[0] itself, so the array still holds it
            // afterwards, while temp records it for disposal.
            if (InputArray[0].PixelType != PixelType.Gray32Float)
            {
                InputArray[0] = ChangePixelType2d.Execute(InputArray[0], PixelType.Gray32Float);
                temp = InputArray[0];
            }

            try
            {
                using (new ImageDataLock(InputArray))
                    ExecuteOnData(InputArray[0].Data, InputArray[1].Data, InputArray[2].Data);
            }
            finally
            {
                // Disposes only an image created by the conversion above.
                if (temp != null)
                {
                    temp.Dispose();
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
        }
    }
}
