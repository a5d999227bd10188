/*
 * Sets up the tile-definition image view. At construction it chooses which option tabs show,
 * limits the drawing tools to tile-region shapes and removes image capabilities that do not apply.
 * The shared tiles model is fetched lazily and watched through PropertyChanged from construction
 * until the document closes. Changes to its template, setup and tab selection drive the Carrier
 * tab, and this view's interpolation setting is pushed back to it.
 */
using System.ComponentModel;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Document;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;
using CyriTix.Primitives;
using CyriTix.ViewModels;
using Zenlelio.Micro.ViewModels;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Graphics;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows;
using System.Text;

namespace Zenlelio.Micro.Acquisition.ViewModels
{
	[DataContextEntry("TilesDefinitionViewModel")]
	public class TilesDefinitionViewModel : Image2dViewModel
	{
		private TilesViewModel tilesViewModel;

        public TilesDefinitionViewModel()
        {
            this.SetViewerSubType("TilesDefinition");

            // The Graphics tab stays hidden unless the option is set, because the option defaults
            // to false.
            bool isGraphicsVisibleInTilesDefinition = Options.Instance.GetValue("IsGraphicsVisibleInTilesDefinition", false);
            OptionsVisibilities.RegisterDataContext("Graphics", isGraphicsVisibleInTilesDefinition ? Visibility.Visible : Visibility.Collapsed);

            // The owner must be a TransactedExperimentViewModel here; otherwise the as-cast yields
            // null and reading IsFocusAvailable throws.
            bool isFocusAvailable = (TilesViewModel.OwnerViewModel as TransactedExperimentViewModel).IsFocusAvailable;
            OptionsVisibilities.RegisterDataContext("SupportPoints", isFocusAvailable ? Visibility.Visible : Visibility.Collapsed);

            UpdateSampleCarrierSelectionVisibility();
            // The handler is removed in OnDocumentClosed. A new delegate over the same method and
            // instance compares equal, so that removal matches this subscription.
            this.TilesViewModel.PropertyChanged += new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);

            SetEnabledTools();

            // Remove capabilities that don't apply to the tiles definition view.
            RemoveCapabilities(ImageViewModel.ViewCapabilities.CanShowCoordinates);
            RemoveCapabilities(ImageViewModel.ViewCapabilities.CanHighlightResultsOnMouseOver);
            RemoveCapabilities(ImageViewModel.ViewCapabilities.CanShowCursorPath);
            RemoveCapabilities(ImageViewModel.ViewCapabilities.HasResultsOptionsTab);
        }

        public TilesViewModel TilesViewModel
        {
            get
            {
                // The model is looked up on first use and then cached; the constructor's first
                // access triggers the lookup.
                if (this.tilesViewModel == null)
                    this.tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
                return this.tilesViewModel;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only IsInterpolationEnabled is forwarded to the tiles model; other property changes
            // stay within this view.
            if (e.PropertyName == "IsInterpolationEnabled")
                TilesViewModel.IsInterpolationEnabled = IsInterpolationEnabled;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Every activation, not only the first, asks the tiles model for a minimum viewport
            // change.
            this.TilesViewModel.RequestMinimumViewportChange();
        }

        protected override void OnDocumentClosed()
        {
            this.TilesViewModel.PropertyChanged -= new PropertyChangedEventHandler(TilesViewModel_PropertyChanged);
            base.OnDocumentClosed();
        }

        void TilesViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Template":
                case "Setup":
                    UpdateSampleCarrierSelectionVisibility();
                    break;
                case "SelectSampleCarrierTab":
                    {
                        // The tab switches only when Data is a DocumentBase that has a hosting
                        // container; otherwise the request is silently dropped.
                        DocumentBase document = Data as DocumentBase;
                        if (document != null)
                        {
                            DocumentContainer container = DocumentContainerArea.Instance.ContainerFromDocument(document);
                            if (container != null)
                                container.TrySelectViewOption("Carrier");
                        }
                    }
                    break;
            }
        }

        private void UpdateSampleCarrierSelectionVisibility()
        {
            // The Carrier tab is shown only when a template exists with at least one shape and the
            // option has not been turned off; the option defaults to true. For example, a template
            // with no shapes hides the tab whatever the option says.
            bool isEnabled = this.TilesViewModel.Template != null && this.TilesViewModel.Template.Shapes.Count > 0 &&
                                Options.Instance.GetValue("IsCarrierTabEnabledInTilesDefinition", true);
            OptionsVisibilities.RegisterDataContext("Carrier", isEnabled ? Visibility.Visible : Visibility.Collapsed);
        }

        private void SetEnabledTools()
        {
            StringBuilder resultPropertyNames = new StringBuilder();

            // Every tool name is preceded by a pipe and a final pipe closes the list, so each name
            // sits between two pipes:
            // "|TileRegionRectangleGraphics|…|SingleTileRegionArrayEllipseGraphics|".
            resultPropertyNames.Append("|TileRegionRectangleGraphics");
            resultPropertyNames.Append("|TileRegionEllipseGraphics");
            resultPropertyNames.Append("|TileRegionPolygonGraphics");
            resultPropertyNames.Append("|SingleTileRegionGraphics");
            resultPropertyNames.Append("|SingleTileRegionArrayRectangleGraphics");
            resultPropertyNames.Append("|SingleTileRegionArrayEllipseGraphics");
            resultPropertyNames.Append("|");

            this.EnabledTools = resultPropertyNames.ToString();
        }
    }
}
