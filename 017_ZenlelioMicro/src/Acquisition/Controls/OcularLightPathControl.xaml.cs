/*
 * Code-behind for the light path panel: it watches this control's ShowAdvancedMode value and, when
 * the value is turned off, turns off the settings editor flag on the ImmediateExperimentViewModel
 * in the DataContext. Bring-into-view requests are also swallowed here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Controls
{
   /// <summary>
   /// Interaction logic for OcularLightPathControl.xaml
   /// </summary>
	[SupportsAdvancedMode(true)]
   public partial class OcularLightPathControl : ExtendedUserControl
   {
      private bool _showAllHooked;

      public OcularLightPathControl()
      {
         // Registers a callback for ShowAdvancedMode changes on this instance; it is added before
         // InitializeComponent so values applied while the markup loads are seen too.
         DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty(AdvancedContainer.ShowAdvancedModeProperty, typeof(ExtendedUserControl));
         dpd.AddValueChanged(this, ThisControl_ShowAllChanged);
         _showAllHooked = true;
         Loaded += ThisControl_Loaded;
         Unloaded += ThisControl_Unloaded;

         InitializeComponent();
      }

      private void ThisControl_Loaded(object sender, RoutedEventArgs e)
      {
         if(!_showAllHooked)
         {
            DependencyPropertyDescriptor.FromProperty(AdvancedContainer.ShowAdvancedModeProperty, typeof(ExtendedUserControl)).AddValueChanged(this, ThisControl_ShowAllChanged);
            _showAllHooked = true;
         }
      }

      private void ThisControl_Unloaded(object sender, RoutedEventArgs e)
      {
         if(_showAllHooked)
         {
            DependencyPropertyDescriptor.FromProperty(AdvancedContainer.ShowAdvancedModeProperty, typeof(ExtendedUserControl)).RemoveValueChanged(this, ThisControl_ShowAllChanged);
            _showAllHooked = false;
         }
      }

      private void ThisControl_ShowAllChanged(object sender, EventArgs e)
      {
         // Does nothing unless the DataContext is an ImmediateExperimentViewModel.
         ImmediateExperimentViewModel immediateExperimentViewModel = DataContext as ImmediateExperimentViewModel;
         if(immediateExperimentViewModel != null)
         {
            bool showAdvanced = (bool)GetValue(AdvancedContainer.ShowAdvancedModeProperty);
            // Switching advanced mode on leaves the view model as it is; only switching it off
            // clears IsSettingsEditor.
            if(showAdvanced) 
            {
               return;
            }

            if(immediateExperimentViewModel.IsSettingsEditor)
            {
               immediateExperimentViewModel.IsSettingsEditor = false;
            }
         }
      }

      // Handler to avoid scrolling for lens list expanding the light path box
      private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
      {
         e.Handled = true;
      }
   }
}
