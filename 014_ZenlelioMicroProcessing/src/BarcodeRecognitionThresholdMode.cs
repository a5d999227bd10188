/*
 * How the barcode reader chooses the grey levels that separate black from white: one threshold
 * stepped by the threshold step, or several thresholds at once (for barcodes of several sizes).
 * Set on the reader through its ThresholdMode property.
 */
namespace Zenlelio.Micro.Processing
{
    public enum BarcodeRecognitionThresholdMode
    {
        Step,
        Multiple,
    }
}
