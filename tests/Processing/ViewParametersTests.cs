using Xunit;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Processing.Numerics;

namespace Tests.Processing
{
    /// <summary>
    /// A view's parameters give an affine matrix (rows x, y, z; the last column the translation);
    /// the same parameters with the inverse flag give the matrix that maps the points back.
    /// </summary>
    public class ViewParametersTests
    {
        private static double[] Apply(Matrix matrix, double[] point)
        {
            var result = new double[3];
            for (int r = 0; r < 3; r++)
                result[r] = matrix[r, 0] * point[0] + matrix[r, 1] * point[1] + matrix[r, 2] * point[2] + matrix[r, 3];
            return result;
        }

        [Fact]
        public void TheInverseMatrixMapsThePointsBack()
        {
            var translation = new Vector(5, -3, 2);
            var rotation = new Vector(0, 0, 30);
            var scaling = new Vector(2, 2, 1);
            Matrix forward = new Parameters(translation, rotation, scaling, false).GetMatrix();
            Matrix inverse = new Parameters(translation, rotation, scaling, true).GetMatrix();

            double[] back = Apply(inverse, Apply(forward, new[] { 1.0, 2.0, 3.0 }));

            Assert.Equal(1.0, back[0], 6);
            Assert.Equal(2.0, back[1], 6);
            Assert.Equal(3.0, back[2], 6);
        }
    }
}
