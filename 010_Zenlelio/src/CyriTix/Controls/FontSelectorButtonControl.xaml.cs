/*
 * Opens a font settings popup bound to the control's font data when the button is clicked, and
 * closes it on Escape. The element that had keyboard focus before the popup opened is kept in a
 * field and focused again when Escape dismisses the popup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Zenlelio.Micro;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Interfaces;

namespace CyriTix.Controls
{
    /// <summary>
    /// Interaction logic for FontSelectorButtonControl.
    /// </summary>
    public partial class FontSelectorButtonControl : UserControl
    {
        /// <summary>
        /// Set on each open and read on Escape. Null when the focused element is not a
        /// FrameworkElement.
        /// </summary>
        private FrameworkElement focusElement;

        #region ctor.
        /// <summary>
        /// @brief Constructor.
        /// </summary>
        public FontSelectorButtonControl()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Open Popup Window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFontSelectorButtonClick(object sender, RoutedEventArgs e)
        {
            IFontSelectorData fontData = this.DataContext as IFontSelectorData;

            // Without font data in the DataContext, the click does nothing.
            if (fontData == null)
            {
                return;
            }

            FontSelectorPopup selectorPopup = new FontSelectorPopup();
            selectorPopup.PlacementTarget = sender as UIElement;            
            selectorPopup.Placement = PlacementMode.Top;
            selectorPopup.VerticalOffset = 115;
            selectorPopup.HorizontalOffset = 105; 
            // With StaysOpen false, the popup closes when the user clicks outside it.
            selectorPopup.StaysOpen = false;
            selectorPopup.DataContext = fontData;
            selectorPopup.IsOpen = true;
            // Captured before focus moves into the popup on the next line, so it still refers to
            // the element outside the popup.
            focusElement = Keyboard.FocusedElement as FrameworkElement;
            // Focus the font size input.
            selectorPopup.FontSize_SpinTextBox.Focus();
            selectorPopup.KeyDown += FontPopup_KeyDown;
        }

        void FontPopup_KeyDown(object sender, KeyEventArgs e)
        {
         
            // Escape closes the popup, whichever element raised the event, and gives focus back to
            // the remembered element.
            if (e.Key == Key.Escape)
            {
                FontSelectorPopup chm = null;
                if (sender is FontSelectorPopup)
                {
                    chm = sender as FontSelectorPopup;
                    chm.IsOpen = false;
                    if (focusElement != null)
                    {
                        focusElement.Focus();
                    }

                }
                else
                {
                    // For any other control, walks up to 100 logical parents to find the enclosing
                    // popup and close it.
                    Control ctrl = sender as Control;
                    if (ctrl != null)
                    {
                        FrameworkElement fe = ctrl.Parent as FrameworkElement;
                        for (int i = 0; i < 100; i++)
                        {
                            if (fe is FontSelectorPopup)
                            {
                                chm = fe as FontSelectorPopup;
                                chm.IsOpen = false;
                                break;
                            }
                            fe = fe.Parent as FrameworkElement;
                        }
                    }
                    if (focusElement != null)
                    {
                        focusElement.Focus();
                    }
                }
            }
        }
        #endregion
    }
}
