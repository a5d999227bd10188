/*
 * Manages the list of color themes shown by the customize control and lets users add, rename and
 * recolor them. The constructor binds the control to ZisApplication.Current and hooks the list's
 * selection change to UpdateButtonStates, so the rename and delete buttons follow the selection.
 * OnNew and OnRename change ZisApplication.Current.Themes directly. Color editing pairs
 * OnClickBorder with colorChooserPopup_Closed: the popup's PlacementTarget both positions the
 * popup and records which button gets the chosen color when it closes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;
using System.Windows.Markup;
using Zenlelio.Micro.App;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Controls
{
    /// <summary>
    /// Fügt dem MainWindow den Menüpunkt Edit|Customize hinzu.
    /// </summary>
    public partial class ZisCustomizeControl
    {

        #region constructor

        /// <summary>
        /// Erstellt eine neue Instanz der Klasse ZisCustomizeControl.
        /// </summary>
        public ZisCustomizeControl()
        {
            InitializeComponent();
            // Bindings in the markup resolve against the application object, which also owns the
            // Themes collection that OnNew and OnRename change.
            this.DataContext = ZisApplication.Current;

            themesListView.SelectionChanged += new SelectionChangedEventHandler(themesListView_SelectionChanged);
            // Runs after InitializeComponent because it reads themesListView and sets renameButton
            // and deleteButton, which exist only after the markup has loaded; this sets the
            // starting button states from the current selection.
            this.UpdateButtonStates();
        }
        #endregion


        #region methods


        private void OnNew(object sender, RoutedEventArgs e)
        {
            ResourceDictionary resource1;
            ZisTheme newTheme;

            GetTextWindow getText = new GetTextWindow();
            getText.Title = "Insert new theme name";
            getText.ShowDialog();
            // A dialog result of false or an empty name stops here, so no theme is created.
            if ((getText.DialogResult == false) || String.IsNullOrEmpty(getText.Text))
            {
                return;
            }

            #region get background theme
            // The as-cast yields null if the created object is not a ResourceDictionary, and that
            // null is passed on to the ZisTheme constructor unchanged.
            resource1 = Helpers.ObjectFromString("Zenlelio.Micro.Controls", "Zenlelio.Micro.Resources.Zenlelio_Zis_Theme")
                as ResourceDictionary;
            #endregion
            #region construct new theme
            newTheme = new ZisTheme(getText.Text, resource1);
            // Marking the theme as "User" keeps it editable: UpdateButtonStates disables rename
            // and delete only for themes located in "System".
            newTheme.Location = "User";
            // Each of the following 29 entries pairs the theme's name with one brush resource key;
            // these keys are the brushes the new theme exposes for editing.
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisTextBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisGlyphBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisItemTextBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisScrollbarButtonBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisHoverBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisLightBorderBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisButtonBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisSelectedItemBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisExpandButtonPressedBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisPressedBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisGrayBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisInactiveTextBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisBorderBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisHeaderBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisItemHoverBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisDisabledBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisExpandButtonBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisItemBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisControlBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisActiveWindowBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisTabBorderBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisWindowBackgroundBrush"));

            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisDarkWindowBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisDisabledTextBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisDarkBorderBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisButtonTextBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisWindowTitleBackgroundBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisSelectedTabBrush"));
            newTheme.EditableElements.Add(new ZisThemeElement(newTheme.Name, "ZisWindowTitleRolloverBackgroundBrush"));
            #endregion
            // addd new theme toi entry
            ZisApplication.Current.Themes.Add(newTheme);
        }

        private void OnRename(object sender, RoutedEventArgs e)
        {
            int index;
            ZisTheme currentTheme;

            // With nothing selected, or a selection that is not a ZisTheme, the method returns
            // before any dialog opens.
            if (themesListView.SelectedItem == null)
            {
                // Themes not selected -> return
                return;
            }
            currentTheme = themesListView.SelectedItem as ZisTheme;
            if (currentTheme == null)
            {
                return;
            }
            GetTextWindow getText = new GetTextWindow();
            getText.Title = "Rename theme";
            // The dialog starts with the current name, so the user can edit it rather than retype
            // it.
            getText.Text = currentTheme.Name;
            getText.ShowDialog();
            if ((getText.DialogResult == false) || String.IsNullOrEmpty(getText.Text))
            {
                return;
            }
            #region rename
            // The index is taken before removal so the renamed theme goes back at the same
            // position; a theme not found in the collection is left untouched.
            index = ZisApplication.Current.Themes.IndexOf(currentTheme);
            if (index < 0)
            {
                return;
            }
            if (ZisApplication.Current.Themes.Remove(currentTheme) == false)
            {
                return;
            }
            currentTheme.Name = getText.Text;
            // Reinserting at the saved index keeps the list order; for example, a theme at index 2
            // is removed, renamed and put back at index 2.
            ZisApplication.Current.Themes.Insert(index, currentTheme);
            #endregion
        }
        private void OnDelete(object sender, RoutedEventArgs e)
        {
        }
        private void themesListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.UpdateButtonStates();
        }

        private void OnClickBorder(object sender, RoutedEventArgs e)
        {
            // Only buttons are handled; the button's own Background holds the color being edited.
            if (sender as Button != null)
            {
                Button currentButton = sender as Button;
                ColorChooserPopup colorpicker = new ColorChooserPopup();

                colorpicker.Closed += new EventHandler(colorChooserPopup_Closed);
                colorpicker.PlacementTarget = currentButton;

                SolidColorBrush solidColorBrush = currentButton.Background as SolidColorBrush;
                // Only a SolidColorBrush has a single color to seed the picker with; for other
                // brushes the popup keeps its own starting color.
                if (solidColorBrush != null)
                {
                    colorpicker.Color = solidColorBrush.Color;
                }
                colorpicker.IsOpen = true;
            }


        }

        private void colorChooserPopup_Closed(object sender, EventArgs e)
        {
            ColorChooserPopup colorpicker = sender as ColorChooserPopup;
            
            if (colorpicker == null) return;
            // Each guard returns if the popup or its target is missing or the target is not a
            // button, so only a button opened by OnClickBorder is recolored.
            if (colorpicker.PlacementTarget == null) return;
            if (colorpicker.PlacementTarget as Button == null) return;
            
            Button currentButton = colorpicker.PlacementTarget as Button;


            // A new brush replaces the old one rather than changing its color in place.
            currentButton.Background = new SolidColorBrush(colorpicker.Color);
        }

        internal void UpdateButtonStates()
        {
            bool enableButtons = false;

            // With several themes selected, only the first one decides the state of both buttons.
            if (themesListView.SelectedItems.Count >= 1)
            {
                ZisTheme selectedTheme = themesListView.SelectedItems[0] as ZisTheme;
                if (selectedTheme != null)
                {
                    // The comparison ignores case, so a Location of "system" or "SYSTEM" also
                    // disables renaming and deleting; any other value, such as "User", enables
                    // them.
                    if (string.Compare("System", selectedTheme.Location, true) != 0)
                    {
                        enableButtons = true;
                    }
                }
            }
            this.renameButton.IsEnabled = enableButtons;
            this.deleteButton.IsEnabled = enableButtons;
        }
        #endregion
    }

}
