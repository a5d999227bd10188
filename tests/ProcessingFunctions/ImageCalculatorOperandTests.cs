using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The image calculator's number operand with an image on its right.
    /// </summary>
    public class ImageCalculatorOperandTests
    {
        [Fact]
        public void ANumberMinusAnImageGivesTheirDifference()
        {
            var image = NormalizeModeFunctionTests.Gray8((x, y) => 30);

            new ExpressionTree();
            new DoubleOperand(100).SubOperation(new ImageOperand(image));

            Assert.Equal(70, NormalizeModeFunctionTests.Pixels(image)[0]);
        }
    }
}
