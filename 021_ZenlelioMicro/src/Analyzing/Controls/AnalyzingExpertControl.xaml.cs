/*
 * Expert panel that shows an AnalyzingExpert's document in a navigation frame and turns links into
 * script choices. Setting AnalyzingExpert navigates the frame to that expert's file. A loaded
 * FlowDocument gets white text. A link to a .Analyzer or .py file is not followed: its file name
 * goes to the shared MeasureFeedback as ScriptName instead. Release clears the frame's source.
 */
namespace Zenlelio.Micro.Analyzing.Controls
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using Analyzing.Extra;
    using Controls;
    using CoreControls;
    using System.ComponentModel;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Navigation;
    using System.IO;

    /// <summary>
    /// This UserControl shows the experts GUI modul.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1708:IdentifiersShouldDifferByMoreThanCase", Justification = "Outcome of RCPF-1768.")]
    public partial class AnalyzingExpertControl : ExtendedUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Fetched once in the constructor with an as-cast, so it is null when the feature
        /// manager's object is another type; only the Navigating handler writes to it.
        /// </summary>
        private MeasureFeedback measureFeedback;

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyzingExpertControl"/> class.
        /// </summary>
        public AnalyzingExpertControl()
        {
            this.measureFeedback = FeatureManager.Instance.MeasureFeedback as MeasureFeedback;

            this.InitializeComponent();
        }

        #region Private methods

        /// <summary>
        /// Handles the Initialized event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UserControl_Initialized(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Handles the Loaded event of the UserControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            AnalyzingExpert analyzingExpert = this.dataCategoryControl.SelectedItem as AnalyzingExpert;
            if (analyzingExpert == null)
            {
                return;
            }

            string page = analyzingExpert.Name;
        }
        #endregion

        /// <summary>
        /// Created lazily on first read, and the same instance is returned afterwards; no change
        /// notification is raised for it.
        /// </summary>
        public AnalyzingExpertCollection AnalyzingExpertCollection
        {
            get
            {
                if (this.analyzingExpertCollection == null)
                {
                    this.analyzingExpertCollection = new AnalyzingExpertCollection();
                }

                return this.analyzingExpertCollection;
            }
        }

        private AnalyzingExpert analyzingExpert = null;
        public AnalyzingExpert AnalyzingExpert
        {
            get
            {
                return this.analyzingExpert;
            }
            // The frame navigates before listeners are told. A null value leaves the frame as it
            // is, and listeners are still told.
            set
            {
                this.analyzingExpert = value;
               
                if (this.analyzingExpert != null)
                {
                    framePanel.Navigate(new Uri(this.analyzingExpert.FileName, UriKind.RelativeOrAbsolute));
                }

                this.OnPropertyChanged("AnalyzingExpert");
            }
        }

        private AnalyzingExpertCollection analyzingExpertCollection = null;

        public void Release()
        {
            // Clearing Source empties the frame of the shown document.
            this.framePanel.Source = null;
        }

        private void framePanel_Navigated(object sender, NavigationEventArgs e)
        {
            // Only FlowDocument content gets its foreground set to white; other page types are
            // shown as they come.
            FlowDocument fd = framePanel.NavigationService.Content as FlowDocument;
            if (fd != null)
            {
                fd.Foreground = new SolidColorBrush(Colors.White);
            }

        }

        private void framePanel_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            if ( e.Uri != null)
            {
                // Only the last path segment is kept. Example: a link to a
                // .../scripts/CountCells.py path sets ScriptName to CountCells.py and cancels the
                // navigation. The == test is case-sensitive, so a .PY link navigates normally.
                string x = e.Uri.ToString();
                string c = System.IO.Path.GetFileName(x);

                string ext = System.IO.Path.GetExtension(c);

                    if (ext == ".Analyzer")
                    {
                        this.measureFeedback.ScriptName = c;
                        e.Cancel = true;
                    }
                    else if (ext == ".py")
                    {
                        this.measureFeedback.ScriptName = c;
                        e.Cancel = true;
                    }

            }
        }

        public void Test()
        {

        }

        /// <summary>
        /// Fixed values with no state behind them; nothing in this control reads them.
        /// </summary>
        public int TestValue
        {
            get
            {
                return 1234;
            }
        }

        public string TestText
        {
          get { return "hello TestText"; }
        }
    }
}
