// Stand-in for an enum of the native DTK OCR engine (absent library); OCRFunction casts OCRCaseRecognitionMode to it, member by member.
namespace Zenlelio.Micro.Processing
{
    public enum CaseRecognitionModeEnum
    {
        DefaultCaseSet,
    }
}
