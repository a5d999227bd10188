/*
 * The space between words that the OCR function expects (a setting of the OCR function and of the scan profile).
 */
namespace Zenlelio.Micro.Processing
{
    public enum OCRInterWordSpaceSize
    {
        Normal,
    }
}
