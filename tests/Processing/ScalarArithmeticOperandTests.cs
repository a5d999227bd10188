using CyriTix;
using CyriTix.Primitives;
using Xunit;
using Zenlelio.Micro.Processing.Primitives;

namespace Tests.Processing
{
    /// <summary>
    /// The scalar operand of ScalarArithmetic2d, the primitive that ScalarArithmetic runs (and
    /// that its static Execute runs directly on Image2d inputs): a boxed int works as its value.
    /// </summary>
    public class ScalarArithmeticOperandTests
    {
        [Fact]
        public unsafe void AnIntOperandMultipliesByItsValue()
        {
            var input = new Image2d(3, 2, PixelType.Gray32Float);
            input.BeginAccess();
            for (int i = 0; i < 6; i++)
                ((float**)input.Data.dataLines)[i / 3][i % 3] = i + 1;
            input.EndAccess();
            var output = new Image2d(3, 2, PixelType.Gray32Float);

            new ScalarArithmetic2d { Operation = Operation.Multiplication, ScalarOperand = 3 }.Execute(new[] { input }, new[] { output });

            output.BeginAccess();
            for (int i = 0; i < 6; i++)
                Assert.Equal(3f * (i + 1), ((float**)output.Data.dataLines)[i / 3][i % 3]);
            output.EndAccess();
        }
    }
}
