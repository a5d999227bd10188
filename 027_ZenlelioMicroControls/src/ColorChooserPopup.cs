using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Markup;

using Zenlelio.Micro.Interface;
using Zenlelio.Micro;

using Zenlelio.Micro.App;
using Zenlelio.Micro.Controls.Windows;


namespace Zenlelio.Micro.Controls
{
    public partial class ColorChooserPopup : Popup
    {
        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(ColorChooserPopup),
            new UIPropertyMetadata(Colors.White, CurrentColor_Changed));


        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }


        public static readonly DependencyProperty HasUserColorProperty =
            DependencyProperty.Register("HasUserColor", typeof(bool), typeof(ColorChooserPopup),
            new UIPropertyMetadata(false));


        public bool HasUserColor
        {
            get { return (bool)GetValue(HasUserColorProperty); }
            set { SetValue(HasUserColorProperty, value); }
        }

        #region constructors
      
        /// <summary>
        /// Bindings in the popup read from the application's object namespace, so
        /// ObbevikApplication.Current has to be a ZisApplicationContext.
        /// </summary>
        public ColorChooserPopup()
        {
            InitializeComponent();
            DataContext = ((ZisApplicationContext)ObbevikApplication.Current).ObjectNamespace;

            predefinedColors.SelectionChanged += new SelectionChangedEventHandler(Colors_SelectionChanged);
            userDefinedColors.SelectionChanged += new SelectionChangedEventHandler(Colors_SelectionChanged);
            // Selecting a new user colour moves the current item, and that event resyncs both
            // selections.
            userDefinedColors.Items.CurrentChanged += new EventHandler(Items_CurrentChanged);
            Opened += new EventHandler(ColorChooserPopup_Opened);
        }

      
        #endregion constructors

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            Border c = sender as Border;
            if (c == null) return;

            c.BorderBrush = FindResource("B18") as Brush;
        }

        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            Border c = sender as Border;
            if (c == null) return;

            c.BorderBrush = FindResource("B01") as Brush;
        }

  
        /// <summary>
        /// Open the AdvancedColorChoose to select a user defined color
        /// </summary>
        private void OnMoreColors(object sender, RoutedEventArgs e)
        {
            // While the modal dialog is open the popup would otherwise close as focus leaves it.
            StaysOpen = true; // Don't close PopUp

            AdvancedColorChooser advancedColorChooser = new AdvancedColorChooser();
            advancedColorChooser.SelectedColor = CurrentColor;
            advancedColorChooser.Owner = Application.Current.MainWindow;
            advancedColorChooser.Topmost = true;
            if (advancedColorChooser.ShowDialog() == true)
            {
                // Setting CurrentColor runs CurrentColor_Changed, which reselects a matching list
                // item.
                CurrentColor = advancedColorChooser.SelectedColor;

                string colorName = advancedColorChooser.ColorName;
                // Add color to UserList. 
                ColorInformation newColor = new ColorInformation(CurrentColor, colorName);
                ((ZisApplicationContext)ObbevikApplication.Current).ColorTable.UserDefinedColors.Add(newColor);

                // Update Current item.
                CollectionView cvPredef = CollectionViewSource.GetDefaultView(
                    ((ZisApplicationContext)ObbevikApplication.Current).ColorTable.UserDefinedColors) as CollectionView;
                // Making the new colour the current item raises Items_CurrentChanged, which
                // updates the selection again.
                if (cvPredef != null)
                    cvPredef.MoveCurrentTo(newColor);

            }

            // The popup closes normally again once the dialog has ended, whether or not a colour
            // was chosen.
            StaysOpen = false;
        }


        private void OnCurrentColor(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
        }

        private void Items_CurrentChanged(object sender, EventArgs e)
        {
            UpdatePredefinedColorsSelection();
        }

        private void ColorChooserPopup_Opened(object sender, EventArgs e)
        {
            UpdatePredefinedColorsSelection();
        }

        /// <summary>
        /// Set while the selection is changed from code, so that the SelectionChanged handler does
        /// not take those changes as a user pick.
        /// </summary>
        private bool lockSelectionChangedUpdate = false;

        private void Colors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Without this check, each selection made in code would set CurrentColor and close the
            // popup.
            if (lockSelectionChangedUpdate) return;

            // A selection that only clears, with no added items, is not a user pick.
            if (e.AddedItems.Count == 0) return;
            ColorInformation colorInfo = e.AddedItems[0] as ColorInformation;
            if (colorInfo == null) return;

            CurrentColor = colorInfo.Color;

            IsOpen = false;
        }

        #region Privates

        private static void CurrentColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorChooserPopup popup  = d as ColorChooserPopup;
            if (popup == null) return;

            popup.UpdatePredefinedColorsSelection(); // update combobox's content                               
        }

        /// <summary>
        /// Search the predefined and user color list for an item matching the current color.
        /// If found it will be selected in the combobox.
        /// Otherwise the combobox will deselect itself.
        /// </summary>
        internal void UpdatePredefinedColorsSelection()
        {
            // Both lists are cleared first, so that at most one matching item is selected in each.
            lockSelectionChangedUpdate = true;

            // find predefined color item
            predefinedColors.SelectedItem = null;
            // Colours are compared by value, and the first match wins when there are duplicates.
            foreach (ColorInformation ci in predefinedColors.Items)
            {
                Color c = ci.Color;
                if (c.Equals(CurrentColor))
                {
                    // The selection will be the Color object, not the object in the combobox
                    predefinedColors.SelectedItem = ci;
                    break;
                }
            }

            // find user color item
            if (userDefinedColors.Items.Count > 0)
                HasUserColor = true;    // show userdefined row in popup
            else
                HasUserColor = false;

            userDefinedColors.SelectedItem = null;
            foreach (ColorInformation ci in userDefinedColors.Items)
            {
                if (ci.Color.Equals(CurrentColor))
                {
                    // The selection will be the Color object, not the object in the combobox
                    userDefinedColors.SelectedItem = ci;
                    break;
                }
            }

            // The lock is released only at the end; an exception inside the loops would leave it
            // set.
            lockSelectionChangedUpdate = false;
        }

        #endregion Privates
    }
}
