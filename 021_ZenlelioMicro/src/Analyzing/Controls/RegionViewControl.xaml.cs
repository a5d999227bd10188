/*
 * When a Region2dInstance is selected in the tree, highlights its shape in the ImageAnalysis2dView
 * from the DataContext and fills the view's FeatureText with that region's measured values. The
 * values come from the analyzer result stored with the current image document. The lookup uses the
 * table named after the region class ID, and that table's "ID" column finds the row for the
 * instance. Each column of the matched row becomes one line of the form name, value and unit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Data.Views;
using CyriTix;
using System.Text;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for RegionViewControl.xaml
    /// </summary>
    public partial class RegionViewControl
    {
        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public RegionViewControl()
        {
            InitializeComponent();
        }
        #endregion
        #region Methods
        private void RegionInstanceTreeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            Region2dInstance region2dInstance = e.NewValue as Region2dInstance;
            var imageView = this.DataContext as ImageAnalysis2dView;
            // Selecting an item that is not a Region2dInstance, or a region without a class, or
            // having no view as DataContext leaves both the shape selection and FeatureText
            // untouched.
            if (region2dInstance != null && region2dInstance.RegionClass != null && imageView != null)
            {
                imageView.SelectShape(region2dInstance.RegionClass.ID, region2dInstance.ID,false);
                var ia = imageView.CurrentImageAccessor;
                var imageDocument = ia.Container as ImageDocument;
                // This return comes before FeatureText is cleared, so the previous text stays when
                // the accessor's container is not an ImageDocument.
                if (imageDocument == null) return;
                var analyzer2dResult = Analyzer2dPersister.GetAnalyzer2dResult(imageDocument, ia.Bounds);
                TableDocumentCollection documentCollection = analyzer2dResult.TableDocumentCollection;
                
                // Tables are keyed by the class ID as a string; for example, class ID 3 looks up
                // table "3".
                var tableDocument = documentCollection[region2dInstance.RegionClass.ID.ToString()];
                // Cleared before any lookup, so a missing table, a missing ID column or no
                // matching row leaves empty text instead of another region's values.
                imageView.FeatureText = string.Empty;
                if (tableDocument != null)
                {
                    if (!tableDocument.Columns.Contains("ID")) return;
                    int indexId = tableDocument.Columns.IndexOf("ID");
                    
                    // The ID column must be typed int because the unboxing cast in the loop below
                    // would throw for any other stored type.
                    if (tableDocument.Columns[indexId].DataType != typeof(int)) return;

                    DataTableRowsView dataTableRows = tableDocument.TableConfigView.Rows;
                    if (dataTableRows == null) return;
                    int rowCount = tableDocument.Rows.Count;
                    for (int row = 0; row < rowCount; row++)
                    {
                        DataTableRowView dataTableRowView = dataTableRows[row];
                        if (dataTableRowView != null)
                        {
                            int id = (int)dataTableRowView.DataTableRow[indexId];
                             // The first row whose ID equals the instance ID wins; the loop stops
                             // after it.
                             if (region2dInstance.ID == id)
                             {
                                 int columnCount = tableDocument.Columns.Count;
                                 StringBuilder sb = new StringBuilder();
                                 var dtRow = tableDocument.Rows[row];
                                 for (int columnNumber = 0; columnNumber < columnCount; columnNumber++)
                                 {
                                     string columnName = tableDocument.TableConfigView.Columns[columnNumber].ColumnName;
                                     string columnUnit = tableDocument.TableConfigView.Columns[columnNumber].ColumnUnit;
                                     string text = dataTableRowView.DataTableRow[columnNumber].ToString();
                                     
                                     // For example, a column "Area" holding 12.5 with unit "px"
                                     // gives "Area = 12.5 px" followed by CRLF; an empty unit
                                     // leaves a trailing space.
                                     sb.AppendFormat("{0} = {1} {2}\r\n", columnName, text,columnUnit);
                                 }
                                 string totalString = sb.ToString();
                                 imageView.FeatureText = (totalString);
                                 break; 
                             }
                        }

                    }
                }
                

            }
        }

        #endregion
        }
}
