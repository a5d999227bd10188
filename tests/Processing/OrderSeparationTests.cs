using System;
using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The order separation of structured illumination: the separation matrix is the inverse of
    /// RᵀR for the reconstruction matrix R of the phase angles.
    /// </summary>
    public class OrderSeparationTests
    {
        [Fact]
        public void SeparationMatrixInvertsTheNormalMatrixOfTheReconstruction()
        {
            var separation = new OrderSeparation(new[] { 0.0, 72.0, 144.0, 216.0, 288.0 }, 3, SimCorrectionMode.None);

            Matrix r = separation.ReconstructionMatrix;
            Matrix product = separation.SeparationMatrix * (r ^ r);

            Assert.Equal(5, r.Height);
            Assert.Equal(5, r.Width);
            // Row of 90° would be [1, cos, sin, cos 3φ/3, sin 3φ/3]; the row of 72° checks the 1/n scaling.
            Assert.Equal(Math.Sin(3 * 72.0 * Math.PI / 180.0) / 3.0, r[1, 4], 12);
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    Assert.Equal(i == j ? 1.0 : 0.0, product[i, j], 9);
                }
            }
        }

        [Fact]
        public void FewerPhasesThanUnknownsAreRejected()
        {
            // Three orders need five unknowns, so four phase images cannot be separated.
            Assert.Throws<ArgumentException>(() => new OrderSeparation(new[] { 0.0, 90.0, 180.0, 270.0 }, 3, SimCorrectionMode.None));
        }

        [Fact]
        public void ElasticAffineMatrixActsAboutTheImageCentreWithYUp()
        {
            // A shift by +2 in y in the matrix's frame (y up, origin at the centre) moves pixels
            // by -2 in image rows; an x shift is kept.
            var shift = new Matrix(4, 4, true);
            shift[0, 3] = 3;
            shift[1, 3] = 2;

            Matrix m = ElasticParameters.MakeAffineMatrix(101, 51, 1, shift);

            Assert.Equal(3.0, m[0, 3], 12);
            Assert.Equal(-2.0, m[1, 3], 12);
            Assert.Equal(1.0, m[1, 1], 12);

            // A turn by 90° about the centre keeps the centre pixel (50, 25) in place.
            var turn = new Matrix(4, 4, true);
            turn[0, 0] = 0;
            turn[0, 1] = -1;
            turn[1, 0] = 1;
            turn[1, 1] = 0;
            Matrix t = ElasticParameters.MakeAffineMatrix(101, 51, 1, turn);
            Matrix centre = t * new Matrix(new double[,] { { 50 }, { 25 }, { 0 }, { 1 } });
            Assert.Equal(50.0, centre[0, 0], 9);
            Assert.Equal(25.0, centre[1, 0], 9);
        }
    }
}
