/*
 * When the current document container changes, switches the application's layer manager: to the
 * sample carrier setup view if the active tab hosts a SequentialConfigurationDocument, otherwise
 * back to its reset state.
 */
using System.Windows.Controls;

namespace Zenlelio.Micro.Application
{
    public partial class DocumentContainerArea
    {
        partial void OnCurrentDocumentContainerChangedInternal()
        {
            App app = System.Windows.Application.Current as App;
            // If the running application is not an App instance, neither action runs.
            if (app != null)
            {
                if ((CurrentDocumentContainer != null) && (CurrentDocumentContainer.Content is TabItem) &&
                    (((TabItem)CurrentDocumentContainer.Content).Tag is SequentialConfigurationDocument))
                {
                    app.RedirectLayerManagerToSampleCarrierSetupView();
                }
                else
                {
                    app.ResetLayerManager();
                }
            }
        }
    }
}
