using Xunit;
using Zenlelio.Micro.Data.Controls;

namespace Tests.Views
{
    /// <summary>
    /// A result column, such as the one a formula function returns, keeps an empty entry for each
    /// row it could not compute.
    /// </summary>
    public class TableColumnOperandTests
    {
        [Fact]
        public void ANumberMinusAResultColumnLeavesItsEmptyRowEmpty()
        {
            var column = new TableColumnOperand(new object[] { 4.0, null });

            var result = (TableColumnOperand)(new DoubleOperand(10) - column);

            Assert.Equal(6.0, ((DoubleOperand)result.GetOperandValue(0)).GetDoubleValue());
            Assert.Null(result.GetOperandValue(1));
        }

        [Fact]
        public void ACopyOfAResultColumnHasTheSameRows()
        {
            var column = new TableColumnOperand(new object[] { 4.0, null });

            var copy = (TableColumnOperand)column.CreateCopy();

            Assert.Equal(2, copy.GetRowCount());
            Assert.Equal(4.0, ((DoubleOperand)copy.GetOperandValue(0)).GetDoubleValue());
            Assert.Null(copy.GetOperandValue(1));
        }
    }
}
