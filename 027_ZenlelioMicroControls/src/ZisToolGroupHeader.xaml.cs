using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Simple uc for showing Title of Toolgroup.
    /// </summary>
    public partial class ZisToolGroupHeader : UserControl
    {
        #region Fields

        /// <summary>
        /// SampleText is shown until Text is set.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(ZisToolGroupHeader), new UIPropertyMetadata(@"SampleText"));

        /// <summary>
        /// The key to start with in delayed rendering of controls.
        /// </summary>
        private string key = @"ToolgroupHeader";
        #endregion

        #region Ctors

        public ZisToolGroupHeader()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets Key.
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }

            set
            {
                key = value;
            }
        }

        /// <summary>
        /// The Text of ZisToolGroupHeader itself.
        /// </summary>
        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }

            set
            {
                SetValue(TextProperty, value);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Show the hand cursor when hosted in a ObbevikToolGroup.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The hand cursor only shows when this header is the direct logical child of a
            // ObbevikToolGroup.
            if (this.Parent is ObbevikToolGroup)
            {
                Cursor = Cursors.Hand;
            }
        }

        /// <summary>
        /// Start drag and drop of the parent ObbevikToolGroup.
        /// </summary>
        /// <param name="sender">sender control</param>
        /// <param name="e">mouse args.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            ZisToolGroupHeader zistoolGroupHeader = sender as ZisToolGroupHeader;
            if (zistoolGroupHeader == null)
            {
                return;
            }

            // The handler also checks the button state, and returns early if the left button is no
            // longer held.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            if (Parent != null)
            {
                DataObject dataObject = new DataObject();
                // The parent element is stored under the ObbevikToolGroup type key, so drop targets
                // have to query that key. Any non-null Parent is sent, whether or not it is a
                // ObbevikToolGroup.
                dataObject.SetData(typeof(ObbevikToolGroup), Parent);
                // DoDragDrop blocks until the drop completes or is cancelled.
                DragDrop.DoDragDrop(Parent, dataObject, DragDropEffects.Move);
            }
        }
        #endregion
    }
}
