/*
 * Moves the stage to a template shape when that shape is double-clicked in the template control.
 * The handler is attached on load and detached on unload. The remove-then-add pairing keeps a
 * single subscription across repeated loads. The target position comes from the tiles view model's
 * template, and that view model is looked up lazily and cached.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.CoreControls;
using Zenlelio.Micro.Acquisition.ViewModels;

namespace Zenlelio.Micro.Acquisition.Controls
{
    public partial class TemplateShapesControl : ExtendedUserControl
    {
        #region ctor

        public TemplateShapesControl()
        {
            this.InitializeComponent();
        }

        #endregion ctor

        #region properties

        /// <summary>
        /// The lookup runs on first access and is cached; a null result is retried on later
        /// accesses.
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

        #endregion properties

        #region methods

        #region private

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.templateControl.ShapeDoubleClicked -= this.TemplateControl_ShapeDoubleClicked;
            this.templateControl.ShapeDoubleClicked += this.TemplateControl_ShapeDoubleClicked;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            this.templateControl.ShapeDoubleClicked -= this.TemplateControl_ShapeDoubleClicked;
        }

        private void TemplateControl_ShapeDoubleClicked( object sender, SampleHolderShapeDoubleClickedEventArgs e)
        {
            // Nothing moves unless both the view model and a clicked shape are present.
            if (this.TilesViewModel != null && e.ClickedShape != null)
            {
                // The position comes from the template's GetRotatedShapeCenterPosition. Only X and
                // Y are passed on, so unlike a support point double-click, no Z or focus move is
                // requested.
                Point position = this.TilesViewModel.Template.GetRotatedShapeCenterPosition(e.ClickedShape);
                TilesViewModelHelper.MoveStageToPosition(position.X, position.Y);
            }
        }

        #endregion private

        #endregion methods

        #region fields

        TilesViewModel tilesViewModel;

        #endregion fields
    }
}
