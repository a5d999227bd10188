using Xunit;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// A function argument that is itself a sum, a signed value or a bracket counts as an
    /// argument, in the image calculator's parser and in the data table's formula parser.
    /// </summary>
    public class ExpressionArgumentTests
    {
        [Fact]
        public void TheImageParserPassesASumAsAnArgument()
        {
            var tree = new Zenlelio.Micro.Processing.ExpressionTree("MAX(1+5,2)");

            var result = tree.Evaluate() as Zenlelio.Micro.Processing.DoubleOperand;

            Assert.Equal(6.0, result.GetDoubleValue());
        }

        [Fact]
        public void TheTableFormulaParserPassesASumAsAnArgument()
        {
            var tree = new Zenlelio.Micro.Data.Controls.ExpressionTree("MAX(1+5;2)");

            var result = tree.Evaluate() as Zenlelio.Micro.Data.Controls.DoubleOperand;

            Assert.Equal(6.0, result.GetDoubleValue());
        }
    }
}
