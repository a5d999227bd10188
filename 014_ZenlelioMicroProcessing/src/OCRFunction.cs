/*
 * Keeps one shared instance of a native text-recognition engine for the whole process. The first
 * access to Instance runs the private constructor, which loads the native library that matches the
 * process bitness, creates the engine and registers a license key. Every public property reads or
 * writes one engine setting. Call Analyze to pass an image to the engine first, then call
 * GetResults to read one string per text block from that analysis.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using Zenlelio.Micro;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Document;
using CyriTix.Primitives;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Win32;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// OCR
    /// see dtkocr
    /// </summary>
    public sealed class OCRFunction
    {
        /// <summary>
        /// The instance is built on first access. Lazy&lt;T&gt; made from a factory delegate is
        /// thread-safe by default and caches a constructor exception, so a failed native load
        /// throws the same exception on every later access.
        /// </summary>
        public static OCRFunction Instance
        {
            get
            {
                return Lazy.Value;
            }
        }
        #region public properties

        /// <summary>
        /// The casts between the application's enums and the engine's enums require both to use the
        /// same numeric values for each member.
        /// </summary>
        public OCRTextType TextType
        {
            get { return (OCRTextType)engine.TextType; }
            set { engine.TextType = (TextTypeEnum)value; }
        }


        public OCRCharsetMode CharSetMode
        {
            get { return (OCRCharsetMode)engine.CharsetMode; }
            set { engine.CharsetMode = (CharsetModeEnum)value; }
        }

        public OCRCaseRecognitionMode CaseRecognitionMode
        {
            get { return (OCRCaseRecognitionMode)engine.CaseRecognitionMode; }
            set { engine.CaseRecognitionMode = (CaseRecognitionModeEnum)value; }
        }

        public OCRInterWordSpaceSize InterWordSpaceSize
        {
            get { return (OCRInterWordSpaceSize)engine.InterWordSpaceSize; }
            set { engine.InterWordSpaceSize = (InterWordSpaceSizeEnum)value; }
        }

        public bool ReadItalic
        {
            get { return engine.ReadItalic; }
            set { engine.ReadItalic = value; }
        }

        public int MinTextLineLength
        {
            get { return engine.MinTextLineLength; }
            set { engine.MinTextLineLength = value; }
        }

        public bool UseDictionary
        {
            get { return engine.UseDictionary; }
            set { engine.UseDictionary = value; }
        }

        /// <summary>
        /// how many pages to scan
        /// </summary>
        public int ScanPageCount
        {
            // The value is passed straight through to the engine's ScanPage setting.
            get { return engine.ScanPage; }
            set { engine.ScanPage = value; }
        }

        public bool AutoDeskew
        {
            get { return engine.AutoDeskew; }
            set { engine.AutoDeskew = value; }
        }

        public int Invert
        {
            get { return engine.ImageInvert; }
            set { engine.ImageInvert = value; }
        }

        public int Despeckle
        {
            get { return engine.ImageDespeckle; }
            set { engine.ImageDespeckle = value; }
        }

        public int Dilate
        {
            get { return engine.ImageDilate; }
            set { engine.ImageDilate = value; }
        }

        public int Erode
        {
            get { return engine.ImageErode; }
            set { engine.ImageErode = value; }
        }

        public int Sharp
        {
            get { return engine.ImageSharp; }
            set { engine.ImageSharp = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// The image becomes a System.Drawing bitmap, and its GDI handle is passed to the engine as
        /// an int. Recognition results stay inside the engine until GetResults reads them.
        /// </summary>
        public void Analyze(Image2d image)
        {
            Bitmap bmp = image.GetBitmap();
            engine.ReadFromBitmap(bmp.GetHbitmap().ToInt32(), 0);

            string version = string.Empty;
            engine.GetVersion(ref version);
        }

        /// <summary>
        /// Returns one entry per result block, in the engine's block order. The collection is empty
        /// when the last analysis found no blocks.
        /// </summary>
        public StringCollection GetResults()
        {
            StringCollection results = new StringCollection();
            for (int i = 0; i < engine.Result.Blocks.Count; i++)
            {
                results.Add(engine.Result.Blocks[i].Text);
            }
            return results;
        }

        #endregion

        #region private data
        //  DTK Library imports
        [System.Runtime.InteropServices.DllImport("DTKOCR.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int CreateOCREngine(ref OCREngine engine);

        [System.Runtime.InteropServices.DllImport("DTKOCR.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        private static extern int DestroyOCREngine(OCREngine engine);
        #endregion

        private static readonly Lazy<OCRFunction> Lazy =
        new Lazy<OCRFunction>(
            () => new OCRFunction());

        /// <summary>
        /// IntPtr.Size is 8 in a 64-bit process, which selects the x64 subfolder. Loading the DLL
        /// by full path first means the later DllImport calls by bare name bind to the module
        /// already loaded in the process.
        /// </summary>
        private OCRFunction()
        {
            string path = IntPtr.Size > 4 ? "x64\\DTKOCR.dll" : "x86\\DTKOCR.dll";
            // GetEntryAssembly returns null when no managed entry assembly exists, so the
            // executing assembly's folder is used instead.
            string directory = System.IO.Path.GetDirectoryName((System.Reflection.Assembly.GetEntryAssembly() ?? System.Reflection.Assembly.GetExecutingAssembly()).Location);
            string filePath = System.IO.Path.Combine(directory, path);
            IntPtr intPtr = NativeMethods.LoadLibrary(filePath);
            if (intPtr == IntPtr.Zero)
            { throw new TypeLoadException("Could not instantiate Zenlelio.Micro.Processing.OCRFunction because missing DTK OCR files in " + filePath); }
            // A nonzero return from CreateOCREngine counts as failure. The engine field is filled
            // through the ref argument.
            if (CreateOCREngine(ref engine) != 0)
            { throw new TypeLoadException("Unable to create OCREngine"); }
            engine.LicenseManager.AddLicenseKey("<DTK-OCR-LICENSE-KEY>");
        }


        /// <summary>
        /// Set once by the constructor. Every property and method forwards to this object.
        /// </summary>
        private OCREngine engine;
    }
}
