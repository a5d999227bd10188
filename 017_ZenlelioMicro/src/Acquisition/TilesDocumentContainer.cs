/*
 * Hosts a tiles experiment as a tab with an extra docked TilesDocumentView. CreateDocument falls
 * back to the base document when the experiment is not a TilingExperiment or when no tile region
 * categories exist. Otherwise it clones the command bars into cachedCommandBars, creates the
 * document through TilesDocumentFactory and fills its TabItem with the window's main view. The
 * single TilesDocumentController made in the constructor is the one handed to every
 * TilesDocumentView this container creates.
 */
using Zenlelio.Micro.Document;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Zenlelio.Micro.Application;
using DocumentContainer = Zenlelio.Micro.Application.DocumentContainer;

namespace Zenlelio.Micro.Acquisition
{
    /// <summary>
    /// Document container for tiles
    /// </summary>
    public partial class TilesDocumentContainer : DocumentContainer
    {
        #region Member Variables
        /// <summary>
        /// Created once per container and shared by the view set in the constructor and the view
        /// built in CreateDocument.
        /// </summary>
        private TilesDocumentController tilesDocumentController = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Instanziates a new <see cref="TilesDocumentContainer"/> for the Tiles experiment.
        /// </summary>
        /// <param name="factory">Factory of the document container</param>
        /// <param name="content">The associated content.</param>
        public TilesDocumentContainer(IDocumentContainerFactory factory, IDocumentWindow content)
            : base(factory, content)
        {
            tilesDocumentController = new TilesDocumentController();

            tilesDocumentView.TilesDocumentController = tilesDocumentController;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Method that creates the document with the specified window.
        /// </summary>
        /// <param name="documentWindow"></param>
        protected override void CreateDocument(IDocumentWindow documentWindow)
        {
            // documentWindow must be a TransactedImageExperimentWorkspaceWindow: otherwise the as
            // cast gives null and the member access throws NullReferenceException.
            if ((documentWindow as TransactedImageExperimentWorkspaceWindow).ExperimentViewModel.ExperimentDefinition.AssociatedType != typeof(TilingExperiment)
                || TileRegionCategorySet.Instance.Categories.Count == 0 )
            {
                base.CreateDocument(documentWindow);
                return;
            }
            
            // this is a rather big workaround since the toolbars are not available in CreateDocument
            // so we cache it here and add it later after the toolbar is available
            // We have to clone the commandbars because WPF can only handle each element once.

            cachedCommandBars = documentWindow.ExperimentDocumentController.CommandBars.Clone();

            DocumentFactory = new TilesDocumentFactory();
            // The document's native instance is expected to be a TabItem, which the branch below
            // depends on.
            CurrentDocument = DocumentFactory.CreateDocument(documentWindow.ExperimentDocumentController);
            TabItem content = CurrentDocument.NativeInstance as TabItem;

            if (content != null)
            {
                tilesDocumentView = new TilesDocumentView();
                // The new view gets the same controller instance as the one set in the
                // constructor.
                tilesDocumentView.TilesDocumentController = this.tilesDocumentController;
                //dock visible property to fullscreen mode of image
                Binding modeBinding = new Binding();
                modeBinding.Source = ComparisonModeController.Instance;
                modeBinding.Path = new System.Windows.PropertyPath("IsComparisonOrMpeModeActive");
                // Through the inverted converter, an active comparison or MPE mode hides the view,
                // with Hidden as the hidden value.
                modeBinding.Converter = new InvertedBooleanVisibilityConverter(Visibility.Hidden);
                tilesDocumentView.SetBinding(DockingArea.VisibilityProperty, modeBinding);

                documentWindow.AppendDockView(tilesDocumentView);

                // Both the first image view model and the live image view model report
                // availability changes to ImageViewModelChanged.
                documentWindow.ImageViewModel1.AvailableChanged += ImageViewModelChanged;
                documentWindow.ImageViewModelLive.AvailableChanged += ImageViewModelChanged;

                content.Content = documentWindow.MainView;
            }
            else
            {
                // Debug.Assert fires only in debug builds; in a release build the document is left
                // without the docked view and without content.
                Debug.Assert(false, "Type of DocumentFactory.CreateDocument is unexpectedly different.");
            }
        }
        #endregion
    }
}
