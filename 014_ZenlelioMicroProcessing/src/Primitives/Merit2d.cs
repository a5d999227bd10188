/*
 * Scores how well a source image matches a destination over a mask and exposes the score's norm,
 * chi-squared and gradient vector for the next registration update. Execute checks for four inputs
 * in the order source, destination, gradient, mask. It brings source and destination to Gray32
 * through temporary copies, then hands the locked data to ExecuteOnData.
 */
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Numerics;
using CyriTix;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;


namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Computes the merit function, normalization, and gradient
    /// ie the relevant information necessary for computing an update 
    /// in a registration iteration.
    /// </summary>
    /// <remarks>An optional map image is used to specify the pixels that overlap in the two input images</remarks>
    public partial class Merit2d : ImageProcessingPrimitive2d
    {
        /// <summary>
        /// Hessian2d declares the same count.
        /// </summary>
        private const int NPar = 13;

        /// <summary>
        /// Latest results, read through Norm, ChiSquared and Gradient; gradient is null until
        /// assigned.
        /// </summary>
        private double norm;
        private double chisq;
        private Vector gradient;
        /// <summary>
        /// Defaults to 1.0 unless set.
        /// </summary>
        private double expGamma = 1.0;

        [FunctionProperty]
        public TileContext TileContext { get; set; }


        [FunctionProperty]
        public EvaluationKind MeritKind { get; set; }


        public Vector Gradient
        {
            get
            {
                return gradient;
            }
        }


        public double Norm
        {
            get
            {
                return norm;
            }
        }


        public double ChiSquared
        {
            get
            {
                return chisq;
            }
        }


        [FunctionProperty]
        public Vector Origin { get; set; }


        [FunctionProperty]
        public double ExpGamma
        {
            get{return expGamma;}
            set{expGamma = value;}
        }

        public override void Execute()
        {
            if (InputArray.Length != 4)
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(Merit2d).Name, InputArray.Length, 4);

            // Conversions replace entries in this copy only, so the caller's InputArray keeps its
            // original images.
            Image2d[] array = (Image2d[])InputArray.Clone();
            Image2d temp = null;
            Image2d temp2 = null;
            
            try
            {
                if (array[0].PixelType != PixelType.Gray32Float)
                {
                    // Every source that is not Gray32 is converted, so after this line array[0] is
                    // always Gray32.
                    temp = array[0] = ChangePixelType2d.Execute(array[0], PixelType.Gray32Float);
                }

                // Because the source is now Gray32, this makes the destination Gray32 too; e.g. a
                // Gray32 source with a GrayComplex32 destination converts only the destination.
                if (array[0].PixelType != array[1].PixelType)
                {
                    temp2 = array[1] = ChangePixelType2d.Execute(array[1], array[0].PixelType);
                }

                using (new ImageDataLock(array)) ExecuteOnData(array[0].Data, array[1].Data, array[2].Data, array[3].Data);
            }
            finally
            {
                // Only converted copies are disposed; the caller's images are left alone.
                if (temp != null)
                {
                    temp.Dispose();
                }

                if (temp2 != null)
                {
                    temp2.Dispose();
                }
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return pixelType == PixelType.Gray32Float || pixelType == PixelType.Gray64ComplexFloat;
        }

    }
}
