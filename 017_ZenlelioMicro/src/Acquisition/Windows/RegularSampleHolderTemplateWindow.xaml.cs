/*
 * Dialog for naming a regular sample carrier template, either new or renamed according to
 * ModifyMode. The name lives in the embedded template control, and this window only forwards
 * TemplateName to it. On OK the name is trimmed and validated against TemplatesCollection and the
 * view model's template. This happens only when the data context is a
 * TilesSampleHolderTemplateViewModel.
 */
using System.Windows;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for RegularSampleHolderTemplateWindow.xaml
    /// </summary>
    [Window("RegularSampleHolderTemplate", true)]
    public partial class RegularSampleHolderTemplateWindow : Window
    {
        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public RegularSampleHolderTemplateWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Gets or sets the name of the template being edited
        /// </summary>
        public string TemplateName
        {
            get
            {
                // No local storage: reads and writes go straight to templateControl, which exists
                // only after InitializeComponent has run.
                return templateControl.TemplateName;
            }

            set
            {
                templateControl.TemplateName = value;
            }
        }

        /// <summary>
        /// Gets or sets a reference to the templates document collection
        /// </summary>
        public IDocumentCollection TemplatesCollection { get; set; }

        /// <summary>
        /// Gets or sets the mode of modification (New or Rename)
        /// </summary>
        public ModifyMode ModifyMode { get; set; }

        #endregion

        #region Event handling

        private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
        {
            // When the data context is anything else, the name is neither trimmed nor validated,
            // and OK still closes with a true result.
            TilesSampleHolderTemplateViewModel viewModel = this.DataContext as TilesSampleHolderTemplateViewModel;
            if (viewModel != null)
            {
                TemplateName = TemplateName.Trim();

                // ModifyMode and the edited template are passed with the collection, so the
                // outcome depends on the mode the caller set.
                string validationMessage = SampleHolderTemplatesViewModel.ValidateTemplateName(TemplateName,
                    ModifyMode, viewModel.Template, TemplatesCollection);
                if (!string.IsNullOrEmpty(validationMessage))
                {
                    ExtendedMessageBox.Show(validationMessage,
                        Localizer.Instance.GetString("RegularSampleHolderTemplateWindow_InvalidTemplateNameTitle", "Invalid Sample Carrier Template Name"));
                    return;
                }
            }

            DialogResult = true;
            Close();
        }

        private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
        {
            // Set explicitly, so ShowDialog returns false, just as it would for closing without a
            // result.
            DialogResult = false;
            Close();
        }



        #endregion
    }
}
