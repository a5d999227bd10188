/*
 * Runs a chosen function of a Python script on each tile of an 8-bit grayscale image and tags the
 * region set the script returns with that tile's position before adding it to the shared region
 * collection. ExecuteImageAccessor2d clears that collection and stops if FileName does not exist;
 * otherwise the base class calls Execute2d once per tile. Each tile's pixels, including its
 * padded border, are copied into a standalone accessor. That accessor is placed in the script's
 * global scope as "ap", and the named function is then called on it.
 */
using System;
using System.Linq;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Analyzing.Regions;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Analyzing.Processing
{
    [Function("Analyze1", "Bltpriz.")]
    class AnalyzerScript : Zenlelio.Micro.Processing.ImageProcessingFunction1In1Out
    {
        public AnalyzerScript() : base(true, false)
        {

            TileMode = Image2dTileMode.Padding;
            TileSize = 1048576;
            MaxThreadCount = 4;
            ParticleSize = 0;
            BorderSize = 0;
            FunctionName = "AnalyzeTile";
            Mode = 0xFF;
            this.imageStackSize = 1;
        }
        protected override Image2dBorder GetBorder2d()
        {
            // Pads only the right and bottom edges, by ParticleSize pixels each; left and top get
            // no border.
            return new Image2dBorder(0, 0, ParticleSize, ParticleSize, BorderMode.Zero);
        }
        /// <summary>
        /// 粒子サイズ
        /// </summary>
        [FunctionProperty]
        public int ParticleSize { get; set; }
        [FunctionProperty]
        public int BorderSize { get; set; }
        [FunctionProperty]
        public string FileName { get; set; }
        [FunctionProperty]
        public string FunctionName { get; set; }
        [FunctionProperty]
        public int Mode { get; set; }
        /// <summary>
        /// Cleared at the start of every run and exposed read-only through RegionsCollection.
        /// </summary>
        Regions2dCollection regions = new Regions2dCollection();
        [FunctionProperty]
        public Regions2dCollection RegionsCollection
        {
            get { return regions; }
        }
        int imageStackSize;
        [FunctionProperty]
        public int ImageStackSize
        {
            get { return this.imageStackSize; }
            set
            {
                this.imageStackSize = value;
                // Clamps to at least 1, so setting 0 or -3 stores 1.
                this.imageStackSize = Math.Max(1, this.imageStackSize);
            }
        }
        [FunctionProperty]
        public Imaging.ImageDocument DisplayImage { get; set; }
        protected override void ExecuteImageAccessor2d(ImageAccessor inputImageAccessor, ImageAccessor outputImageAccessor)
        {
           RegionsCollection.Clear();
           // With no script file, the base class is never called, so no tile is processed and
           // RegionsCollection stays empty.
           if (!System.IO.File.Exists(this.FileName))
           {
               return;
           }

           base.ExecuteImageAccessor2d(inputImageAccessor, outputImageAccessor);
        }

        protected override void Execute2d(CyriTix.Primitives.Image2d input,
             CyriTix.Primitives.Image2d output, Zenlelio.Micro.Processing.TileContext tileContext)
        {
            // Output may be null; when present it only takes its layout from input.
            if (output != null)
            {
                output.InitializeFrom(input);
            }
            ImageAccessor imageAccessorInput = GetImageAccessorInput(input, tileContext);

            Analyzing.Apl.Analyzer2dParameter parameter = new Analyzing.Apl.Analyzer2dParameter();
            parameter.InputImageAccessor = imageAccessorInput;
            parameter.DisplayImage = DisplayImage;
            Analyzing.Script.PythonScripterItems plist = Analyzing.FeatureManager.Instance.ProcList as Analyzing.Script.PythonScripterItems;
            // The item is looked up by FileName and handed back through PutItem once the script
            // has run.
            Analyzing.Script.PythonScripterItem item = plist.GetItem(this.FileName);
            try
            {
                Analyzing.Script.PythonScripter ps = item.PythonScripter;
                if (ps == null)
                {
                    return;
                }
                // The script sees the tile as the global "ap"; with FunctionName "AnalyzeTile" the
                // executed text is "AnalyzeTile(ap)".
                Microsoft.Scripting.Hosting.ScriptScope scope = ps.PythonEngine.Runtime.Globals;
                scope.SetVariable("ap", parameter);
                ps.Execute(this.FunctionName + "(ap)");
            }
            finally
            {
                plist.PutItem(item);
            }
            // Reads the region collection the script left on the parameter; only its first entry
            // is used below.
            Regions2dCollection rc = parameter.RegionsCollection;
            if (rc == null)
            {
                return;
            }
            Regions2d r = rc[0];
            if (r == null)
            {
                return;
            }
            // Width and Height are read after GetImageAccessorInput has called InflateSize on
            // input.
            r.SetImageSize(input.Width, input.Height);
            r.TileLeftOrg = input.LeftOrg;
            r.TileTopOrg = input.TopOrg;
            r.TileIndexX = tileContext.IndexX;
            r.TileIndexY = tileContext.IndexY;
            r.TileCountX = tileContext.CountX;
            r.TileCountY = tileContext.CountY;
            // Tiles run on up to MaxThreadCount threads, so the shared collection is locked.
            lock (this.regions)
            {
                this.regions.Add(r);
            }
            Analyzing.Measurement.Measure2dGeometric geometric = new Analyzing.Measurement.Measure2dGeometric();
            geometric.SetImageSize(imageAccessorInput);
        }

        private static ImageAccessor GetImageAccessorInput(Image2d input, TileContext tileContext)
        {
            Image2dBorder border = input.Border;
            //マイナスのピクセルコピーしない
            Image2dBorder b3d2 = new Image2dBorder(border.Left, input.Border.Top, input.Border.Right, input.Border.Bottom);
            // The last tile in a row keeps no right border, for example IndexX 2 when CountX is 3;
            // the last tile in a column likewise keeps no bottom border.
            if (tileContext.IndexX == tileContext.CountX - 1)
            {
                b3d2.Right = 0;
            }
            if (tileContext.IndexY == tileContext.CountY - 1)
            {
                b3d2.Bottom = 0;
            }

            input.InflateSize(b3d2);
            // The accessor takes input's size after inflation, so the copied pixels include the
            // kept border.
            SubsetBounds subsetBounds = new SubsetBounds(input.Width, input.Height);
            ImageAccessor inputImageAccessor = ImageAccessor.CreateStandaloneInstance(subsetBounds, input.PixelType);
            input.CopyPixelsTo(inputImageAccessor);
            return inputImageAccessor;
        }
        /// <summary>
        /// Only Gray8 input is accepted; every other pixel type is refused.
        /// </summary>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            switch (pixelType)
            {
                case PixelType.Gray8:
                    return true;
                default:
                    return false;
            }
        }
    }
}
