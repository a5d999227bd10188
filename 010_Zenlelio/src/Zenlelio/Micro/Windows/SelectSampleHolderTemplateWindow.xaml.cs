/*
 * Dialog for picking a sample-holder template. It passes the initial selection and a fixed holder
 * type down to the embedded templates control and reads the chosen template back from it. OK or a
 * template double-click sets DialogResult to true and closes, while Cancel closes without setting
 * it, so ShowDialog returns false.
 */
namespace Zenlelio.Micro.Windows
{
  using System.Windows;
  using System.Windows.Controls;
  using Zenlelio.Micro.Application;
  using Zenlelio.Micro.Reflection;

/// <summary>
  /// Interaction logic for SelectSampleHolderTemplateWindow.xaml
  /// </summary>
  [Zenlelio.Micro.Reflection.Window("SelectSampleHolderTemplate", true)]
  public partial class SelectSampleHolderTemplateWindow : Window
  {
    private bool clearExisitingPositions;
    private string helpid;

    public SelectSampleHolderTemplateWindow()
    {
      this.InitializeComponent();
      // Starts empty, so HelpID returns an empty string rather than null until it is set.
      this.helpid = string.Empty;
    }

    public bool ClearExisitingPositions
    {
      get
      {
        return this.clearExisitingPositions;
      }

      set
      {
        this.clearExisitingPositions = value;
      }
    }

        /// <summary>
        /// The setter puts the help ID on the window itself, named
        /// thisSelectSampleHolderTemplateControl, at the moment it is set, and then stores the
        /// value for the getter.
        /// </summary>
        public string HelpID
        {
            get
            {
                return this.helpid;
            }

            set
            {
                // if we do it in XAML, it won't work for modal windows.
                this.thisSelectSampleHolderTemplateControl.SetValue(Micro.Application.HelpProvider.IDProperty, value);
                this.helpid = value;
            }
        }

    /// <summary>
    /// Delegates to the templates control; meaningful after the dialog has returned true.
    /// </summary>
    public DocumentInfo GetSelectedTemplateDocumentInfo()
    {
      return this.templatesControl.GetSelectedTemplateDocumentInfo();
    }

    public void SetInitialSelectedTemplateName(string templateName)
    {
      this.templatesControl.InitialSelectedTemplateName = templateName;
    }

    public void SetSampleHolderTypeName(string name)
    {
      this.templatesControl.FixedSampleHolderTypeName = name;
    }

    private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
    {
      this.Apply();
    }

    private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void TemplatesControl_SampleHolderTemplateDoubleClick(object sender, Zenlelio.Micro.Controls.SampleHolderTemplateDocumentInfoEventArgs e)
    {
      this.Apply();
    }

    /// <summary>
    /// WPF accepts a DialogResult only on a window opened with ShowDialog, so this path requires a
    /// modal window.
    /// </summary>
    private void Apply()
    {
      this.DialogResult = true;
      this.Close();
    }

  }
}
