using Zenlelio.Micro;

namespace Zenlelio.Micro.Controls
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;


    /// <summary>
    /// Interaction logic for ObbevikThemeControl.xaml
    /// </summary>
    public partial class ObbevikThemeControl : ContentControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Gets the font families available to the application.
        /// </summary>
        /// <value>
        /// An array of font family names available to the application.
        /// </value>
        public string[] FontFamilies
        {
            get
            {
                return fontFamilies;
            }
        }

        /// <summary>
        /// Fixed list bound to the font combo box; it is not read from the fonts installed on the
        /// system.
        /// </summary>
        string[] fontFamilies = new string[] { "Segoe UI 50", "Arial", "Segoe UI" };



        public ObbevikThemeControl()
        {
            InitializeComponent();
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so with no subscriber it does
        /// nothing.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        #endregion 
    }
}
