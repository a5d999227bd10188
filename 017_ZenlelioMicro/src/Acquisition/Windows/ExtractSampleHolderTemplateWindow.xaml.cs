/*
 * Dialog that asks for a name for a new sample carrier template. The name is bound to the
 * TemplateName dependency property. OK trims the name and checks it against TemplatesCollection,
 * which must be set before OK is pressed. If the check fails, the dialog stays open with a
 * message.
 */
using System.Windows;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for ExtractSampleHolderTemplateWindow.xaml
    /// </summary>
    [Window("ExtractSampleHolderTemplate", true)]
    public partial class ExtractSampleHolderTemplateWindow : Window
    {
        #region Private members

        /// <summary>
        /// Backs TemplateName; the text box updates it on every keystroke.
        /// </summary>
        public static readonly DependencyProperty TemplateNameProperty = DependencyProperty.Register("TemplateName",
            typeof(string), typeof(ExtractSampleHolderTemplateWindow), new UIPropertyMetadata());

        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public ExtractSampleHolderTemplateWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Gets or sets the name being edited
        /// </summary>
        public string TemplateName
        {
            get
            {
                return (string)GetValue(TemplateNameProperty);
            }

            set
            {
                SetValue(TemplateNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a reference to the templates collection
        /// </summary>
        public IDocumentCollection TemplatesCollection { get; set; }

        #endregion

        #region Event handling

        private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
        {
            // Trimmed first, so surrounding spaces neither reach the validator nor stay in
            // TemplateName.
            TemplateName = TemplateName.Trim();

            // Perform validation
            string validationMessage = SampleHolderTemplatesViewModel.ValidateTemplateName(TemplateName, ModifyMode.New, null, TemplatesCollection);
            // Validation runs with ModifyMode.New and null in place of an existing template.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                ExtendedMessageBox.Show(validationMessage, Localizer.Instance.GetString("ExtractSampleHolderTemplateWindow_InvalidTemplateName", "Invalid Template Name"));
                return;
            }

            // Only this path makes ShowDialog return true; Cancel closes without setting
            // DialogResult, which yields false.
            DialogResult = true;
            Close();
        }

        private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
