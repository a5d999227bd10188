/*
 * Holds colocalization statistics as parallel arrays, with five entries for each area and gray-sum
 * statistic and two for the Pearson coefficient and the overlap.
 */
namespace Zenlelio.Micro.Processing
{
    public struct ImageStats
    {
        public double[] Area;
        public double[] AreaHorizontal;
        public double[] AreaVertical;
        public double[] Overlap;
        public double[] PearsonCoefficient;
        public double[] SumGrayHorizontal;
        public double[] SumGraySquareHorizontal;
        public double[] SumGraySquareVertical;
        public double[] SumGrayVertical;

        /// <summary>
        /// The unused bool is there because this C# version cannot declare a parameterless struct
        /// constructor; default(ImageStats) leaves every array null.
        /// </summary>
        public ImageStats( bool dummy )
        {
            Area = new double[5];
            AreaHorizontal = new double[5];
            AreaVertical = new double[5];
            SumGrayHorizontal = new double[5];
            SumGrayVertical = new double[5];
            SumGraySquareHorizontal = new double[5];
            SumGraySquareVertical = new double[5];
            PearsonCoefficient = new double[2];
            Overlap = new double[2];
        }
    }

}
