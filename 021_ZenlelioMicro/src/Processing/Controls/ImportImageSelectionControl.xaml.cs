/*
 * Switches image selection between automatic and sequential modes. The view model is resolved
 * lazily from the ObjectDataProvider in DataContext, or created locally when none is found. Once
 * the control is initialized outside the designer, the view model is given the two child selection
 * view models and set to Automatic mode. After that, the toggle buttons change the mode.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Processing.Import;
using Zenlelio.Micro.Processing.ViewModels;

#endregion

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    ///   Interaction logic for ImportImageSelectionControl.xaml
    /// </summary>
    public partial class ImportImageSelectionControl
    {
        #region Fields

        /// <summary>
        /// Cached on first access. A later change of DataContext does not replace it.
        /// </summary>
        private IImportImageSelectionViewModel viewModel;

        #endregion

        #region Properties

        private IImportImageSelectionViewModel ViewModel
        {
            get
            {
                if (this.viewModel == null)
                {
                    ObjectDataProvider provider;

                    // The view model is taken from the provider's instance only when the
                    // DataContext is an ObjectDataProvider whose object implements the interface.
                    if ((provider = this.DataContext as ObjectDataProvider) != null)
                    {
                        this.viewModel = provider.ObjectInstance as IImportImageSelectionViewModel;
                    }

                    // The fallback instance belongs to this control alone and is not shared with
                    // any parent view.
                    if (this.viewModel == null)
                    {
                        this.viewModel = new ImportImageSelectionViewModel();
                    }
                }

                return this.viewModel;
            }
        }

        #endregion

        #region Constructors

        public ImportImageSelectionControl()
        {
            this.InitializeComponent();
        }

        #endregion

        #region  Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The view model wiring is skipped in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                // The direct cast requires each child's DataContext to be an ObjectDataProvider. A
                // null DataContext passes the cast and is skipped by the check that follows.
                var dataProvider = (ObjectDataProvider)automaticSelectionControl.DataContext;
                if (dataProvider != null)
                {
                    this.ViewModel.AutomaticImportViewModel = dataProvider.ObjectInstance as IImportAutomaticImageSelectionViewModel;
                }
                dataProvider = (ObjectDataProvider)sequentialSelectionControl.DataContext;
                if (dataProvider != null)
                {
                    this.ViewModel.SequentialImportViewModel = dataProvider.ObjectInstance as IImportSequentialImageSelectionViewModel;
                }

                // Automatic is the starting mode, whatever state the toggle buttons are in.
                this.ViewModel.ImportMode = ImageImportMode.Automatic;
            }
        }

        private void automaticToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ImportMode = ImageImportMode.Automatic;
        }

        private void sequentialToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.ViewModel.ImportMode = ImageImportMode.Sequential;
        }

        #endregion
    }
}
