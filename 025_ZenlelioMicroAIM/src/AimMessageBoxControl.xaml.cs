/*
 * Hosts the content of a message box. When loaded, it gives keyboard focus to the first of Button1
 * to Button5 that is visible and shows one of a fixed set of captions. When OnCloseWindow runs, it
 * first raises its own Close routed event and then closes the WindowFrame that holds the sender,
 * so Close handlers run before the window goes away.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Localization;

namespace Zenlelio.Micro.AIM
{
    /// <summary>
    /// Control of the Message Box.
    /// </summary>
    public partial class AimMessageBoxControl : UserControl
    {
        /// <summary>
        /// A dependency property that holds the title.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string),
            typeof(AimMessageBoxControl), new UIPropertyMetadata());

        /// <summary>
        /// Gets or sets the title of this control instance.
        /// </summary>
        public string Title
        {
            // Returns null until Title is set, because the registered metadata gives no default
            // value.
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Creates a new Control instance.
        /// </summary>
        public AimMessageBoxControl()
        {
            InitializeComponent();
            // Focus is chosen on Loaded, so the button search runs once the control is part of the
            // visual tree.
            Loaded += new RoutedEventHandler(AimMessageBoxControl_Loaded);
        }

        /// <summary>
        /// Returns true only when the named descendant is a visible Button whose content is exactly
        /// one of six caption strings, and in that case focuses it; a missing, hidden or collapsed
        /// button, non-string content or any other caption gives false. The underscore marks the
        /// WPF access-key letter.
        /// </summary>
        private bool CheckFocus(string ButtonName)
        {
            Button b = VisualTreeHelperEx.FindVisualChild(this, ButtonName) as Button;
            if (b != null)
            {
                if (b.Visibility == Visibility.Visible)
                {
                    if (b.Content as string == "C_ancel")
                    {
                        b.Focus();
                        return true;
                    }
                    else if (b.Content as string == "_Yes")
                    {
                        b.Focus();
                        return true;
                    }
                    else if (b.Content as string == "_Ok")
                    {
                        b.Focus();
                        return true;
                    }
                    else if (b.Content as string == "Yes to _all")
                    {
                        b.Focus();
                        return true;
                    }
                    else if (b.Content as string == "_Retry")
                    {
                        b.Focus();
                        return true;
                    }
                    else if (b.Content as string == "_Abort")
                    {
                        b.Focus();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Buttons are tried from Button1 to Button5 and the first match ends the search; for
        /// example, if Button1 shows _No and Button2 shows C_ancel, Button2 gets focus. If none
        /// matches, focus is left unchanged.
        /// </summary>
        void AimMessageBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Set focus to Cancel, Yes, Ok, Yes To All, Retry, Abort button
            if (CheckFocus("Button1"))
                return;

            if (CheckFocus("Button2"))
                return;

            if (CheckFocus("Button3"))
                return;

            if (CheckFocus("Button4"))
                return;

            if (CheckFocus("Button5"))
                return;

        }


        /// <summary> 
        /// Declaration of a RoutedEvent. 
        /// </summary> 
        public static readonly RoutedEvent CloseEvent = EventManager.RegisterRoutedEvent("Close",
            RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AimMessageBoxControl));

        /// <summary> 
        /// Declaration of a close event. 
        /// </summary> 
        public event RoutedEventHandler Close
        {
            // Close uses Direct routing, so only handlers attached to this control instance
            // receive it.
            add { this.AddHandler(CloseEvent, value); }
            remove { this.RemoveHandler(CloseEvent, value); }
        }

        private void OnCloseWindow(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(AimMessageBoxControl.CloseEvent, this));
            CloseWindow(sender, e);
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            // If the sender is not a ContentControl, or no WindowFrame is found above it, the
            // method returns and the window stays open, though Close has already been raised.
            if (!(sender is ContentControl window)) return;

            DependencyObject dependencyObject = VisualTreeHelperEx.FindVisualParent(window, typeof(WindowFrame));

            if (!(dependencyObject is WindowFrame w)) return;

            w.Close();
        }
    }
}
