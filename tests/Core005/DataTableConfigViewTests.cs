using System.Data;
using Xunit;
using Zenlelio.Micro.Data;

namespace Tests.Core005
{
    /// <summary>
    /// A table's config view keeps one row view per row that is not deleted.
    /// </summary>
    public class DataTableConfigViewTests
    {
        [Fact]
        public void ARowAddedAfterDeletingAnUnchangedRowGetsItsView()
        {
            var table = new TableDocument();
            DataTable raw = table.RawTable;
            raw.Rows.Add(raw.NewRow());
            raw.Rows.Add(raw.NewRow());
            raw.AcceptChanges();
            raw.Rows[0].Delete();

            DataRow added = raw.NewRow();
            raw.Rows.Add(added);

            Assert.Equal(2, table.TableConfigView.Rows.Count);
            Assert.Same(added, table.TableConfigView.Rows[1].DataTableRow);
        }
    }
}
