/*
 * Code-behind for the multi-track panel: it keeps one subscription to the TracksModified event of
 * the current TransactedExperimentViewModel's MultiTrackViewModel and moves that subscription
 * whenever the DataContext changes. When tracks change, the camera section flag is set to
 * expanded. A set of plain field-backed flags records which sections should be expanded on a track
 * selection. A bindable ShowFocusAsStitchingReference property is exposed, and bring-into-view
 * requests are swallowed so inner elements do not scroll the panel.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
   /// <summary>
   /// Interaction logic for MultiTrackControl.xaml
   /// </summary>
   [SupportsAdvancedMode(true)]
   public partial class MultiTrackControl : ExtendedUserControl
   {
      /// <summary>
      /// Registered as a dependency property with default false so markup can bind or style it; the
      /// CLR wrapper below only forwards to GetValue and SetValue.
      /// </summary>
      public static readonly DependencyProperty ShowFocusAsStitchingReferenceProperty =
        DependencyProperty.Register("ShowFocusAsStitchingReference",
                                    typeof(bool),
                                    typeof(MultiTrackControl),
                                    new FrameworkPropertyMetadata(false));

      public MultiTrackControl()
      {
         // Subscribed before InitializeComponent so a DataContext assigned while the markup loads
         // is caught by the handler.
         DataContextChanged += MultiTrackControl_DataContextChanged;

         InitializeComponent();

         // Covers a DataContext that is already present after loading; removing before adding
         // keeps exactly one subscription even if the handler above has already attached it.
         TransactedExperimentViewModel vm = DataContext as TransactedExperimentViewModel;
         if(vm != null)
         {
            vm.MultiTrackViewModel.TracksModified -= MultiTrackViewModel_TracksModified;
            vm.MultiTrackViewModel.TracksModified += MultiTrackViewModel_TracksModified;
         }
      }

      public bool ShowFocusAsStitchingReference
      {
         get { return (bool)GetValue(ShowFocusAsStitchingReferenceProperty); }
         set { SetValue(ShowFocusAsStitchingReferenceProperty, value); }
      }

      /// <summary>
      /// Denotes, the camera needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsCameraExpanded
      {
         get
         {
            return isCameraExpanded;
         }
         set
         {
            // The setter only stores the value and raises no change notification; the same holds
            // for the other section flags below.
            isCameraExpanded = value;
         }
      }

      /// <summary>
      /// Denotes, the post processing needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsPostProcessingExpanded
      {
         get
         {
            return isPostProcessingExpanded;
         }
         set
         {
            isPostProcessingExpanded = value;
         }
      }

      /// <summary>
      /// Denotes, the focus needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsFocussingExpanded
      {
         get
         {
            return isFocussingExpanded;
         }
         set
         {
            isFocussingExpanded = value;
         }
      }

      /// <summary>
      /// Denotes, the Display needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsDisplayExpanded
      {
         get
         {
            return isDisplayExpanded;
         }
         set
         {
            isDisplayExpanded = value;
         }
      }

      /// <summary>
      /// Denotes, the ZStack needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsZStackExpanded
      {
         get
         {
            return isZStackExpanded;
         }
         set
         {
            isZStackExpanded = value;
         }
      }

      /// <summary>
      /// Denotes, the acquisition needs to be expanded on a multitrack item selection.
      /// </summary>
      public bool IsAcquisitionExpanded
      {
         get
         {
            return isAcquisitionExpanded;
         }
         set
         {
            isAcquisitionExpanded = value;
         }
      }

      /// <summary>
      /// Detaches from the old view model before attaching to the new one, so a replaced
      /// DataContext no longer drives this control.
      /// </summary>
      void MultiTrackControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         TransactedExperimentViewModel oldValue = e.OldValue as TransactedExperimentViewModel;
         if(oldValue != null)
         {
            if(oldValue.MultiTrackViewModel != null)
            {
               oldValue.MultiTrackViewModel.TracksModified -= MultiTrackViewModel_TracksModified;
            }
         }

         TransactedExperimentViewModel vm = e.NewValue as TransactedExperimentViewModel;
         if(vm != null)
         {
            // Removing first means that setting the same view model again still leaves a single
            // subscription.
            vm.MultiTrackViewModel.TracksModified -= MultiTrackViewModel_TracksModified;
            vm.MultiTrackViewModel.TracksModified += MultiTrackViewModel_TracksModified;
         }
      }

      /// <summary>
      /// Any track modification expands the camera section; the other section flags stay as they
      /// were.
      /// </summary>
      void MultiTrackViewModel_TracksModified(object sender, ObjectDataEventArgs e)
      {
         IsCameraExpanded = true;
      }

      /// <summary>
      /// Marking the request handled stops it from bubbling up the visual tree, so ancestor scroll
      /// viewers do not scroll to the requesting element.
      /// </summary>
      private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
      {
         e.Handled = true;
      }

      /// <summary>
      /// Backing fields for the section flags, all false until set.
      /// </summary>
      bool isCameraExpanded;
      bool isPostProcessingExpanded;
      bool isFocussingExpanded;
      bool isDisplayExpanded;
      bool isZStackExpanded;
      bool isAcquisitionExpanded;
  }
}
