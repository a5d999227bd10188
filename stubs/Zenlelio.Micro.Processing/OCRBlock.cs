// Stand-in for a result block of the native DTK OCR engine (absent library): the text read in one block.
namespace Zenlelio.Micro.Processing
{
    public class OCRBlock
    {
        public string Text { get; set; }
    }
}
