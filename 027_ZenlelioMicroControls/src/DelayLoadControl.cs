/*
 * Defers building a control's content until the control first becomes visible. Both constructors
 * subscribe to IsVisibleChanged. The handler turns the Source string into a visual through
 * Helpers.UIElementFromSource and attaches it as the single visual child, which the two overrides
 * at the end report to WPF. The visual field is the only state, and once it is set the content is
 * never rebuilt.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;
using System.Windows.Media;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Control content will be loaded when the pane is visible
    /// </summary>
    public class DelayLoadControl : Control
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(DelayLoadControl), new UIPropertyMetadata( null ));

        /// <summary>
        /// Stays null until the first moment the control is visible with a non-empty Source.
        /// Whether it is null drives both the load guard and the child count.
        /// </summary>
        private Visual visual = null;

        static DelayLoadControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DelayLoadControl),
                new FrameworkPropertyMetadata(typeof(DelayLoadControl)));
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DelayLoadControl() { IsVisibleChanged += DelayLoadControl_IsVisibleChanged; }

        /// <summary>
        /// Constructor
        /// </summary>
        public DelayLoadControl(string source) { Source = source; IsVisibleChanged += DelayLoadControl_IsVisibleChanged; }

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private void DelayLoadControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible)
                return;

            // Content is already loaded, so later visibility changes and later Source changes
            // leave it in place.
            if (visual != null)
                return;

            // A null or empty Source is not treated as a failure; loading is tried again on the
            // next change to visible.
            if (string.IsNullOrEmpty(Source))
                return;

            visual = Helpers.UIElementFromSource(Source);

            // Registering the child links it into the visual tree, which is why
            // VisualChildrenCount and GetVisualChild must report it from now on.
            AddVisualChild(visual);
        }

        protected override int VisualChildrenCount
        {
            get
            {
                if (visual == null)
                    return 0;
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                return null;

            return visual;
        }


    }
}
