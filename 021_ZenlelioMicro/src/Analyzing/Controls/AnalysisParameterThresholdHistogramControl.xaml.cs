/*
 * Keeps a threshold histogram editor and its ThresholdInteractiveViewModel in step. On Loaded the
 * control finds that view model through its DataContext and listens for IsInvertHistoRange. When
 * that flag changes, it rebinds the histogram's Low and High to LevelLow and LevelHigh: crossed
 * while inverted, straight otherwise. The drag-start and drag-end handlers share the
 * oldLow/oldHigh snapshot and the view model's IsUndoLocked flag. The lock is set when a drag
 * starts, the levels that moved are written back when it ends, and the lock is cleared last.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Analyzing.Parameters;
using Zenlelio.Micro.Analyzing.ViewModels;
using Zenlelio.Micro.CoreControls;
using CyriTix.Controls;

namespace Zenlelio.Micro.Analyzing.Controls
{
    using System.Windows.Input;

    [Reflection.AnalysisParameterControl("ThresholdHistogram", typeof (AnalysisParameterThresholdHistogram), typeof (AnalysisParameterThresholdHistogramControl))]
    public partial class AnalysisParameterThresholdHistogramControl : ExtendedUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged for the given name; the null check covers the case where nothing
        /// has subscribed yet.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Stays null until Loaded finds the full DataContext chain; it is the instance subscribed
        /// in Loaded and unsubscribed in Unloaded.
        /// </summary>
        ThresholdInteractiveViewModel thresholdInteractiveViewModel = null;

        /// <summary>
        /// Snapshot taken at drag start in the display's orientation, so while inverted oldLow
        /// holds LevelHigh; DragCompleted compares the histogram's Low and High against it to see
        /// which handle moved.
        /// </summary>
        double oldLow = 0;
        double oldHigh = 0;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Methods

        /// <summary>
        /// The constructor.
        /// </summary>
        public AnalysisParameterThresholdHistogramControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The control loaded.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void SegmentationThresholdInteractiveControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Each link of the chain (view model, parameter, interactive view model) may be
            // missing; any gap returns early, so no handler is attached and inversion changes are
            // then ignored.
            AnalysisParameterThresholdHistogramViewModel vm = this.DataContext as AnalysisParameterThresholdHistogramViewModel;
            if (vm == null)
            {
                return;
            }

            AnalysisParameterThresholdHistogram analysisParameterThresholdHistogram = vm.AnalysisParameterThresholdHistogram;
            if (analysisParameterThresholdHistogram == null)
            {
                return;
            }

            ThresholdInteractiveViewModel interactiveViewModel = analysisParameterThresholdHistogram.ViewModel as ThresholdInteractiveViewModel;
            if (interactiveViewModel == null)
            {
                return;
            }

            this.thresholdInteractiveViewModel = interactiveViewModel;
            this.thresholdInteractiveViewModel.PropertyChanged += this.ThresholdInteractiveViewModel_PropertyChanged;

            // When Low is above High without inversion, LevelHighBlueValueConverted is set to -1
            // and then back to its own value. It ends unchanged, but it is assigned twice with a
            // real change in between.
            if (histogramDisplay.Low > histogramDisplay.High && !histogramDisplay.IsInvertRange)
            {
                double temp = this.thresholdInteractiveViewModel.LevelHighBlueValueConverted;
                this.thresholdInteractiveViewModel.LevelHighBlueValueConverted = -1;
                this.thresholdInteractiveViewModel.LevelHighBlueValueConverted = temp;
            }
        }

        /// <summary>
        /// Pairs with the subscription made in Loaded; if Loaded returned early the field is null
        /// and nothing is detached.
        /// </summary>
        private void SegmentationThresholdInteractiveControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (this.thresholdInteractiveViewModel != null)
            {
                this.thresholdInteractiveViewModel.PropertyChanged -= this.ThresholdInteractiveViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// The view model property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ThresholdInteractiveViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // SelectedRegionClass is dropped at once; any other name except IsInvertHistoRange
            // also falls through without action.
            if (e.PropertyName.Equals("SelectedRegionClass"))
            {
                return;
            }

            if (e.PropertyName.Equals("IsInvertHistoRange"))
            {
                // if your low > high make sure we act on the right values Bug# 26604
                if (this.thresholdInteractiveViewModel.IsInvertHistoRange)
                {
                    // The view model first takes the display's current levels, then the bindings
                    // are crossed. Example: Low 40 and High 200 give LevelLow 40 and LevelHigh
                    // 200; after rebinding, the display shows Low 200 and High 40.
                    this.thresholdInteractiveViewModel.LevelLow = this.histogramDisplay.Low;
                    this.thresholdInteractiveViewModel.LevelHigh = this.histogramDisplay.High;

                    var highBinding = new System.Windows.Data.Binding()
                    {
                        Source = this.thresholdInteractiveViewModel,
                        Path = new PropertyPath("LevelHigh"),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    };
                  
                    BindingOperations.SetBinding(this.histogramDisplay, HistogramDisplayControl.LowProperty, highBinding);

                    var lowBinding = new System.Windows.Data.Binding()
                    {
                        Source = this.thresholdInteractiveViewModel,
                        Path = new PropertyPath("LevelLow"),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    };

                    BindingOperations.SetBinding(this.histogramDisplay, HistogramDisplayControl.HighProperty, lowBinding);
                }
                else if (!this.thresholdInteractiveViewModel.IsInvertHistoRange)
                {
                    // The display values are read before rebinding, because a TwoWay binding pulls
                    // the source value into Low and High as soon as it is set. Example: a display
                    // showing Low 200 and High 40 (LevelLow 40, LevelHigh 200) first shows 40 and
                    // 200, then the last two writes make LevelLow 200 and LevelHigh 40.
                    double oldLowLevel = this.histogramDisplay.Low;
                    double oldHighLevel = this.histogramDisplay.High;

                    var lowBinding = new System.Windows.Data.Binding()
                    {
                        Source = this.thresholdInteractiveViewModel,
                        Path = new PropertyPath("LevelLow"),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    };

                    BindingOperations.SetBinding(this.histogramDisplay, HistogramDisplayControl.LowProperty, lowBinding);

                    var highBinding = new System.Windows.Data.Binding()
                    {
                        Source = this.thresholdInteractiveViewModel,
                        Path = new PropertyPath("LevelHigh"),
                        Mode = System.Windows.Data.BindingMode.TwoWay
                    };

                    BindingOperations.SetBinding(this.histogramDisplay, HistogramDisplayControl.HighProperty, highBinding);

                    this.thresholdInteractiveViewModel.LevelLow = oldLowLevel;
                    this.thresholdInteractiveViewModel.LevelHigh = oldHighLevel;
                }
            }
        }

        /// <summary>
        /// The selection slider DragStarted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void HistogramDisplayControl_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Undo stays locked for the whole drag. While inverted, the histogram's Low is bound
            // to LevelHigh, so the snapshot swaps the levels to match what the handles show.
            AnalysisParameterThresholdHistogramViewModel vm = this.DataContext as AnalysisParameterThresholdHistogramViewModel;
            if (vm == null)
            {
                return;
            }

            AnalysisParameterThresholdHistogram analysisParameterThresholdHistogram = vm.AnalysisParameterThresholdHistogram;
            if (analysisParameterThresholdHistogram == null)
            {
                return;
            }

            ThresholdInteractiveViewModel interactiveViewModel = analysisParameterThresholdHistogram.ViewModel as ThresholdInteractiveViewModel;
            if (interactiveViewModel == null)
            {
                return;
            }

            interactiveViewModel.IsUndoLocked = true;

            if (interactiveViewModel.IsInvertHistoRange)
            {
                this.oldLow = interactiveViewModel.LevelHigh;
                this.oldHigh = interactiveViewModel.LevelLow;
            }
            else
            {
                this.oldLow = interactiveViewModel.LevelLow;
                this.oldHigh = interactiveViewModel.LevelHigh;
            }
        }

        /// <summary>
        /// The SelectionSlider DragCompleted.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void HistogramDisplayControl_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            AnalysisParameterThresholdHistogramViewModel vm = this.DataContext as AnalysisParameterThresholdHistogramViewModel;
            if (vm == null)
            {
                return;
            }

            AnalysisParameterThresholdHistogram analysisParameterThresholdHistogram = vm.AnalysisParameterThresholdHistogram;
            if (analysisParameterThresholdHistogram == null)
            {
                return;
            }

            ThresholdInteractiveViewModel interactiveViewModel = analysisParameterThresholdHistogram.ViewModel as ThresholdInteractiveViewModel;
            if (interactiveViewModel == null)
            {
                return;
            }

            // Values are compared exactly with != against the snapshot, so any tiny movement
            // counts as a change; a sender that is not a HistogramDisplayControl skips straight to
            // the final unlock.
            HistogramDisplayControl h = sender as HistogramDisplayControl;

            if (h != null)
            {
                // When both handles moved, LevelLow is written while locked and LevelHigh after
                // unlocking, so only the second write happens with IsUndoLocked false. While
                // inverted, each level takes the opposite handle, matching the crossed bindings.
                if (h.Low != this.oldLow && h.High != this.oldHigh)
                {
                    interactiveViewModel.IsUndoLocked = true;
                    if (interactiveViewModel.IsInvertHistoRange)
                    {
                        interactiveViewModel.LevelLow = h.High;
                    }
                    else
                    {
                        interactiveViewModel.LevelLow = h.Low;
                    }

                    interactiveViewModel.IsUndoLocked = false;

                    if (interactiveViewModel.IsInvertHistoRange)
                    {
                        interactiveViewModel.LevelHigh = h.Low;
                    }
                    else
                    {
                        interactiveViewModel.LevelHigh =h.High;
                    }
                }
                else if (h.Low != this.oldLow)
                {
                    // Only the low handle moved: the lock is lifted for this single write and set
                    // again afterwards.
                    interactiveViewModel.IsUndoLocked = false;
                    if (interactiveViewModel.IsInvertHistoRange)
                    {
                        interactiveViewModel.LevelLow = h.High;
                    }
                    else
                    {
                        interactiveViewModel.LevelLow = h.Low;
                    }

                    interactiveViewModel.IsUndoLocked = true;
                }
                else if (h.High != this.oldHigh)
                {
                    // Only the high handle moved: same unlock, write and relock as the low-only
                    // case, with the handles swapped while inverted.
                    interactiveViewModel.IsUndoLocked = false;
                    if (interactiveViewModel.IsInvertHistoRange)
                    {
                        interactiveViewModel.LevelHigh = h.Low;
                    }
                    else
                    {
                        interactiveViewModel.LevelHigh = h.High;
                    }

                    interactiveViewModel.IsUndoLocked = true;
                }
            }

            // Runs on every path past the chain lookup, so the lock set in DragStarted is always
            // released; that lookup fails in both handlers alike.
            interactiveViewModel.IsUndoLocked = false;
        }

        /// <summary>
        /// The channels combo box_ selection changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void ChannelsComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Keeps combobox selection when clicking combobox.
        /// Needed since ItemsContainerStyle is used to re-style combobox inside a
        /// listview. The first item also automatically checked.
        /// </summary>
        /// <param name="sender">The combobox.</param>
        /// <param name="e">The event parameter.</param>
        private void ChannelsComboBox_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Climbs two templated-parent levels from the combo box to its TreeViewItem and
            // selects that row. The casts are direct, so a parent of another type throws
            // InvalidCastException; the null checks only cover a missing parent.
            ComboBox cbbox = (ComboBox)sender;
            if (cbbox != null)
            {
                ContentPresenter cpres = (ContentPresenter)cbbox.TemplatedParent;
                if (cpres != null)
                {
                    TreeViewItem tvitem = (TreeViewItem)cpres.TemplatedParent;
                    if (tvitem != null)
                    {
                        tvitem.IsSelected = true;
                    }
                }
            }
        }
        #endregion   
    }
}
