/*
 * Wraps a ListView whose GridView1 columns come from a ZisTableColumns collection and which can
 * refuse selection. Replacing the collection rebuilds the columns through the shared StyleChanged
 * callback, and when IsSelectable is false the selection handler clears any selection.
 */
using System.Windows.Controls;
using System.Windows;
using Zenlelio.Micro.Data;
using System.Windows.Controls.Primitives;


namespace Zenlelio.Micro.Controls
{
    public partial class ZisTable : ListView
    {
        public static readonly DependencyProperty ZisTableColumnsProperty = DependencyProperty.Register("ZisTableColumns", typeof(ObbevikTableColumnCollection), typeof(ZisTable), new PropertyMetadata(new PropertyChangedCallback(StyleChanged)));
        public static readonly DependencyProperty IsSelectableProperty = DependencyProperty.Register("IsSelectable", typeof(bool), typeof(ZisTable), new PropertyMetadata(true, new PropertyChangedCallback(StyleChanged)));
        /// <summary>
        /// Both properties share this callback, but UpdateStyle acts only on ZisTableColumns, so an
        /// IsSelectable change has no effect here.
        /// </summary>
        private static void StyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ZisTable)d).UpdateStyle(e.Property.Name);
        }

        public ZisTable()
            : base()
        {
            InitializeComponent();
            // Assigned after InitializeComponent because the callback clears GridView1, which must
            // exist by then.
            ZisTableColumns = new ObbevikTableColumnCollection();
        }

        public bool IsSelectable
        {
            get { return (bool)GetValue(IsSelectableProperty); }
            set { SetValue(IsSelectableProperty, value); }
        }

        public ObbevikTableColumnCollection ZisTableColumns
        {
            get { return (ObbevikTableColumnCollection)GetValue(ZisTableColumnsProperty); }
            set { SetValue(ZisTableColumnsProperty, value); }
        }

        private void UpdateStyle(string Name)
        {
            // Only replacing the whole collection rebuilds the columns; items added later to the
            // same collection are not picked up by this code.
            if (Name == "ZisTableColumns")
            {
                GridView1.Columns.Clear();
                int count = 0;
                foreach (ObbevikTableColumn col in ZisTableColumns)
                {
                    GridView1.Columns.Add(col);
                    count++;
                }
            }
        }

        void On_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (!IsSelectable)
            {
                // Marking the event handled stops its routing, and resetting all three selection
                // properties leaves no item selected.
                e.Handled = true;
                SelectedItem = null;
                SelectedIndex = -1;
                SelectedValue = null;
            }
        }

    }
}
