/*
 * Code-behind for the movie export settings panel. Once loaded, it measures the column header of
 * the dimension-order list and gives the first row of the icon grid beside the list the same pixel
 * height. Mouse presses on that header are swallowed, and prefix text input is passed on to the
 * base control's prefix handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenlelio.Micro.Processing.Controls
{
    /// <summary>
    /// Movie export control. Used to specify all the settings related to movie (avi) export.
    /// </summary>
    public partial class MovieExportControl : ExportBaseControl
    {
        #region Construction
        public MovieExportControl()
        {
            InitializeComponent();

            // Runs on Loaded because ActualHeight is known only after layout. The first header
            // with a positive, non-NaN height sets the row and stops the loop; if none is found,
            // the row keeps its Auto height.
            this.Loaded += delegate
            {
                GridViewHeaderRowPresenter columnHeaderPresenter =
                        GetDescendantByType(this.dimOrderListView, typeof(GridViewHeaderRowPresenter)) as GridViewHeaderRowPresenter;

                if (columnHeaderPresenter != null)
                {
                    for (int i = 0, count = VisualTreeHelper.GetChildrenCount(columnHeaderPresenter); i < count; ++i)
                    {
                        GridViewColumnHeader columnHeader = VisualTreeHelper.GetChild(columnHeaderPresenter, i) as GridViewColumnHeader;
                        if (columnHeader != null)
                        {
                            double columnHeaderHeight = columnHeader.ActualHeight;
                            if (!double.IsNaN(columnHeaderHeight) && columnHeaderHeight > 0)
                            {
                                this.dimOrderIconsGrid.RowDefinitions[0].Height = new GridLength(columnHeaderHeight, GridUnitType.Pixel);
                                break;
                            }
                        }
                    }
                }
            };
        }

        public MovieExportControl(ViewModels.MovieExportViewModel viewModel)
            : this()
        {
            // DataContext is set after InitializeComponent, so bindings in the markup resolve
            // against this view model.
            this.DataContext = viewModel;
        }
        #endregion

        #region Private Helpers
        /// <summary>
        /// Searches depth-first, in pre-order, for the first element whose type equals type
        /// exactly; subclasses don't match. Returns null for a null start or when nothing matches.
        /// </summary>
        private static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null)
            {
                return null;
            }
            if (element.GetType() == type)
            {
                return element;
            }
            Visual foundElement = null;
            if (element is FrameworkElement)
            {
                (element as FrameworkElement).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                {
                    break;
                }
            }
            return foundElement;
        }

        private void GridViewColumnHeader_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the tunnelling event handled stops ordinary mouse-down handlers on the
            // header from running.
            e.Handled = true;
        }
        #endregion

        #region Event Handler
        private void OnPrefixTextBoxTextInputPreview(object sender, TextCompositionEventArgs e)
        {
            HandlePrefixTextBoxTextInputPreview(sender as IInputElement, e);
        } 
        #endregion

    }
}
