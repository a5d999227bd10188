/*
 * Lets the user pick a color for the entry selected in customColorListBox, either by pressing or
 * dragging over the image or by editing component values in the spin boxes. The image's Tag is
 * bound to the list's SelectedItem, so the code reads the current entry from there. When nothing
 * is selected, EnsureSelectedColor selects the first entry. A picked color goes to a
 * ChannelSetting DataContext, or else to any Color property on the DataContext. When the list is
 * empty, infoText shows for one second instead.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CyriTix.View;
using Zenlelio.Micro.ViewModels;

using Match = System.Text.RegularExpressions.Match;

namespace CyriTix.Controls
{
    /// <summary>
    /// Encapsulates a page with user editable color settings intended for common
    /// use in multiple contexts.
    /// </summary>
    public partial class CustomChannelColorPage : UserControl
    {
        /// <summary>
        /// Holds the one-second timer that hides infoText. It is replaced on each failed pick and
        /// is null when no timer is running.
        /// </summary>
        private DispatcherTimer timer;

        public CustomChannelColorPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Dragging with the left button held keeps picking, so the color follows the pointer.
        /// </summary>
        private void OnMouseMoveColorBitmap(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SelectColor(e);
            }
        }

        /// <summary>
        /// The second press of a double click has ClickCount 2 and picks nothing; its first press
        /// has already picked.
        /// </summary>
        private void OnMouseDownColorBitmap(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                SelectColor(e);
            }
        }

        /// <summary>
        /// Maps the pointer to a fraction of the image size, clamped to 0..1. For example, on an
        /// image 200 wide, X 250 gives 1.25, which is clamped to 1, and X -10 gives 0.
        /// </summary>
        private void SelectColor(MouseEventArgs e)
        {
            Point position = e.GetPosition(image);
            double width = image.ActualWidth;
            double height = image.ActualHeight;
            double x = position.X / width;
            double y = position.Y / height;
            x = Math.Min(1, Math.Max(0, x));
            y = Math.Min(1, Math.Max(0, y));
            // May change the list selection as a side effect. Through the bindings, that also
            // moves the Tag and the spin boxes' DataContext.
            CustomColorViewModel.ColorEntry colorEntry = EnsureSelectedColor();

            ChannelSetting channelSetting = DataContext as ChannelSetting;
            if (colorEntry != null)
            {
                infoText.Visibility = Visibility.Hidden;
                // The entry is written first, so both targets below receive the same color.
                colorEntry.Color = CustomColorViewModel.GetColorFromBitmap(x, y);
                // A ChannelSetting DataContext takes precedence. The reflection path runs only for
                // other DataContext types.
                if (channelSetting != null)
                {
                    channelSetting.Color = colorEntry.Color;
                }
                else
                {
                    ModifySelectedColor(colorEntry.Color);
                }
            }
            else
            {
                infoText.Visibility = Visibility.Visible;
                // The old timer is stopped first, so a repeated failed pick restarts the full
                // second and no earlier timer hides the text too soon.
                if (timer != null)
                {
                    timer.Stop();
                }
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1000);
                timer.Tick += TimerTick;
                timer.Start();
            }
            // The preview event is marked handled in both branches, so the normal mouse events
            // that follow it are not raised to handlers.
            e.Handled = true;
        }

        // Is triggered when the user focusses a text box edit field for color components or
        // single handedly clicks on a color component.
        // Will make visible the color component value related to the edit field it was 
        // triggered from.
        private void OnTextBoxFocussed(object sender, RoutedEventArgs e)
        {
            // Called only for its side effect of selecting an entry, so the bound spin boxes have
            // values to show. The return value is not needed.
            EnsureSelectedColor();
        }

        // Will make sure that a selected color is determined in all cases.
        // If automatically selects the first color of the active sublist of the
        // listbox when no selection has been done before.
        // Updates the binding target only in the case when the selection has to be
        // done automatically.
        // Returns the selected or first color object. Can be null when there is
        // no selection in the current state and the list is empty.
        private CustomColorViewModel.ColorEntry EnsureSelectedColor()
        {
            CustomColorViewModel.ColorEntry selectedColor = image.Tag as CustomColorViewModel.ColorEntry;
            if (selectedColor == null && customColorListBox.Items.Count > 0)
            {
                selectedColor = customColorListBox.Items[0] as CustomColorViewModel.ColorEntry;
                // Setting SelectedItem pushes the entry into the Tag binding, so later calls read
                // it from image.Tag.
                customColorListBox.SelectedItem = selectedColor;
            }
            return selectedColor;
        }

        private void OnColorComponentChanged(object sender, DataTransferEventArgs args)
        {
            // The sender sits in the panel bound to SelectedItem, so its DataContext is the entry,
            // which already holds the new component value. Only the DataContext target still needs
            // updating.
            CustomColorViewModel.ColorEntry colorEntry = ((FrameworkElement) sender).DataContext as CustomColorViewModel.ColorEntry;
            if (colorEntry != null)
            {
                ModifySelectedColor(colorEntry.Color);
            }
        }

        // handle task: 0024522
        // This provides the means in certain scenarios that the selected custom color in this page won't be handled
        // by a ChannelSetting object and furthermore won't go to the adapted listbox item with the binding "UpdateSourceTrigger=PropertyChanged",
        // but will directly be bound to the DataContext and its property.
        // Using reflection and the dynamic type of the DataContext we try to locate a property named "Color" and
        // assign the derived color to it using reflection.
        // In this context we provide the possibility of using this Custom Color page for arbitrary coloring without the ChannelSetting
        // being involved.
        void ModifySelectedColor(Color color)
        {
            if (DataContext != null)
            {
                PropertyInfo colorProperty = DataContext.GetType().GetProperty("Color");
                // Only a property of exactly type Color is written. A property named Color of any
                // other type, including a nullable Color, is left alone.
                if (colorProperty != null && colorProperty.PropertyType == typeof (Color))
                {
                    colorProperty.SetValue(DataContext, color, null);
                }
            }                
        }

        private void TimerTick(object sender, EventArgs e)
        {
            if (timer != null)
            {
                // Stopping at the first tick makes the timer fire once. Clearing the field lets
                // the next failed pick create a fresh timer.
                timer.Stop();
                timer = null;
                infoText.Visibility = Visibility.Hidden;
            }
        }
    }
}
