/*
 * How the OCR function recognizes upper and lower case (a setting of the OCR function and of the scan profile).
 */
namespace Zenlelio.Micro.Processing
{
    public enum OCRCaseRecognitionMode
    {
        DefaultCaseSet,
    }
}
