/*
 * Lets the user create, edit and delete tile region categories through three commands. These
 * commands act on the item selected in the categories combo box and forward the work to the shared
 * tiles view model. Edit and delete are available only when a selected category is not read-only;
 * the new command has no such check. Two dependency properties expose the current category and a
 * selection flag for binding. The commands and the view model are all created on first access and
 * then reused.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TileRegionCategoryControl : ExtendedUserControl
    {
        #region commands

        /// <summary>
        /// Registered with default metadata, so its default is null and no change callback runs;
        /// this code-behind never reads it.
        /// </summary>
        public static readonly DependencyProperty CurrentTileRegionCategoryProperty = DependencyProperty.Register("CurrentTileRegionCategory", typeof(TileRegionCategory), typeof(TileRegionCategoryControl), new UIPropertyMetadata());
        /// <summary>
        /// The current tile region category associated with this control.
        /// </summary>
        public TileRegionCategory CurrentTileRegionCategory
        {
            get { return (TileRegionCategory)GetValue(CurrentTileRegionCategoryProperty); }
            set { SetValue(CurrentTileRegionCategoryProperty, value); }
        }

        /// <summary>
        /// Default metadata gives false as the default value.
        /// </summary>
        public static readonly DependencyProperty IsSelectionEnabledProperty = DependencyProperty.Register("IsSelectionEnabled", typeof(bool), typeof(TileRegionCategoryControl), new UIPropertyMetadata());
        /// <summary>
        /// Is the selection of a tile region category enabled?
        /// </summary>
        public bool IsSelectionEnabled
        {
            get { return (bool)GetValue(IsSelectionEnabledProperty); }
            set { SetValue(IsSelectionEnabledProperty, value); }
        }

        private RelayCommand newCategoryCommand;
        public System.Windows.Input.ICommand NewCategoryCommand
        {
            get
            {
                if (this.newCategoryCommand == null)
                {
                    // Built once and cached; no can-execute check is passed, unlike the edit and
                    // delete commands.
                    this.newCategoryCommand = new RelayCommand(param => this.NewCategory()
                        );
                }
                return this.newCategoryCommand;
            }
        }
        private RelayCommand editCategoryCommand;
        public System.Windows.Input.ICommand EditCategoryCommand
        {
            get
            {
                if (this.editCategoryCommand == null)
                {
                    // Edit and delete share CanEditCategory, so both are enabled or disabled
                    // together by the same selection.
                    this.editCategoryCommand = new RelayCommand(param => this.EditCategory(),
                        param => this.CanEditCategory()
                        );
                }
                return this.editCategoryCommand;
            }
        }
        private RelayCommand deleteCategoryCommand;
        public System.Windows.Input.ICommand DeleteCategoryCommand
        {
            get
            {
                if (this.deleteCategoryCommand == null)
                {
                    this.deleteCategoryCommand = new RelayCommand(param => this.DeleteCategory(),
                        param => this.CanEditCategory()
                        );
                }
                return this.deleteCategoryCommand;
            }
        }

        /// <summary>
        /// Looked up lazily and cached; a null result is retried on the next access.
        /// </summary>
        private TilesViewModel TilesViewModel
        {
            get
            {
                if (this.tilesViewModel == null)
                {
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                }
                return this.tilesViewModel;
            }
        }

        private bool CanEditCategory()
        {
            // A category counts as editable only when one is selected and its IsReadOnly flag is
            // false, which keeps read-only categories from being changed or deleted.
            return (this.categoriesComboBox.SelectedItem != null && !(this.categoriesComboBox.SelectedItem as TileRegionCategory).IsReadOnly);
        }

        private void NewCategory()
        {
            this.TilesViewModel.NewTileRegionCategory();
        }

        private void EditCategory()
        {
            // Checked again here because a command can be executed without its can-execute guard
            // having been consulted.
            if (this.CanEditCategory())
            {
                this.TilesViewModel.EditTileRegionCategory(this.categoriesComboBox.SelectedItem as TileRegionCategory);
            }
        }

        private void DeleteCategory()
        {
            if (this.CanEditCategory())
            {
                this.TilesViewModel.DeleteTileRegionCategory(this.categoriesComboBox.SelectedItem as TileRegionCategory);

                // After a delete, selection falls back to the first remaining category. The count
                // check avoids setting index 0 when no categories are left, and in that case this
                // code leaves the selection as it is.
                if(this.categoriesComboBox.Items.Count > 0)
                {
                    this.categoriesComboBox.SelectedIndex = 0;
                }
            }
        }
        #endregion commands

        #region ctor

        /// <summary>
        /// Creates an instance of the tile region category management control.
        /// </summary>
        public TileRegionCategoryControl() : base()
        {
            InitializeComponent();
        }

        #endregion ctor

        #region fields

        /// <summary>
        /// Backing cache for the TilesViewModel property.
        /// </summary>
        private TilesViewModel tilesViewModel;

        #endregion fields
    }
}
