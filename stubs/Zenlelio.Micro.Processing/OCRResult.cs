// Stand-in for the recognition result of the native DTK OCR engine (absent library): its blocks in reading order.
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
    public class OCRResult
    {
        public List<OCRBlock> Blocks { get; } = new List<OCRBlock>();
    }
}
