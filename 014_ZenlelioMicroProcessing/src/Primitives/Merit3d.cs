/*
 * Evaluates the match between a source and a destination volume over a mask, giving norm,
 * chi-squared and gradient vector for a registration update. Execute requires four inputs and
 * converts source and destination to Gray32 through temporary volumes. It locks all four and
 * passes their data to ExecuteOnData, then disposes the temporaries.
 */
using CyriTix.Primitives;
using CyriTix;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Processing.Primitives
{
    public partial class Merit3d : ImageProcessingPrimitive3d
    {
        private const int NPar = 13;

        /// <summary>
        /// Latest results behind Norm, ChiSquared and Gradient; gradient stays null until assigned.
        /// </summary>
        private double norm;
        private double chisq;
        private Vector gradient;
        /// <summary>
        /// 1.0 unless ExpGamma is set.
        /// </summary>
        private double expGamma = 1.0;

        [FunctionProperty]
        public BlockContext BlockContext { get; set; }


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
            get { return expGamma; }
            set { expGamma = value; }
        }

        public override void Execute()
        {
            if (InputArray.Length != 4)
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(Merit3d).Name, InputArray.Length, 4);

            // Cloning keeps the conversions out of the caller's array.
            Image3d[] array = (Image3d[]) InputArray.Clone();
            Image3d temp = null;
            Image3d temp2 = null;

            try
            {
                if (array[0].PixelType != PixelType.Gray32Float)
                {
                    // After this, array[0] is always Gray32.
                    temp = array[0] = ChangePixelType3d.Execute(array[0], PixelType.Gray32Float);
                }


                if (array[0].PixelType != array[1].PixelType)
                {
                    // Makes the destination match the Gray32 source, e.g. a GrayComplex32
                    // destination is converted while a Gray32 one is used directly.
                    temp2 = array[1] = ChangePixelType3d.Execute(array[1], array[0].PixelType);
                }


                using (new ImageDataLock(array)) ExecuteOnData(array[0].Data, array[1].Data, array[2].Data, array[3].Data);
            }
            finally
            {
                // Disposes only the converted copies.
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
