/*
 * Dialog for editing a tile region category's name and description. The text boxes write every
 * keystroke straight into the Category object, so edits land in it while the dialog is still open.
 * OK trims both fields and asks the tiles view model to validate them against OriginalCategory. If
 * validation fails, the dialog shows a message and stays open. Otherwise it closes with a true
 * result.
 */
using System.Windows;

using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.Controls;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.Windows
{
    /// <summary>
    /// Interaction logic for EditTileRegionCategoryWindow.xaml
    /// </summary>
    [Window("EditTileRegionCategory", true)]
    public partial class EditTileRegionCategoryWindow : Window
    {
        #region Private members

        /// <summary>
        /// Registered as a dependency property so the markup's ElementName bindings to
        /// Category.Name and Category.Description follow a new Category when one is assigned.
        /// </summary>
        public static readonly DependencyProperty CategoryProperty = DependencyProperty.Register("Category",
            typeof(TileRegionCategory), typeof(EditTileRegionCategoryWindow), new UIPropertyMetadata());
        /// <summary>
        /// Cache for the TilesViewModel property, filled on first use.
        /// </summary>
        private TilesViewModel tilesViewModel;

        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor
        /// </summary>
        public EditTileRegionCategoryWindow()
        {
            InitializeComponent();
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Gets or sets a tile region category object for the window's data context.
        /// </summary>
        public TileRegionCategory Category
        {
            get
            {
                return (TileRegionCategory)GetValue(CategoryProperty);
            }

            set
            {
                SetValue(CategoryProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a backup version of the tile region category being edited.
        /// This is used to validate that the name has changed.
        /// </summary>
        public TileRegionCategory OriginalCategory { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a reference to the tiles view model in the object namespace.
        /// </summary>
        TilesViewModel TilesViewModel
        {
            get
            {
                if (tilesViewModel == null)
                {
                    // Fetched only when OK is first pressed, then reused for the rest of the
                    // window's life.
                    tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                }

                return tilesViewModel;
            }
        }

        #endregion

        #region Event handling

        private void WindowButtonsControl_OK(object sender, RoutedEventArgs e)
        {
            // Trimming happens before validation, so a name of only spaces reaches the validator
            // as an empty string. The trimmed text also stays in Category when validation fails.
            Category.Name = Category.Name.Trim();
            Category.Description = Category.Description.Trim();

            string validationMessage = TilesViewModel.ValidateTileRegionCategory(Category, OriginalCategory);
            // A null or empty message means the category passed.
            if (!string.IsNullOrEmpty(validationMessage))
            {
                ExtendedMessageBox.Show(validationMessage,
                    Localizer.Instance.GetString("EditTileRegionCategoryWindow_InvalidCategoryTitle", "Invalid Category"));
                return;
            }

            // Setting DialogResult to true makes ShowDialog return true; WPF allows it only on a
            // window shown with ShowDialog.
            DialogResult = true;
            this.Close();
        }

        private void WindowButtonsControl_Cancel(object sender, RoutedEventArgs e)
        {
            // No DialogResult is set, so ShowDialog returns false. Text already typed has been
            // written into Category, and nothing here undoes it.
            this.Close();
        }

        #endregion
    }
}
