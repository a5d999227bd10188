/*
 * Code-behind for the import dialog. It keeps a PropertyChanged subscription on whichever view
 * model is the main grid's data context, and moves that subscription when the grid's data context
 * is replaced. When the view model reports that its block list changed, the window selects every
 * entry in the list box. The XAML command bindings send their Executed events to the application
 * command manager.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Xml.XPath;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Resources;
using Zenlelio.Micro;


namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ImportExperimentBlocksWindow.xaml
    /// </summary>
    [WindowAttribute("ImportExperimentBlocksWindow", true)]
    public partial class ImportExperimentBlocksWindow : Window
    {
        ViewModelBase mainGridDataContext;
        public ImportExperimentBlocksWindow()
        {
            InitializeComponent();
            
            // Loading the XAML may already have set the data context, so it is picked up here as
            // well as through the change event.
            SetMainGridDataContext(mainGrid.DataContext as ViewModelBase);
            mainGrid.DataContextChanged += new DependencyPropertyChangedEventHandler(MainGrid_DataContextChanged);
        }

        protected void RoutedCommandExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        void MainGrid_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetMainGridDataContext(e.NewValue as ViewModelBase);
        }

        private void SetMainGridDataContext(ViewModelBase dataContext)
        {
            // Unhooking the previous view model first stops a replaced context from still
            // selecting items in this window.
            if (mainGridDataContext != null) mainGridDataContext.PropertyChanged -= MainGridDataContext_PropertyChanged;
            mainGridDataContext = dataContext;
            if (mainGridDataContext != null)
            {
                // Removing before adding keeps at most one subscription, even when the same object
                // is passed in again.
                mainGridDataContext.PropertyChanged -= MainGridDataContext_PropertyChanged;
                mainGridDataContext.PropertyChanged += MainGridDataContext_PropertyChanged;
            }
        }

        private void MainGridDataContext_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            // Only this exact property name triggers SelectAll. A null or empty name, which
            // usually means "all properties changed", is ignored.
            if (e.PropertyName == "ImportExperimentBlockViewModels") experimentBlocksListBox.SelectAll();
        }
    }
}
