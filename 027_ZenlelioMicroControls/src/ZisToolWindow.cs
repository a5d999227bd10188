using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Tool window of the tool area headers: a ToolWindow whose caption is TitleText and whose view
    /// comes from ViewSource. While it floats, the workspace zoom reaches it through
    /// SetLayoutTransformForFloat, and OnGetBackClicked docks it again.
    /// </summary>
    public class ZisToolWindow : ToolWindow
    {
        public string TitleText
        {
            get { return this.Header as string; }
            set { this.Header = value; }
        }

        public string ViewSource
        {
            get { return this.ContentSource; }
            set { this.ContentSource = value; }
        }

        /// <summary>
        /// Docks a floating window back into its panel; a docked window stays as it is.
        /// </summary>
        public void OnGetBackClicked(object sender, RoutedEventArgs e)
        {
            if (this.IsFloating && this.FloatingWindow != null)
            {
                this.Dock();
            }
        }

        /// <summary>
        /// Applies the workspace zoom to the floating copy (docked windows are zoomed with their area).
        /// </summary>
        public void SetLayoutTransformForFloat(ScaleTransform t)
        {
            if (this.IsFloating && this.FloatingWindow != null && this.FloatingWindow.Content is FrameworkElement)
            {
                ((FrameworkElement)this.FloatingWindow.Content).LayoutTransform = t;
            }
        }
    }
}
