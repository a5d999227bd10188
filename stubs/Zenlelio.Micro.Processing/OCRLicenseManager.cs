// Stand-in for the licence manager of the native DTK OCR engine (absent library): keeps the keys it is given; it grants nothing.
using System.Collections.Generic;

namespace Zenlelio.Micro.Processing
{
    public class OCRLicenseManager
    {
        private readonly List<string> keys = new List<string>();

        public void AddLicenseKey(string key)
        {
            keys.Add(key);
        }
    }
}
