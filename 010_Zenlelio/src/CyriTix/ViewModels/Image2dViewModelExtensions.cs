/*
 * Plug-in that configures a 2D image view model from stored options when it receives one as its
 * context. Pan mode is chosen only when the document bounds exist, the image is tiled and the
 * IsPanMode option is true. The navigator and scale bar follow their own options, each defaulting
 * to false. Split view on double-click is always enabled.
 */
using System;
using Options = Zenlelio.Micro.Options;
using Zenlelio.Micro.Reflection;

namespace CyriTix.ViewModels
{
    [PlugIn("ViewerPlugin", "ExtendedImage2dViewModel")]
    public class Image2dViewModelExtensions : IPlugInInitialize
    {
        public bool InitializeAsPlugIn(object context)
        {
            // Any other context type is ignored, yet the method still returns true.
            Image2dViewModel viewModel = context as Image2dViewModel;

            if (viewModel != null)
            {
                if (viewModel.ImageDocumentBounds != null
                 && viewModel.ImageDocumentBounds.IsTiles
                 && Options.Instance.GetValue<Boolean>("IsPanMode", false))
                {
                    viewModel.OperationMode = View.ViewOperationModes.PanMode;
                }
                
                viewModel.IsNavigatorVisible = Options.Instance.GetValue<Boolean>("IsNavigatorVisible", false);
                viewModel.IsViewportScalebarVisible = Options.Instance.GetValue<Boolean>("IsViewportScalebarVisible", false);

                viewModel.IsSwitchToSplitViewOnDoubleClickEnabled = true;
            }

            return true;
        }

        /// <summary>
        /// The method does nothing, so the settings already applied stay on the view model.
        /// </summary>
        public void UninitializeAsPlugIn()
        {     
        }
    }
}
