/*
 * The document of a sequential configuration: the sample carrier that the carriers of a sequence
 * are set up on (its shapes and support points, saved as a sample holder template). While its tab
 * is the current document, the layer manager works on the sample carrier setup view
 * (DocumentContainerArea, App.RedirectLayerManagerToSampleCarrierSetupView).
 */
using Zenlelio.Micro.Acquisition;

namespace Zenlelio.Micro.Application
{
    public class SequentialConfigurationDocument : SampleHolderTemplate
    {
    }
}
