/*
 * Wraps a barcode reader, loaded at runtime from an assembly matched to the process bitness, as an
 * image processing function for grayscale images. One reader instance lives in a static field, so
 * every instance and the static helper share it and its settings. The constructor creates,
 * licenses and configures that reader when the field is still null. Execute2d applies the
 * instance's type mask to the shared reader, turns each input into a bitmap and collects the
 * decoded strings; PreExecuteOverride clears these before each run. ReadBarcodes needs no instance
 * and refills static orientation, detail and angle lists alongside the strings it returns.
 */
namespace Zenlelio.Micro.Processing
{
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Reflection;
    using CyriTix.Primitives;
    using Zenlelio.Micro.Diagnostics;
    using Zenlelio.Micro.Reflection;
    using Zenlelio.Micro.Utilities;
    using CyriTix;

    [Function("BarcodeDetector", "detects and delivers barcodes")]
    [ImageProcessing(1, 0, SupportedImageTypes = SupportedImageTypes.Image2d, CanProcessMultiBlockImages = false, CanProcessInPlace = true, CanExecuteAsync = true, CanUseDirtyHandling = false, CanProcessRois = true)]
    public class BarcodeDetector : ImageProcessingFunction
    {
        /// <summary>
        /// Written to only when the reader reports that it is not licensed after both keys were
        /// added.
        /// </summary>
        private static readonly ILog2 log = Log4NetWrapper.GetLogger(typeof(BarcodeDetector));
        
        #region [constants]

        /// <summary>
        /// License key for DevTeam
        /// </summary>
        private const string BarcodeDevTeamLicense = @"YOUR-DEVELOPMENT-LICENSE-KEY";

        /// <summary>
        /// License key for Unlimited Runtime
        /// </summary>
        private const string BarcodeUnlimitedRuntimeLicense = @"YOUR-RUNTIME-LICENSE-KEY";
        #endregion
       
        /// <summary>
        /// The BarcodeReaderControl
        /// </summary>
        private static dynamic barReader;

        /// <summary>
        /// Serialises configuring and reading on the shared reader.
        /// </summary>
        private static readonly object readerLock = new object();

        #region [properties]
        /// <summary>
        /// Exposes the shared reader typed as object, so callers outside this class do not bind to
        /// it dynamically.
        /// </summary>
        public static object BarReader { get { return barReader; } }
        
        [FunctionProperty(FunctionPropertyCategories.PrimaryInputImage)]
        public IImage Input 
        {
            // The function reads its single image from slot 0 of InputImages.
            get { return this.InputImages.GetItemSafe(0); }
            set { this.InputImages.SetItemSafe(0, value); }
        }

        private IList<string> barcodes = new List<string>();
        public IList<string> Barcodes
        {
            // Wraps the current list and does not copy it. A wrapper taken before a run still
            // points at the old list, because PreExecuteOverride replaces the field rather than
            // clearing it.
            get { return new ReadOnlyCollection<string>(barcodes); }
        }

        /// <summary>
        /// Copied onto the reader's BarcodeTypes at the start of every Execute2d call. It overrides
        /// the 0xFF set by SetDefaultConfiguration for that call; ReadBarcodes applies its own
        /// mask.
        /// </summary>
        [FunctionProperty]
        public int BarcodeTypesToRead { get; set; }

        public IList<Tuple<string, int>> BarcodeTypesAvailable 
        {
            get
            {
                // The reader must already have been loaded by a constructor; the enum type is
                // taken from the reader's own BarcodeTypes property.
                PropertyInfo barcodeTypes = barReader.GetType().GetProperty("BarcodeTypes");
                Type te = barcodeTypes.PropertyType;
                // Enum.GetNames and Enum.GetValues return entries in the same order, so Zip pairs
                // each name with its own value. Cast<int> requires the enum's underlying type to
                // be int.
                var barTypeIList = Enum.GetNames(te).Zip(Enum.GetValues(te).Cast<int>(), Tuple.Create).ToList();

                return new ReadOnlyCollection<Tuple<string, int>>(barTypeIList);
            }
        }

        private static Collection<BarcodeOrientation> barcodeOrientations = new Collection<BarcodeOrientation>();
        public static IList<BarcodeOrientation> BarcodeOrientations
        {
            get { return new ReadOnlyCollection<BarcodeOrientation>(barcodeOrientations); }
        }

        private static Collection<string> barcodeInformation = new Collection<string>();
        public static IList<string> BarcodeInformation
        {
            get { return new ReadOnlyCollection<string>(barcodeInformation); }
        }

        private static Collection<double> barcodeAngles = new Collection<double>();
        public static IList<double> BarcodeAngles
        {
            get { return new ReadOnlyCollection<double>(barcodeAngles); }
        }

        #endregion

        /// <summary>
        /// Reads all kinds of barcodes given in a bitmap.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="barcodeTypes">The barcode types.</param>
        public static IList<string> ReadBarcodes(Image2d image, int barcodeTypes = 255)
        {
            var result = new List<string>();

            lock (readerLock)
            using (Bitmap bmp = image.GetBitmap())
            {
                // The three static lists are cleared together and filled in the same loop, so
                // entry i in each describes the same barcode as result[i]. A later call overwrites
                // the details of the previous one.
                barcodeOrientations.Clear();
                barcodeInformation.Clear();
                barcodeAngles.Clear();
                // Applies the barcodeTypes argument to the shared reader before reading.
                ConfigureReader(barReader, barcodeTypes);
                var barcodeIEnum = barReader.ReadFromBitmap(bmp);
                foreach (var barcode in barcodeIEnum)
                {
                    var barcodeString = (string)barcode.BarcodeString;

                    result.Add(barcodeString);
                    // The reader's orientation value is cast straight to this library's
                    // BarcodeOrientation enum.
                    barcodeOrientations.Add((BarcodeOrientation)barcode.Orientation);
                    barcodeInformation.Add((string)barcode.BarcodeInfoString);
                    barcodeAngles.Add((double)barcode.Angle);
                }
            }

            return new ReadOnlyCollection<String>(result);
        }

        private static void ConfigureReader(object barReader, int barcodeTypes)
        {
            // Sets BarcodeTypes through reflection with a plain int, matching how
            // SetDefaultConfiguration sets it.
            var pInfoX = barReader.GetType().GetProperty("BarcodeTypes");
            pInfoX.SetValue(barReader, barcodeTypes, null);
        }

        public BarcodeDetector()
        {
            // configure detector
            UseTiling = false;
            TileMode = Image2dTileMode.Default;
            ImageAccessorSplitMode = ImageSubsetSplitMode.ByDimensionality;
            // The default mask for this instance; Execute2d pushes it to the reader in place of
            // the 0xFF default configuration.
            BarcodeTypesToRead = 0xFFFFFF;

            // The reader is created once per process. Later instances skip loading and configuring
            // and reuse the reader, whatever settings it currently holds.
            if (barReader == null)
            {
                // load BarcodeReaderControl if available
                const string drpName32 = @"DTK.BarReader32.dll";
                const string drpName64 = @"DTK.BarReader64.dll";
                // Picks the 64-bit or 32-bit assembly from the bitness of the running process.
                var assemblyName = Environment.Is64BitProcess ? drpName64 : drpName32;
                AssemblyName testAssemblyName = new AssemblyName() { CodeBase = assemblyName, Name = "DTK.BarReader", Flags = AssemblyNameFlags.Retargetable };
                var drpAssembly = Assembly.Load(testAssemblyName);

                // BarCode reader
                dynamic barReaderX = drpAssembly.CreateInstance("DTKBarReader.BarcodeReader");

                // If the type cannot be created, barReader stays null, and SetDefaultConfiguration
                // then does nothing.
                if (barReaderX != null)
                {
                    // License Key
                    dynamic licMan = barReaderX.LicenseManager;
                    if (licMan != null)
                    {
                        // Set Development or Runtime License key.
                        // Development keys are for testing purposes and work only on development machines.
                        // Runtime keys work also on client machines.
                        // Start your application with two licenses.
                        licMan.AddLicenseKey(BarcodeDevTeamLicense);
                        licMan.AddLicenseKey(BarcodeUnlimitedRuntimeLicense);
                        // A missing license is only logged; the reader is still installed and
                        // used.
                        if (!licMan.IsLicensed)
                        {
                            log.Error("BarcodeDetector: IsLicensed == false !!");
                        }
                    }
                    // just overwrite BarReader instance.
                    barReader = barReaderX;
                }                          
                // Runs only on the path that just tried to create the reader.
                SetDefaultConfiguration();
            }
        }

        private void SetDefaultConfiguration()
        {
            if (barReader != null)
            {
                // initial barcode detector configuration                         
                barReader.BarcodesToRead = 5;  // Multiple Barcode Reading

                // These enum-typed settings are assigned through PropertyInfo.SetValue, using enum
                // values from this library.
                PropertyInfo propertyInfo = barReader.GetType().GetProperty("BarcodeOrientation");
                propertyInfo.SetValue(barReader, BarcodeOrientation.All, null);

                propertyInfo = barReader.GetType().GetProperty("BarcodeTypes");
                propertyInfo.SetValue(barReader, 0xFF, null);

                propertyInfo = barReader.GetType().GetProperty("ThresholdMode");
                propertyInfo.SetValue(barReader, BarcodeRecognitionThresholdMode.Multiple, null); // Multiple Barcode Size

                // Default threshold values for a bitonal image with a black margin around the image.
                barReader.Threshold = 128;       // Threshold (The grey level that separates black and white in the bitonal image)
                barReader.ThresholdCount = 8;    // Threshold count (Number of Thresholds)
                barReader.ThresholdStep = 8;     // Threshold step (Difference between Thresholds)
            }
        }

        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only 8-bit and unsigned 16-bit grayscale inputs are accepted; every other pixel type
            // returns false.
            var supported = new PixelType[] { PixelType.Gray8, PixelType.Gray16 };
            return supported.Contains(pixelType);
        }

        protected override void PreExecuteOverride()
        {
            base.PreExecuteOverride();

            // Starts each run with a new list, so results from earlier runs do not pile up.
            this.barcodes = new List<string>();
        }

        protected override void PostExecuteOverride()
        {
        }

        protected override void Execute2d(Image2d[] input, Image2d[] output, TileContext tileContext)
        {
            // Applied before any image is read, so every image in this call uses this instance's
            // type mask.
            lock (readerLock)
            {
            ConfigureReader(barReader, this.BarcodeTypesToRead);
            // Strings from all input images go into one list in input order. Output images and the
            // tile context are not used.
            foreach (var image in input)
            {
                using (var bmp = image.GetBitmap())
                {                    
                    var barcodeIEnum = barReader.ReadFromBitmap(bmp);
                    foreach (dynamic barcode in barcodeIEnum)
                    {
                        var barcodeString = (string)barcode.BarcodeString;

                        this.barcodes.Add(barcodeString);
                    }
                }
            }
            }
        }
    }
}
