/*
 * Lets the user build an ordered list of measurement features from the valid ones. Double-clicking
 * in treeViewValidFeatures adds a copy after the current selection in listBoxSelectedFeatures, and
 * pressing Delete there removes an entry. Left and Right edit whatever collection is bound as that
 * list's ItemsSource, while LeftAll and RightAll edit SelectedFeatures.Features, so both must
 * refer to the same collection for the list and the bulk actions to agree. Valid features are read
 * from the shared FeatureManager.Instance.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.Controls
{
    public partial class FeatureSelector : ExtendedUserControl, INotifyPropertyChanged
    {
        #region private fields

        /// <summary>
        /// Backing store for SelectedFeatures, which stays null until a caller assigns it; LeftAll
        /// and RightAll dereference it without a check, so it must be set before they run.
        /// </summary>
        SelectedFeatures selectedFeatures;

        #endregion private fields

        # region public dependency properties

        /// <summary>
        /// Implementation of the interface INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the event manager, that a property was changed.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            // Checks for subscribers first, because invoking an event that has none attached would
            // throw NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion public dependency properties

        #region initializing code

        public FeatureSelector()
        {
            InitializeComponent();
        }

        #endregion initializing code

        #region public properties

        /// <summary>
        /// Gets the list of features that're valid for the current module or selected analyzing method.
        /// </summary>
        public AvailableMeasurementFeatureInfoCollection ValidFeatures
        {
            // Read from the singleton on every get, so this control keeps no copy and always sees
            // the manager's current list.
            get { return FeatureManager.Instance.ValidFeatures; }
        }

        /// <summary>
        /// Gets or sets the list of features that're selected
        /// for analyzing by the current analyzing method.
        /// </summary>
        public SelectedFeatures SelectedFeatures
        {
            get { return selectedFeatures; }
            // Raises the notification on every set, so bindings pick up the new object, even when
            // the same instance is assigned again.
            set { selectedFeatures = value; OnPropertyChanged("SelectedFeatures"); }
        }

        #endregion public properties

        #region public methods

        /// <summary>
        /// Adds the selected valid feature to the selected feature list.
        /// </summary>
        public void Left()
        {
            // get the selected feature
            var selectedFeature = treeViewValidFeatures.SelectedItem as AvailableMeasurementFeatureInfo;
            if (selectedFeature == null) return;
            // Wraps the picked entry in a new MeasurementFeatureInfo, so the same valid feature
            // can be added more than once as separate entries.
            MeasurementFeatureInfo addFeature = new MeasurementFeatureInfo(selectedFeature);
            MeasurementFeatureInfoCollection selectedFeatures = listBoxSelectedFeatures.ItemsSource as MeasurementFeatureInfoCollection;
            if (selectedFeatures != null)
            {
                int selectedIndex = listBoxSelectedFeatures.SelectedIndex;
                // Inserts just below the current selection and moves the selection onto the new
                // entry. With index 1 selected, the copy lands at 2 and index 2 becomes selected,
                // so repeated adds stay in click order. With nothing selected, the entry is
                // appended at the end.
                if (selectedIndex >= 0)
                {
                    selectedFeatures.Insert(selectedIndex + 1, addFeature);
                    listBoxSelectedFeatures.SelectedIndex = selectedIndex + 1;
                }
                else
                {
                    selectedFeatures.Add(addFeature);
                }
            }
        }

        /// <summary>
        /// Removes an item from the right (selected feature) list.
        /// </summary>
        public void Right()
        {
            ListBox listControl = listBoxSelectedFeatures;

            int selectedIndex = listControl.SelectedIndex;
            if (selectedIndex < 0)
                return;

            MeasurementFeatureInfoCollection selectedFeatures = listControl.ItemsSource as MeasurementFeatureInfoCollection;
            if (selectedFeatures == null)
                return;

            selectedFeatures.RemoveAt(selectedIndex);

            // Keeps the selection near the removed spot. Removing index 2 of 3 leaves 2 items, and
            // Min(1, 2) selects index 1, the new last entry; emptying the list gives -1, which
            // clears the selection.
            selectedIndex = Math.Min(selectedFeatures.Count - 1, selectedIndex);
            listControl.SelectedIndex = selectedIndex;
        }

        /// <summary>
        ///  Copies all valid features to the selected feature list.
        /// </summary>
        public void LeftAll()
        {
            // Replaces rather than merges: earlier picks and their order are discarded, then one
            // new entry per valid feature is added in ValidFeatures order.
            this.SelectedFeatures.Features.Clear();
            MeasurementFeatureInfo addFeature;
            foreach (AvailableMeasurementFeatureInfo feature in this.ValidFeatures)
            {
                addFeature = new MeasurementFeatureInfo(feature);
                this.SelectedFeatures.Features.Add(addFeature);
            }
        }

        /// <summary>
        ///  Removes all features from the right (selected feature) list.
        /// </summary>
        public void RightAll()
        {
            this.SelectedFeatures.Features.Clear();
        }

        #endregion public methods

        #region UI events

        /// <summary>
        /// KeyDown event handler of the selected feature list.
        /// </summary>
        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                ListBox listBox = sender as ListBox;
                if (listBox == listBoxSelectedFeatures)
                {
                    Right();
                }
                // Delete is marked handled even when the sender is another list, which stops the
                // key from bubbling to parent elements.
                e.Handled = true;
            }

        }

        /// <summary>
        /// MouseDoubleClick event handler of the valid feature list.
        /// </summary>
        private void treeViewValidFeatures_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Left();
        }

        #endregion UI events
    }
}
