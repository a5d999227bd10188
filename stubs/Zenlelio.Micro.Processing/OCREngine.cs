// Stand-in for the native DTK OCR engine (absent library, DTKOCR.dll): keeps its settings; recognition needs the native engine, so ReadFromBitmap refuses.
using System;

namespace Zenlelio.Micro.Processing
{
    public class OCREngine
    {
        public TextTypeEnum TextType { get; set; }

        public CharsetModeEnum CharsetMode { get; set; }

        public CaseRecognitionModeEnum CaseRecognitionMode { get; set; }

        public InterWordSpaceSizeEnum InterWordSpaceSize { get; set; }

        public bool ReadItalic { get; set; }

        public int MinTextLineLength { get; set; }

        public bool UseDictionary { get; set; }

        public int ScanPage { get; set; }

        public bool AutoDeskew { get; set; }

        public int ImageInvert { get; set; }

        public int ImageDespeckle { get; set; }

        public int ImageDilate { get; set; }

        public int ImageErode { get; set; }

        public int ImageSharp { get; set; }

        public OCRLicenseManager LicenseManager { get; } = new OCRLicenseManager();

        public OCRResult Result { get; } = new OCRResult();

        /// <summary>
        /// In this stub ReadFromBitmap always throws NotSupportedException and reads nothing, so
        /// Result.Blocks stays empty, unlike the native engine, which recognizes the bitmap's text.
        /// </summary>
        public void ReadFromBitmap(int bitmapHandle, int page)
        {
            throw new NotSupportedException("Text recognition needs the native DTK OCR engine, which is not installed.");
        }

        public void GetVersion(ref string version)
        {
            version = string.Empty;
        }
    }
}
