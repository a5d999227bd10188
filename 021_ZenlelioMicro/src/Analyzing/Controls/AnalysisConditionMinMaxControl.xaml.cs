/*
 * Edits a minimum/maximum classification condition for the selected region class. It opens a modal
 * condition selection dialog and, depending on how the dialog closes, either keeps the chosen
 * features or rolls the condition back. It also debounces edits in the min/max spin boxes, so an
 * undo snapshot is pushed 100 ms after the last change rather than on every keystroke. All work
 * goes through the ClassViewModel property, so nothing happens unless the data context holds a
 * min/max condition. The dialog reference and the debounce timer are the only state the methods
 * share.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows; 
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input; 
using System.Windows.Threading;
using Zenlelio.Micro;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

#endregion // Using directives

namespace Zenlelio.Micro.Analyzing.Controls
{
	/// <summary>
	/// Interaction logic for AnalysisConditionMinMaxControl.xaml  
	/// </summary>
	[AnalysisConditionControl("ConditionMinMax", typeof(AnalysisConditionMinMax), typeof(AnalysisConditionMinMaxControl))]
	public partial class AnalysisConditionMinMaxControl : ExtendedUserControl
	{
        #region Fields

        /// <summary>
        /// Holds the selection dialog only while it is open. SelectionWindow_Closed sets it back to
        /// null.
        /// </summary>
        private RegionConditionSelectionWindow selectionWindow;

        /// <summary>
        /// Created on the first spin box edit and reused afterwards. Every edit restarts it, and
        /// its Tick pushes the undo snapshot.
        /// </summary>
        private DispatcherTimer dispatcherTimerConditionValue = null;

		#endregion // Fields

		#region Initialization

		public AnalysisConditionMinMaxControl() 
		{
			InitializeComponent();
        }

		#endregion // Initialization
         
		#region Methods
          
         
        /// <summary>
        /// Returns null unless the DataContext is an AnalysisConditionViewModel whose
        /// AnalysisCondition is an AnalysisConditionMinMax. Callers therefore do nothing when this
        /// control is bound to any other kind of condition.
        /// </summary>
        [CanBeNull]
        private ClassViewModel ClassViewModel
        {
            get
            {
                AnalysisConditionViewModel analysisConditionViewModel = this.DataContext as AnalysisConditionViewModel;
                if (analysisConditionViewModel == null)
                {
                    return null;
                }
                AnalysisConditionMinMax analysisConditionMinMax = analysisConditionViewModel.AnalysisCondition as AnalysisConditionMinMax;
                if (analysisConditionMinMax == null)
                {
                    return null;
                }
                return analysisConditionViewModel.ClassViewModel;
            }
        } 

        /// <summary>
        /// Quietly returns when there is no class view model or no selected region class. It throws
        /// only if the dialog cannot be found. An undo snapshot is pushed before the dialog opens,
        /// so a cancel can fall back to it through RestoreCondition.
        /// </summary>
        public void SelectCondition()
        {
            ClassViewModel classViewModel = this.ClassViewModel;
            if (classViewModel == null)
            {
                return;
            } 

            RegionClass regionClass = classViewModel.SelectedRegionClass;
            if (regionClass == null)
            {
                return;
            } 

            // These checks run before the snapshot is pushed, so an early return or this throw
            // leaves the undo stack untouched.
            this.selectionWindow = WindowManager.GetWindow("RegionConditionSelectionWindow") as RegionConditionSelectionWindow;
            if (this.selectionWindow == null)
            {
                throw new InvalidOperationException("Can not find RegionConditionSelectionWindow");
            }
           
            // keep a backup of the original condition
            classViewModel.PushUndoCondition();

            ObjectNamespaceDictionary.Instance.Remove("RegionConditionViewModel");
            // The entry is removed from the namespace dictionary just before this read. If the
            // lookup does not give an ObjectDataProvider holding a RegionConditionViewModel, the
            // dialog is not shown and no result is applied.
            var objectDataProvider = ObjectNamespaceDictionary.Instance["RegionConditionViewModel"] as ObjectDataProvider;
            if (objectDataProvider != null)
            {
                RegionConditionViewModel regionConditionViewModel = objectDataProvider.Data as RegionConditionViewModel;
                if (regionConditionViewModel != null)
                {
                    // The dialog view model receives the class's channel information and analysis
                    // setting, and always opens on the OBJECT feature hierarchy.
                    this.selectionWindow.DataContext = regionConditionViewModel;
                    regionConditionViewModel.ImageChannelInformations = classViewModel.ImageChannelInformations;
                    regionConditionViewModel.ImageAnalysisSetting = classViewModel.ImageAnalysisSetting;
                    regionConditionViewModel.SelectedFeatureHierarchy = FeatureHierarchy.OBJECT;
                    this.selectionWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Subscribed before ShowDialog so the field is cleared once the dialog closes.
                    this.selectionWindow.Closed += new EventHandler(this.SelectionWindow_Closed);
                    // The image-update flag stays set and the main window stays disabled for
                    // exactly as long as ShowDialog blocks. Both are reset right after it returns,
                    // in reverse order.
                    classViewModel.PreventTriggerConditionImageUpdate = true;
                    System.Windows.Application.Current.MainWindow.IsEnabled = false;
                    bool? res = this.selectionWindow.ShowDialog();
                    System.Windows.Application.Current.MainWindow.IsEnabled = true;
                    classViewModel.PreventTriggerConditionImageUpdate = false;
                    // change back from temp backup
                    if (res != null)
                    {
                        // True keeps the edits, false restores the snapshot, and null does
                        // neither.
                        if (res.Value)
                        {
                            // After an accepted dialog, every min/max condition of the selected
                            // class loses its feature collections that hold no items. After that,
                            // ResetCondition runs.
                            foreach (AnalysisConditionBase analysisCondition in regionClass.Conditions)
                            {
                                AnalysisConditionMinMax analysisConditionMinMax = analysisCondition as AnalysisConditionMinMax;
                                if (analysisConditionMinMax != null && analysisConditionMinMax.FeatureMinMaxCollections != null)
                                {
                                    FeatureMinMaxCollections1 featureMinMaxCollections = analysisConditionMinMax.FeatureMinMaxCollections.Collection;
                                    if (featureMinMaxCollections != null && featureMinMaxCollections.Count > 0)
                                    {
                                        // Runs backwards so that a removal does not shift entries
                                        // not yet visited. For example, child counts [2, 0, 0]:
                                        // i=2 removed, i=1 removed, i=0 kept, leaving one
                                        // collection.
                                        for (int i = featureMinMaxCollections.Count - 1; i >= 0; --i)
                                        {
                                            if (featureMinMaxCollections[i].Collection.Count < 1)
                                            {
                                                featureMinMaxCollections.Remove(featureMinMaxCollections[i]);
                                            }
                                        }
                                    }
                                }
                            }
                            classViewModel.ResetCondition();
                        }
                        else
                        {
                            //revert back
                            classViewModel.RestoreCondition();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removing a new delegate works because it compares equal to the one that was added, with
        /// the same target and method. Clearing the field ends this control's reference to the
        /// dialog.
        /// </summary>
        private void SelectionWindow_Closed(object sender, EventArgs e)
        {
            this.selectionWindow.Closed -= new EventHandler(this.SelectionWindow_Closed);
            this.selectionWindow = null;
        }

        /// <summary>
        /// Walks up from the clicked element to its ListBoxItem and makes that item's data the
        /// current item of minMaxList's default collection view.
        /// </summary>
        private void FeatureMinMaxListPreviewMouseDown(object sender, MouseEventArgs e)
        {
            // Attention: We need this workaround here!
            // It is not possible to set the selected item without setting the selected item programmatically by using the current item.
            // It was not possible to set the SelectedItem or CoreItem because of the internal business logic in the ListBox.
            // This method does nothing than try to set the current item of the list

            var dependecyObject = (DependencyObject)e.OriginalSource;
            if (dependecyObject == null)
            {
                return;
            }

            dependecyObject = ExtendedVisualTreeHelper.FindVisualParent(dependecyObject, typeof(ListBoxItem), false);
            if (dependecyObject == null)
            {
                return;
            }

            var selectedItem = dependecyObject as ListBoxItem;
            if (selectedItem == null)
            {
                return;
            }

            // When the item found does not hold a FeatureMinMaxCollection, as for a click inside a
            // nested list, the search runs again from that item to reach an enclosing ListBoxItem.
            // The content of the second item is not checked.
            var selectedFeatureMinMaxCollection = selectedItem.Content as FeatureMinMaxCollection;
            if (selectedFeatureMinMaxCollection == null)
            {
                dependecyObject = ExtendedVisualTreeHelper.FindVisualParent(selectedItem, typeof(ListBoxItem), false);
                if (dependecyObject == null)
                {
                    return;
                }
                selectedItem = dependecyObject as ListBoxItem;
                if (selectedItem == null)
                {
                    return;
                }
            }

            ICollectionView view = CollectionViewSource.GetDefaultView(this.minMaxList.ItemsSource);
            if (view != null)
            {
                // Uses the item's DataContext rather than its Content, so this also works for the
                // item found by the second search.
                view.MoveCurrentTo(selectedItem.DataContext);
            }
        }

        #endregion // Methods





        #region handle spin text box events  

        /// <summary>
        /// Sets the Tag of the edited element to true before scheduling the debounced undo push.
        /// </summary>
        private void OnMinOrMaxSpinTextBoxSourceUpdated(object sender)
        {
            FrameworkElement element = (FrameworkElement)sender;
            element.Tag = true; 
            this.TriggerConditionValueUpdate();
        }

        /// <summary>
        /// e.OriginalSource is taken as the edited element and cast to FrameworkElement.
        /// </summary>
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            OnMinOrMaxSpinTextBoxSourceUpdated(e.OriginalSource);
        }


        /// <summary>
        /// While true, spin box edits schedule no undo push. The Tag is still set.
        /// </summary>
        internal bool PreventTriggerConditionValueUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Debounces edits: each call stops the timer and restarts the 100 ms wait. For example,
        /// five edits 30 ms apart produce a single Tick 100 ms after the fifth edit.
        /// </summary>
        private void TriggerConditionValueUpdate()
        {
            if (this.PreventTriggerConditionValueUpdate)
            {
                return;
            }

            if (this.dispatcherTimerConditionValue == null)
            {
                this.dispatcherTimerConditionValue = new DispatcherTimer();
                this.dispatcherTimerConditionValue.Tick += this.ConditionEvent;
            }
            this.dispatcherTimerConditionValue.Stop();
            this.dispatcherTimerConditionValue.Interval = new TimeSpan(0, 0, 0, 0, 100);
            this.dispatcherTimerConditionValue.Start();
        }

        /// <summary>
        /// Stops the timer after one run, so each burst of edits pushes exactly one snapshot.
        /// </summary>
        private void ConditionEvent(object sender, EventArgs e)
        {
            this.UpdateConditionValue();
            this.dispatcherTimerConditionValue.Stop();
        }

        /// <summary>
        /// Pushes the current condition as an undo step. It does nothing when ClassViewModel is
        /// null.
        /// </summary>
        private void UpdateConditionValue()
        {
            ClassViewModel classViewModel = this.ClassViewModel;
            if (classViewModel != null)
            {
                classViewModel.PushUndoCondition();
            } 
        }
        #endregion
    }
}
