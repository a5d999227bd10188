/*
 * The WPF application of the ZEN program (its Main, in ZEN/Program.cs, runs it). At start it runs
 * the start that needs no window (ApplicationStartup: application object, edition, extensions),
 * shows the main window and lets the edition finish its set-up; closing the main window closes
 * the application object, the extensions and the edition, unless a listener of
 * ApplicationContext.OnClosing keeps the program open. It keeps the layer manager: the graphic
 * layers that the graphics tools work on, those of the current image view, or those of the
 * sample carrier setup view while a sequential configuration document is current
 * (DocumentContainerArea).
 */
using System;
using System.ComponentModel;
using System.Windows;
using CyriTix.ViewModels;
using Zenlelio.Micro.Acquisition.ViewModels;
using Zenlelio.Micro.ViewModels;

namespace Zenlelio.Micro.Application
{
    public class App : System.Windows.Application
    {
        private readonly ApplicationStartup startup = new ApplicationStartup();

        private LayersViewModel layerManager;

        /// <summary>
        /// Raised when the layer manager points at other layers.
        /// </summary>
        public event EventHandler LayerManagerChanged;

        /// <summary>
        /// Gets the graphic layers that the graphics tools work on; null when no view shows any.
        /// </summary>
        public LayersViewModel LayerManager
        {
            get { return this.layerManager; }
        }

        /// <summary>
        /// Points the layer manager at the layers of the sample carrier setup view (the tiles of
        /// the experiment in use).
        /// </summary>
        public void RedirectLayerManagerToSampleCarrierSetupView()
        {
            TilesViewModel tilesViewModel = TilesViewModelHelper.GetTilesViewModelFromObjectNamespace();
            this.SetLayerManager(tilesViewModel == null ? null : tilesViewModel.Overlay);
        }

        /// <summary>
        /// Points the layer manager back at the layers of the current image view.
        /// </summary>
        public void ResetLayerManager()
        {
            ImageViewModel imageViewModel = DocumentContainerArea.Instance.CurrentDocumentViewer as ImageViewModel;
            this.SetLayerManager(imageViewModel == null ? null : imageViewModel.Overlay);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            this.startup.Start(this);

            MainWindow window = new MainWindow();
            window.Closing += this.OnMainWindowClosing;
            this.MainWindow = window;
            window.Show();

            this.startup.FinishInitialization();
            this.ResetLayerManager();
        }

        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = !this.startup.Exit();
        }

        private void SetLayerManager(LayersViewModel layers)
        {
            if (this.layerManager != layers)
            {
                this.layerManager = layers;
                EventHandler handler = this.LayerManagerChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
