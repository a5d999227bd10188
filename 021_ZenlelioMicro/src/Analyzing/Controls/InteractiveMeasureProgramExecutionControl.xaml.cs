/*
 * Shows a running measurement program as a list of the selected elements, a document view beside
 * it and a result table below both. The table's visible row follows VisibleTableRowIndex, so
 * binding that property scrolls the table. Once the table has loaded, its filter control is hidden
 * and bounding boxes are turned off.
 */
using System.Windows;
using Zenlelio.Micro.Data.Views;


namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for InteractiveMeasureProgramExecutionControl.xaml
    /// </summary>
    public partial class InteractiveMeasureProgramExecutionControl : CoreControls.ExtendedUserControl
    {
        public InteractiveMeasureProgramExecutionControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Defaults to 0, and every change, including one from a binding, is forwarded to the table
        /// through VisibleTableRowIndex_Changed; setting the current value again does nothing.
        /// </summary>
        public static readonly DependencyProperty VisibleTableRowIndexProperty =
            DependencyProperty.Register(
               "VisibleTableRowIndex",
               typeof(int),
               typeof(InteractiveMeasureProgramExecutionControl),
               new PropertyMetadata(0, VisibleTableRowIndex_Changed));

        public int VisibleTableRowIndex
        {
            get { return (int)GetValue(VisibleTableRowIndexProperty); }
            set { SetValue(VisibleTableRowIndexProperty, value); }
        }

        private static void VisibleTableRowIndex_Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InteractiveMeasureProgramExecutionControl control = o as InteractiveMeasureProgramExecutionControl;

            if (control != null)
            {
                control.VisibleTableRowIndexChanged();
            }
        }


        private void VisibleTableRowIndexChanged()
        {
            // Passes the index straight to the table without a range check here.
            this.dataTableDisplay.SetVisibleRow(this.VisibleTableRowIndex);
        }

		private void OnDataTableDisplayLoaded(object sender, RoutedEventArgs e)
        {
            (this.dataTableDisplay.Viewer as DataGridViewModel).HideFilterControl();
            this.dataTableDisplay.DataGrid.EnableBoundingBoxes = false;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
