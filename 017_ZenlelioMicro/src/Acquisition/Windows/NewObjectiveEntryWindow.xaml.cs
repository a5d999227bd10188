/*
 * Lets the user enter an objective value through ObjectiveEntry, which raises PropertyChanged on
 * each set for binding. The backing field is static, so the value starts at 1.0 and is shared by
 * every instance, carrying over from one opening of the window to the next. The window closes
 * through its close button, and routed commands are handed to ApplicationCommandManager.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Zenlelio.Micro.Application;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for NewObjectiveEntryWindow.xaml
    /// </summary>
    [WindowAttribute("NewObjectiveEntryWindow", false)]
    public partial class NewObjectiveEntryWindow : Window, INotifyPropertyChanged
    {
        #region Constructors & Finalizer

        /// <summary>
        /// Constructor.
        /// </summary>
        public NewObjectiveEntryWindow()
        {
            this.InitializeComponent();
        }

        #endregion Constructors & Finalizer

        #region Properties

        /// <summary>
        /// This property provide the user input data.
        /// </summary>
        public double ObjectiveEntry
        {
            get
            {
                return objectiveEntry;
            }
            set
            {
                objectiveEntry = value;
                this.OnPropertyChanged("ObjectiveEntry");
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Methods

        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion Methods

        /// <summary>
        /// Static and set once per process to 1.0, so every window reads and writes this same
        /// value.
        /// </summary>
        private static double objectiveEntry = 1.0;
    }
}
