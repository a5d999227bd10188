/*
 * Configures an image viewer for defining panorama tiles. On construction it marks itself as a
 * Panorama viewer, shows or collapses graphics according to a stored option, and removes the
 * region capability. It keeps the shared panorama model's interpolation setting equal to its own.
 * Each time the view is activated, it asks that model for a minimum viewport change.
 */
using System.ComponentModel;
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
    [DataContextEntry("PanoramaDefinitionViewModel")]
    public class PanoramaDefinitionViewModel : Image2dViewModel
    {
        #region Fields

        PanoramaViewModel panoramaViewModel;
        #endregion Fields

        #region Constructors

        public PanoramaDefinitionViewModel()
            : base()
        {
            SetViewerSubType("Panorama");
            // The option defaults to false, so graphics stay collapsed unless it is set.
            bool isGraphicsVisibleInTilesDefinition = Options.Instance.GetValue<bool>("IsGraphicsVisibleInTilesDefinition", false);
            OptionsVisibilities.RegisterDataContext("Graphics", isGraphicsVisibleInTilesDefinition ? Visibility.Visible : Visibility.Collapsed);
            RemoveCapabilities(ViewCapabilities.Region);
        }

        #endregion Constructors

        #region Properties

        public PanoramaViewModel PanoramaViewModel
        {
            get
            {
                // The panorama model is looked up on first use and cached, so every later access
                // returns the same instance.
                if (panoramaViewModel == null)
                {
                    panoramaViewModel = TilesViewModelHelper.GetPanoramaViewModelFromObjectNamespace();    
                }
                return panoramaViewModel;
            }
        }
        #endregion Properties

        #region Methods


        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only IsInterpolationEnabled is forwarded; other property changes go no further than
            // the base class.
            if (e.PropertyName == "IsInterpolationEnabled")
            {
                PanoramaViewModel.IsInterpolationEnabled = IsInterpolationEnabled;
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            PanoramaViewModel.RequestMinimumViewportChange();
        }

        #endregion Methods
    }
}
