/*
 * A small dialog that edits one zoom value through a bindable ZoomEntry property and closes from
 * its button. ZoomEntry raises PropertyChanged so bindings in the window's markup follow it.
 * Routed commands are passed on to ApplicationCommandManager.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    [Window("NewZoomEntryWindow")]
    public partial class NewZoomEntryWindow : Window, INotifyPropertyChanged
    {

        #region Constructors

        public NewZoomEntryWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Started

        #region ZoomEntry

        /// <summary>
        /// Static, so every instance of the window shares one value, and the last entered zoom is
        /// still there when the dialog is opened again; it starts at 1.
        /// </summary>
        private static double zoomEntry = 1;

        public double ZoomEntry
        {
            get { return zoomEntry; }
            set
            {
                zoomEntry = value;
                OnPropertyChanged("ZoomEntry");
            }
        }

        #endregion ZoomEntry

        #region Events

        #region Handling routed commands

        /// <summary>
        /// Hands every routed command the window receives to ApplicationCommandManager, which
        /// decides how to run it.
        /// </summary>
        protected void RoutedCommandExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ApplicationCommandManager.InvokeRoutedCommand(sender, e);
        }

        #endregion

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property only when someone has subscribed.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion PropertyChanged

        #endregion Events

        #endregion Started
    }
}
