/*
 * Wraps a region-labelling operation for Gray8, Gray16 and Gray32Float images, picking the
 * concrete operation by the text in FunctionSelect and its settings from the area, marker and
 * label properties. Pass 0 handles one whole image in a single call. The tiled run is a chain over
 * the same settings: pass 1 labels a tile and stores its attributes in Attributes, pass 2 reads a
 * labelled tile with a one-pixel border and hands it with Attributes to the helper, and pass 3
 * turns a labelled tile plus Attributes into the output. Attributes and TileContext are the only
 * state carried between calls, so passes 2 and 3 depend on an earlier pass 1 having set
 * Attributes.
 */
using Zenlelio.Micro;
using CyriTix;
using CyriTix.Primitives;

namespace Zenlelio.Micro.Processing.Primitives
{
    /// <summary>
    /// Every pass rebuilds its label function and helper object, so nothing but the properties
    /// survives from one Execute call to the next.
    /// </summary>
    public class TmFillScrapMarkBasics2d:ImageProcessingPrimitive
    {

        #region Construction and destruction
        public TmFillScrapMarkBasics2d()
        {
        }
        #endregion


        #region Properties
        //-----------------
        /// <summary>
        /// input/output properties
        /// </summary>
        public Image2d[] Inputs2d { get; set; }

        /// <summary>
        /// Only element 0 is ever opened or written, and pass 2 never opens it.
        /// </summary>
        public Image2d[] Outputs2d { get; set; }


        /// <summary>
        /// Must match one of four case-sensitive names in GetLabelFunction; any other value,
        /// including null, gives a null label function that is still handed to the helper.
        /// </summary>
        private string functionSelect;
        /// <summary>
        /// selects
        /// </summary>
        public string FunctionSelect
        {
            get { return functionSelect; }
            set { functionSelect = value; }
        }

        /// <summary>
        /// scrap properties
        /// </summary>
        long minArea;

        /// <summary>
        /// Read only when FunctionSelect is "Scrap", together with MaxArea and SelectInRange.
        /// </summary>
        public long MinArea
        {
            get { return minArea; }
            set { minArea = value; }
        }

        long maxArea;

        public long MaxArea
        {
            get { return maxArea; }
            set { maxArea = value; }
        }

        bool selectInRange;

        public bool SelectInRange
        {
            get { return selectInRange; }
            set { selectInRange = value; }
        }
        /// <summary>
        /// end scrap properties
        /// </summary>

        /// <summary>
        /// Mark properties
        /// </summary>
        bool selectMarked;

        /// <summary>
        /// Read only when FunctionSelect is "MarkRegions".
        /// </summary>
        public bool SelectMarked
        {
            get { return selectMarked; }
            set { selectMarked = value; }
        }

        bool labelBackground;

        /// <summary>
        /// LabelBackground and LocalLabels are read only when FunctionSelect is "LabelImage".
        /// </summary>
        public bool LabelBackground
        {
            get { return labelBackground; }
            set { labelBackground = value; }
        }

        bool localLabels;

        public bool LocalLabels
        {
            get { return localLabels; }
            set { localLabels = value; }
        }
        /// <summary>
        /// end Mark properties
        /// </summary>

        /// <summary>
        /// processing pass property pair
        /// </summary>
        TileContext tileContext;

        /// <summary>
        /// Read only in passes 1 and 2, where its tile index and tile counts in x and y build a
        /// TileMargins; passes 0 and 3 ignore it.
        /// </summary>
        public TileContext TileContext
        {
            get { return tileContext; }
            set { tileContext = value; }
        }

        /// <summary>
        /// Chooses both the border returned by GetBorder2d and the branch taken in Execute();
        /// values outside 0 to 3 reach the error branch.
        /// </summary>
        int processingPass;
        /// <summary>
        /// pass 0: label a single image
        /// pass 1: label each tile and collect its attributes
        /// pass 2: collect label pairs across tiles
        /// pass 3: compute the final output
        /// </summary>

        public int ProcessingPass
        {
            get { return processingPass; }
            set { processingPass = value; }
        }

        /// <summary>
        /// Filled by pass 1 and read by passes 2 and 3. Each pass-1 call replaces the previous
        /// value.
        /// </summary>
        TmFillScrapMarkHelper2d.CompAttr attributes;

        public TmFillScrapMarkHelper2d.CompAttr Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        #endregion Properties

        #region Implementation of supported pixeltypes
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            // Only these three grayscale types are accepted.
            return (pixelType == PixelType.Gray8)
                || (pixelType == PixelType.Gray16)
                || (pixelType == PixelType.Gray32Float);
        }
        #endregion Implementation of supported pixeltypes

        #region Implementation of border size and mode
        public override Image2dBorder GetBorder2d()
        {

            // Pass 2 is the only pass that reads past the tile edge: a one-pixel border, mirrored
            // at the image edge, gives it the pixels next to each tile side, which it needs to
            // find label pairs across tiles. All other passes read the tile alone.
            switch (ProcessingPass)
            {
                case 0: // Label image
                case 1:
                    return Image2dBorder.Empty;
                case 2: // Find connectivity of label pairs
                    {
                        int m = 1;
                        BorderMode bm = BorderMode.Reflect;
                        return new Image2dBorder(m, bm);
                    }
                case 3: // Compute final output
                    return Image2dBorder.Empty;
                default:
                    return Image2dBorder.Empty;
            }
        }
        #endregion Implementation of border size and mode

        #region Implementation of Execute on Network Primitive
        /// <summary>
        /// Always takes the single-image path used by pass 0, whatever ProcessingPass holds. It has
        /// no marker image.
        /// </summary>
        public void Execute(Image2d input, Image2d output)
        {

            input.BeginAccess();
            output.BeginAccess();
 
            // The empty data fills the marker slot, the same value Execute() uses when only one
            // input is given.
            ExecuteOnData0(input.Data, Image2dData.Empty, output.Data);
  
            output.EndAccess();
            input.EndAccess();
        }
        /// <summary>
        /// Same single-image path with a marker image. Access is ended in the reverse order it
        /// began.
        /// </summary>
        public void Execute(Image2d input, Image2d markers, Image2d output)
        {

            input.BeginAccess();
            markers.BeginAccess();
            output.BeginAccess();
            ExecuteOnData0(input.Data, markers.Data, output.Data);
            output.EndAccess();
            markers.EndAccess();
            input.EndAccess();
        }



        /// <summary>
        /// Process single or multiple images according to definition
        /// in this primitive
        /// </summary>
        /// 

        public override void Execute()
        {

            Image2dData markerData;

            // A second input is taken as the marker image. It is opened once before the switch and
            // closed after it, yet only passes 0 and 1 pass it on.
            if (Inputs2d.Length > 1)
            {
                Inputs2d[1].BeginAccess();   // label image data
                markerData = Inputs2d[1].Data;
            }
            else
                markerData = Image2dData.Empty;

            switch (ProcessingPass)
            {
                case 0:     // Label image
                    {
                        Inputs2d[0].BeginAccess(); // image data
                        Outputs2d[0].BeginAccess();
                        ExecuteOnData0(Inputs2d[0].Data, markerData, Outputs2d[0].Data);
                        Outputs2d[0].EndAccess();
                        Inputs2d[0].EndAccess();
                    }
                    break;

                case 1:     // Local labels per tile, per-tile attribute aray
                    {
                        Inputs2d[0].BeginAccess(); // image data
                        Outputs2d[0].BeginAccess();
                        ExecuteOnData1(Inputs2d[0].Data, markerData, Outputs2d[0].Data);
                        Outputs2d[0].EndAccess();
                        Inputs2d[0].EndAccess();
                    }
                    break;

                case 2:     // Find connectivity of label pairs
                    {
                        Inputs2d[0].BeginAccess(); // image data
                        // Opens no output image. Apart from the labelled tile, the helper gets
                        // only the label function and Attributes.
                        ExecuteOnData2(Inputs2d[0].Data);
                        Inputs2d[0].EndAccess();
                    }
                    break;

                case 3:     // Final output
                    {
                        Inputs2d[0].BeginAccess(); // image data
                        Outputs2d[0].BeginAccess();
                        ExecuteOnData3(Inputs2d[0].Data, Outputs2d[0].Data);
                        Outputs2d[0].EndAccess();
                        Inputs2d[0].EndAccess();
                    }
                    break;
                default:   // Should never get here
                    // Reports a pass number outside 0 to 3. If the call returns, the marker image
                    // is still closed below.
                    TmFillScrapMarkHelper2d.TmFillScrapMarkHelper2dError("[103] Illegal processing pass");
                    break;
            }
            // Uses the same test as the opening above, so access begins and ends in pairs.
            if (Inputs2d.Length > 1)
                Inputs2d[1].EndAccess();    // label image data

        }

        /// <summary>
        /// Labels the whole image in one call. No attributes are kept, so the result does not
        /// depend on TileContext or Attributes.
        /// </summary>
        void ExecuteOnData0(Image2dData inputData, Image2dData markerData, Image2dData outputData)
        {
            TmFillScrapMarkHelper2d.LabelFunction LF = GetLabelFunction(FunctionSelect);


            TmFillScrapMarkHelper2d.Pass1_LabelTile p1 = new TmFillScrapMarkHelper2d.Pass1_LabelTile();
            p1.ProcessSingleImage(LF, inputData, markerData, outputData);
        }


        void ExecuteOnData1(Image2dData inputData, Image2dData markerData, Image2dData outputLabelData)
        {
            TmFillScrapMarkHelper2d.LabelFunction LF = GetLabelFunction(FunctionSelect);

            TmFillScrapMarkHelper2d.CompAttr att;
            // Built from this tile's position and the tile counts, so the helper knows where the
            // tile lies in the grid.
            TmFillScrapMarkHelper2d.TileMargins tm = new TmFillScrapMarkHelper2d.TileMargins(this.TileContext.IndexX, this.TileContext.IndexY, this.TileContext.CountX, this.TileContext.CountY);
            TmFillScrapMarkHelper2d.Pass1_LabelTile p1 = new TmFillScrapMarkHelper2d.Pass1_LabelTile();

            p1.MakeLabeledTileAndAttributes(LF, tm, inputData, markerData, outputLabelData, out att);

            // Saved here so the later passes, which receive no attributes otherwise, can use them.
            Attributes = att;
        }

        /// <summary>
        /// In this pass we have already stored the attributes in the last execution step.
        /// Now we have to find the label connectivity between the tiles (region connectivity)
        /// </summary>
        void ExecuteOnData2(Image2dData inputLabelData)
        {
            TmFillScrapMarkHelper2d.LabelFunction LF = GetLabelFunction(FunctionSelect);

            TmFillScrapMarkHelper2d.TileMargins tm = new TmFillScrapMarkHelper2d.TileMargins(this.TileContext.IndexX, this.TileContext.IndexY, this.TileContext.CountX, this.TileContext.CountY);
            TmFillScrapMarkHelper2d.Pass2_LabelConnect p2 = new TmFillScrapMarkHelper2d.Pass2_LabelConnect();

            p2.CollectGlobalLabelPairs(LF, inputLabelData, Attributes);
        }

        /// <summary>
        /// we have already collected all cross tile connectivitities
        /// (label pairs) but the disjoint set data has still not been condensed,
        /// so the lookuptable does not contain the reduced lookup table yet.
        /// </summary>
        void ExecuteOnData3(Image2dData inputLabelData, Image2dData outputData)
        {
            // Works from the labelled tile written in pass 1 and from Attributes as passes 1 and 2
            // left them.
            TmFillScrapMarkHelper2d.LabelFunction LF = GetLabelFunction(FunctionSelect);

            TmFillScrapMarkHelper2d.Pass3_ComputeOutput p3 = new TmFillScrapMarkHelper2d.Pass3_ComputeOutput();
            p3.ComputeOutputTile(LF, inputLabelData, outputData, Attributes);
        }

       
        /// <summary>
        /// Builds a new function on every call from the current property values. Changing MinArea,
        /// SelectMarked or the other settings between passes therefore changes the function later
        /// passes use. An unknown name leaves LF null.
        /// </summary>
        private TmFillScrapMarkHelper2d.LabelFunction GetLabelFunction(string functionName)
        {
            TmFillScrapMarkHelper2d.LabelFunction LF = null;
            switch (functionName)
            {
                case "FillHoles":
                    LF = TmFillScrapMarkHelper2d.FuncFillHoles();
                    break;
                case "Scrap":
                    LF = TmFillScrapMarkHelper2d.FuncScrap(MinArea, MaxArea, SelectInRange);
                    break;
                case "MarkRegions":
                    LF = TmFillScrapMarkHelper2d.FuncMarkRegions(SelectMarked);
                    break;
                case "LabelImage":
                    LF = TmFillScrapMarkHelper2d.FuncLabelImage(LabelBackground, LocalLabels);
                    break;
            }
            return LF;
        }
        #endregion Operation
    }
}
