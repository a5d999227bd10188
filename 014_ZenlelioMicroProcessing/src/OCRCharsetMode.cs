/*
 * The character set that the OCR function recognizes (a setting of the OCR function and of the scan profile).
 */
namespace Zenlelio.Micro.Processing
{
    public enum OCRCharsetMode
    {
        DefaultCharSet,
    }
}
