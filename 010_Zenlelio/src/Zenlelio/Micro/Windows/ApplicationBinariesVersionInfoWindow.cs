/*
 * Shows the program folder and the version details of the application's binaries, either as a list
 * of FileVersionInfo entries or as one read-only text. Both views are filled in OnLoaded. The two
 * toggle buttons run commands that set IsListVersionInfosDisplayed. FilePathToFileNameConverter
 * shortens a full path to its file name for display.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Windows
{
    [WindowAttribute("ApplicationBinariesVersionInfo", true)]
    public partial class ApplicationBinariesVersionInfoWindow : Window
    {
        /// <summary>
        /// Chooses the list view (true, the default) or the text view. In this class only the two
        /// select commands change it.
        /// </summary>
        public static readonly DependencyProperty IsListVersionInfosDisplayedProperty = DependencyProperty.Register("IsListVersionInfosDisplayed", typeof(bool), typeof(ApplicationBinariesVersionInfoWindow), new UIPropertyMetadata(true));

        private System.Windows.Input.ICommand selectListDisplayCommand;
        private System.Windows.Input.ICommand selectTextDisplayCommand;

        public ApplicationBinariesVersionInfoWindow()
        {
            InitializeComponent();
        }

        public bool IsListVersionInfosDisplayed
        {
            get
            {
                return (bool)GetValue(IsListVersionInfosDisplayedProperty);
            }

            set
            {
                SetValue(IsListVersionInfosDisplayedProperty, value);
            }
        }

        /// <summary>
        /// Created on first get and then reused, so the ToggleButton binding always sees the same
        /// command instance. The command parameter is ignored.
        /// </summary>
        public System.Windows.Input.ICommand SelectListDisplayCommand
        {
            get
            {
                if(selectListDisplayCommand == null)
                {
                    selectListDisplayCommand = new RelayCommand(delegate(object param)
                    {
                        IsListVersionInfosDisplayed = true;
                    });
                }

                return selectListDisplayCommand;
            }
        }

        /// <summary>
        /// Mirror of SelectListDisplayCommand that switches to the text view.
        /// </summary>
        public System.Windows.Input.ICommand SelectTextDisplayCommand
        {
            get
            {
                if(selectTextDisplayCommand == null)
                {
                    selectTextDisplayCommand = new RelayCommand(delegate(object param)
                    {
                        IsListVersionInfosDisplayed = false;
                    });
                }

                return selectTextDisplayCommand;
            }
        }

        /// <summary>
        /// Runs on every Loaded event and rebuilds both views from ApplicationVersionHelper. The
        /// folder field keeps its content when ApplicationEnvironment.Instance is null.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ApplicationEnvironment environment = ApplicationEnvironment.Instance;
            if(environment != null)
            {
                programFolderTextField.Content = environment.GetFolderPath(SpecialFolder.Program);
            }
            
            versionInfosList.ItemsSource = new ObservableCollection<System.Diagnostics.FileVersionInfo>(ApplicationVersionHelper.GetBinariesVersionInfos());
            versionInfosText.Text = ApplicationVersionHelper.GetBinariesVersionInformationText();
        }  
    }

    /// <summary>
    /// One-way converter from a full path to its last segment; for example, a path ending in
    /// "bin\app.dll" becomes "app.dll". Null, non-string or empty input gives an empty string.
    /// </summary>
    internal class FilePathToFileNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string filePath = value as string;

            if(string.IsNullOrEmpty(filePath) == false)
            {
                return System.IO.Path.GetFileName(filePath);
            }

            return string.Empty;
        }

        /// <summary>
        /// Converting back is not supported and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("This method should never be called.");
        }

        #endregion
    }
}
