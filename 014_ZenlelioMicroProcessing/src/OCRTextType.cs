/*
 * The kind of text that the OCR function reads (a setting of the OCR function and of the scan profile).
 */
namespace Zenlelio.Micro.Processing
{
    public enum OCRTextType
    {
        PlainText,
    }
}
