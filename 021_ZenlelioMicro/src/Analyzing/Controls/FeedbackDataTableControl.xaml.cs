/*
 * Builds a sortable, read-only table of per-object feature values from the measurement feedback's
 * FeatureVectors. Each time that collection changes while the panel is visible, one bound column
 * is made per feature descriptor. Clicking a header takes over sorting: it records that column and
 * writes the min/max of the selected cells to the view model. It then installs a MySort comparer
 * that steps through ascending, descending and unsorted. A change in selection recomputes the
 * min/max and asks the view model to show the matching regions. PropertyChanged on the measurement
 * feedback drives the MeasureAll1 calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Extra;
using Zenlelio.Micro.Analyzing.Measurement;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.Apl;
using CyriTix;

using Colors = System.Windows.Media.Colors;

namespace Zenlelio.Micro.Analyzing.Controls
{
    /// <summary>
    /// Interaction logic for FeedbackDataTableControl.xaml
    /// </summary>
    public partial class FeedbackDataTableControl : CoreControls.ExtendedUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for the PropertyChanged event that this class declares with new.
        /// </summary>
        PropertyChangedEventHandler hs;
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler _;

                // Lock-free subscribe. It reads the current delegate, builds the combined one, and
                // swaps it in only if hs still holds what was read. Otherwise it loops, so two
                // threads subscribing at once can't drop each other's handler. Remove uses the
                // same loop with Delegate.Remove.
                do
                {
                    _ = hs;
                }
                while (System.Threading.Interlocked.CompareExchange(ref hs, (PropertyChangedEventHandler)System.Delegate.Combine(_, value), _) != _);
            }
            remove
            {
                PropertyChangedEventHandler _;

                do
                {
                    _ = hs;
                }
                while (System.Threading.Interlocked.CompareExchange(ref hs, (PropertyChangedEventHandler)System.Delegate.Remove(_, value), _) != _);
            }
        }
        protected void OnPropertyChanged(string name)
        {
            // The local copy ensures that an unsubscribe between the null check and the call can't
            // make the call hit null.
            PropertyChangedEventHandler handler = hs;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public FeedbackDataTableControl()
        {
            // With no measurement feedback the constructor returns before InitializeComponent. The
            // control then has no content, no DataContext and no handlers.
            if (AnalyzerData == null)
                return;
            AnalyzerData.PropertyChanged += new PropertyChangedEventHandler(measureFeedback_PropertyChanged);
            this.Loaded += new RoutedEventHandler(FeedbackDataTableControl_Loaded);
            this.Unloaded += new RoutedEventHandler(FeedbackDataTableControl_Unloaded);
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(FeedbackDataTableControl_IsVisibleChanged);
            this.FeatureVectors.CollectionChanged += new NotifyCollectionChangedEventHandler(FeatureVectors_CollectionChanged);
           
            base.DataContext = FeatureManager.Instance.AnalyzerDataViewModel;
            InitializeComponent();
        }

        public Analyzer2dDataViewModel AnalyzerDataViewModel
        {
            get { return FeatureManager.Instance.AnalyzerDataViewModel as Analyzer2dDataViewModel; }
        }

        private void FeedbackDataTableControl_Loaded(object sender, RoutedEventArgs e)
        {
            AnalyzerData.PropertyChanged -= measureFeedback_PropertyChanged;
            AnalyzerData.PropertyChanged += measureFeedback_PropertyChanged;
            FeatureVectors.CollectionChanged -= FeatureVectors_CollectionChanged;
            FeatureVectors.CollectionChanged += FeatureVectors_CollectionChanged;
        }

        private void FeedbackDataTableControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AnalyzerData.PropertyChanged -= measureFeedback_PropertyChanged;
            FeatureVectors.CollectionChanged -= FeatureVectors_CollectionChanged;
        }

        void FeedbackDataTableControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AnalyzerDataViewModel.MeasureTableActive = this.IsVisible;
        }

        #region Delegates

        Regions2d regsShow = new Regions2d(string.Empty, 0);
        /// <summary>
        /// regsShow is cleared and the vectors are reset even when there is no display image. The
        /// sort arrows and the Clear happen only when an image exists.
        /// </summary>
        void RegionsCollectionShow_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            regsShow.Clear();
            FeatureVectors.Reset();

            ImageDocument doc = AnalyzerData.DisplayImage;
            if (doc == null)
                return;

            // Clears every column's sort arrow, so that no header shows a sort order left over
            // from the old data.
            for (int i = 0; i < this.dataTable.Columns.Count; i++)
            {
                var col = this.dataTable.Columns[i];
                col.SortDirection = null;
            }

            FeatureVectors.Clear();
        }

         public MeasureFeedback AnalyzerData
        {
            get
            {
                return FeatureManager.Instance.MeasureFeedback as MeasureFeedback;
            }
        }


        /// <summary>
        /// Reads through AnalyzerData on each access, so it needs the measurement feedback to be
        /// non-null.
        /// </summary>
        public FeatureVectors FeatureVectors
        {
            get
            {
                return AnalyzerData.FeatureVectors;
            }
        }
        private Regions2d Regions
        {
            get
            {
                // Yields null when the view model's region collection is empty; otherwise it
                // yields its first element.
                return RegionsCollectionShow.Count < 1 ? null : RegionsCollectionShow[0];
            }
        }
        private Regions2dCollection RegionsCollectionShow
        {
            get { return AnalyzerDataViewModel.RegionsCollection; }
        }

        #region MeasureAll

        void measureFeedback_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the simple text property passes true; the full text and the header both rebuild
            // with simple set to false.
            if (e.PropertyName == "MeasureTableTextSimple")
            {
               
                 MeasureAll1(true);
            }
            else if (e.PropertyName == "MeasureTableText")
            {
                MeasureAll1(false);
            }
            else if (e.PropertyName == "MeasureTableHeader")
            {
                MeasureAll1(false);
            }
        }
        private void MeasureAll1(bool simple)
        {
            MeasureAll1(Regions, simple);
        }

        void FeatureVectors_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Hidden panels skip the rebuild, and so do vectors without descriptors.
            if (!IsVisible)
                return;
            var fdc = FeatureVectors.FeatureDescriptors;
            if (fdc == null)
                return;

            this.dataTable.CanUserSortColumns = true;
            // Columns are rebuilt from scratch on every change, so the column order always matches
            // the descriptor order.
            this.dataTable.Columns.Clear();
            for (int col = 0; col < fdc.Count; col++ )
            {
                FeatureDescriptor fd = fdc[col];
                string name = fd.Name;
                DataGridTextColumn column = new DataGridTextColumn();
                column.Header = name;
                column.IsReadOnly = true;

                // Column index col binds to the same index in each row's Features, so column 2
                // shows Features[2].
                string bindColumn = string.Format("Features[{0}]", col);
                Binding bindingNameColumn = new Binding(bindColumn);
                column.Binding = bindingNameColumn;

                this.dataTable.Columns.Add(column);
            }
            dataTable.DataContext = this;
            dataTable.ItemsSource = FeatureVectors;
        }

        void MeasureAll1(Regions2d regs, bool simple)
        {
        }

        void SetTableMinMax(System.Windows.Controls.DataGrid dg)
        {
            // The min and max start at the opposite extremes, so the first value read replaces
            // both. If no selected cell holds a FeatureVector, those seed values are what get
            // written. The value comes from curTableColumn, the last sorted column, not from the
            // clicked cell's own column.
            double min = double.MaxValue;
            double max = double.MinValue;

            int ctr = dg.SelectedCells.Count;
            for (int x = 0; x < ctr; x++)
            {
                System.Windows.Controls.DataGridCellInfo info = dg.SelectedCells[x];
                FeatureVector vector = info.Item as FeatureVector;
                if (vector == null) continue;
                double v = vector.GetValue(curTableColumn);

                min = Math.Min(v, min);
                max = Math.Max(v, max);
            }
            AnalyzerDataViewModel.MinTableValue = min.ToString();
            AnalyzerDataViewModel.MaxTableValue = max.ToString();
        }


        private void DataTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            System.Windows.Controls.DataGrid dg = sender as System.Windows.Controls.DataGrid;
            // Nothing is recomputed or shown while the view model has no region set.
            Regions2d regs = AnalyzerDataViewModel.Regions;
            if (regs == null) return;

            Regions2d r1 = AnalyzerDataViewModel.Regions1;
            if (regs == null) return;

            // The min/max is written first, and then ShowRegions1 lets the view model highlight
            // the regions.
            SetTableMinMax(dg);
            AnalyzerDataViewModel.ShowRegions1();
        }

        int curTableColumn;
        private void dataTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so only
            // PerformCustomSort orders the view.
            e.Handled = true;
            System.Windows.Controls.DataGrid dg = sender as System.Windows.Controls.DataGrid;


            var col = e.Column as DataGridTextColumn;
            // The column's position in the Columns collection is used as the feature index, which
            // matches the Features[col] binding order.
            curTableColumn = dg.Columns.IndexOf(col);
            string cn = col.Header.ToString();
            AnalyzerDataViewModel.SelectedTableColumnName = cn;

            SetTableMinMax(dg);

            PerformCustomSort(e.Column);
        }

        private void PerformCustomSort(DataGridColumn column)
        {
            ListSortDirection? lsd;
            // The sort cycles through three states per click: unsorted to ascending, ascending to
            // descending, and descending back to unsorted. The clicked column's arrow is set here
            // and the other columns' arrows are cleared.
            switch (column.SortDirection)
            {
                case ListSortDirection.Ascending:
                    lsd = ListSortDirection.Descending;
                    break;
                case ListSortDirection.Descending:
                    lsd = null;
                    break;
                default:
                    lsd = ListSortDirection.Ascending;
                    break;
            }
            foreach (DataGridColumn other in dataTable.Columns)
            {
                if (other != column)
                    other.SortDirection = null;
            }
            column.SortDirection = lsd;
            if (lsd != null)
            {
                ListSortDirection lsddd = lsd.GetValueOrDefault();
                // A CustomSort on the default view orders the rows without changing FeatureVectors
                // itself. Setting it to null restores the collection's own order.
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(dataTable.ItemsSource);
                view.CustomSort = new MySort(lsddd, dataTable.Columns.IndexOf(column));
            }
            else
            {
                var view = (ListCollectionView)CollectionViewSource.GetDefaultView(dataTable.ItemsSource);
                view.CustomSort = null;
            }
        }

        private void dataTable_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            FeatureVector fv = e.Row.Item as FeatureVector;
        }

        private void dataTable_UnloadingRow(object sender, DataGridRowEventArgs e)
        {
            FeatureVector fv = e.Row.Item as FeatureVector;
            if (fv == null)
                return;

            // Only rows that hold a FeatureVector have their background reset to white as they
            // unload.
            e.Row.Background = Brushes.White;
        }

        #endregion // MeasureAll

        #endregion // Delegates


    }

     

    /// <summary>
    /// Compares two FeatureVectors by one feature index, with the sign flipped for a descending
    /// sort.
    /// </summary>
    class MySort : System.Collections.IComparer
     {
         public delegate int TwoArgDelegate(FeatureVector arg1, FeatureVector arg2);
         TwoArgDelegate myCompare;
         public MySort(ListSortDirection direction, int i)
         {
             int dir = 0;
             switch (direction)
             {
                 case ListSortDirection.Ascending: dir = 1; break;
                 case ListSortDirection.Descending: dir = -1; break;
             }
             // The index and the direction are captured once, at construction. In an ascending
             // sort, values 2 and 5 compare negative, so 2 comes first; with dir -1 the sign flips
             // and 5 comes first. The Compare cast throws if the view holds anything other than
             // FeatureVector.
             myCompare = delegate(FeatureVector a, FeatureVector b) { return (a.GetValue(i).CompareTo(b.GetValue(i)) * dir); };
         }

         int System.Collections.IComparer.Compare(object X, object Y)
         {
             return myCompare((FeatureVector)X, (FeatureVector)Y);
         }
    }
}
