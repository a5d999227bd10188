using System.Data;
using Xunit;
using Zenlelio.Micro.Processing;

namespace Tests.ProcessingFunctions
{
    /// <summary>
    /// The table functions pick their columns from a selection text such as
    /// <c>1, 3,"Temp" AND "Flow" NOT "B"</c>; the words AND, OR and NOT count only outside quotes.
    /// </summary>
    public class TableColumnSelectionTests
    {
        [Fact]
        public void AnOrSelectionWhoseNameHoldsAndPicksEitherName()
        {
            var table = new DataTable();
            table.Columns.Add("STANDARD Deviation", typeof(double));
            table.Columns.Add("Mean", typeof(double));
            table.Columns.Add("Area", typeof(double));

            var indices = DataTableHelper.CreateColumnIndicesArray(table.Columns, "\"STANDARD\" OR \"Mean\"");

            Assert.Equal(new[] { 1, 2 }, indices);
        }
    }
}
