/*
 * Builds a table of two-channel colocalization statistics, computed once for the whole image plane
 * and once for each selection mask drawn on the input. UpdateMetadata resets the channel indices
 * whenever the input or the third processing dimension changes. PreExecuteOverride then collects
 * the masks and channel names and starts a fresh table with its columns.
 * ExecuteImageAccessor3dArray runs the ColocalizationTable2d primitive through Execute2d and calls
 * AppendRows for five quadrant rows after every run. Each run overwrites the shared stats field,
 * so AppendRows must read it before the next run starts. PostExecuteOverride finally opens the
 * table and raises its data-changed event.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.Primitives;
using CyriTix.View;
using Zenlelio.Micro.Processing.Primitives;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// A function that outputs a table with the colocalization statistics table.
    /// </summary>
    [FunctionAttribute("ColocalizationTable", "Outputs a colocalization statistics table")]
    public class ColocalizationTable : MultiDimensionalIPFunction
    {
        #region Fields, Constants
        /// <summary>
        /// Shared choice list behind both IndexHorizontal and IndexVertical.
        /// ColocHelper.SetDefaultIndexMetadata fills it whenever the indices are reset.
        /// </summary>
        private readonly MetadataListItemCollection list;
        /// <summary>
        /// Statistics from the most recent primitive run. Execute2d replaces it on every call, and
        /// AppendRows reads it right after each run, before the next run overwrites it.
        /// </summary>
        private ImageStats stats = new ImageStats(false);
        /// <summary>
        /// Set in PreExecuteOverride from the display setting. Used in the column captions and as
        /// the label of the horizontal quadrant row.
        /// </summary>
        private string horizontalChannelName;
        /// <summary>
        /// Held weakly, so this function does not keep the scatter regions alive. The ScatterRegion
        /// getter returns null once the target is gone.
        /// </summary>
        private WeakReference scatterRegion;
        /// <summary>
        /// Filled in PreExecuteOverride. Each element produces its own block of five rows after the
        /// whole-image rows.
        /// </summary>
        private GraphicElementCollection selectionMasks;
        /// <summary>
        /// Replaced by a new document on every PreExecuteOverride, so rows never carry over between
        /// runs.
        /// </summary>
        private TableDocument tableDocument;
        private string verticalChannelName;
        /// <summary>
        /// Set by OnInputChanged and cleared at the end of UpdateMetadata, which delays the
        /// channel-dimension switch and index reset until metadata is updated.
        /// </summary>
        private bool inputChanged;
        /// <summary>
        /// Last third dimension seen by UpdateMetadata. A change here resets the indices even when
        /// the input stays the same.
        /// </summary>
        private ThirdProcessingDimension lastDim3rd;
        #endregion

        #region Constructors
        /// <summary>
        /// Instantiate a new instance of ColocalizationTable type.
        /// </summary>
        public ColocalizationTable()
        {
            // One input slot, so that index 0 used by the Input property always exists.
            this.InputImages.Add(new ImageDocument());
            this.list = new MetadataListItemCollection();
            // Both index properties share one list, so they offer the same choices.
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexHorizontal", this.list));
            this.Metadata.Add(new ImageProcessingFunctionPropertyMetadata("IndexVertical", this.list));
            // Thresholds accept 1 to 65535 in steps of 1 and default to 1200.
            this.Metadata.Add(new FunctionPropertyMetadata("ThresholdHorizontal", new RangeMetadata(1, 65535, 1), 1200, ShowAllMode.Auto));
            this.Metadata.Add(new FunctionPropertyMetadata("ThresholdVertical", new RangeMetadata(1, 65535, 1), 1200, ShowAllMode.Auto));
            this.Metadata["ThresholdHorizontal"].DefaultValue = 1200;
            this.Metadata["ThresholdVertical"].DefaultValue = 1200;
            this.Metadata["IndexHorizontal"].DefaultValue = 0;
            // The property values match the metadata defaults, so a new instance starts with 1200
            // on both channels.
            this.ThresholdVertical = 1200;
            this.ThresholdHorizontal = 1200;
            // With this on, PostExecuteOverride registers the finished table as an open document.
            this.CreateTableView = true;
            this.UseDirtyHandling = false;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the input value.
        /// </summary>
        [FunctionPropertyAttribute(FunctionPropertyCategories.Parameter)]
        public IImage Input
        {
            // Reads slot 0 of InputImages through GetItemSafe.
            get { return this.InputImages.GetItemSafe(0); }
            set
            {
                // OnInputChanged runs only when SetItemSafe reports true.
                if (this.InputImages.SetItemSafe(0, value))
                {
                    this.OnInputChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a table view will be created on PostExecute.
        /// </summary>
        public bool CreateTableView { get; set; }

        /// <summary>
        /// Gets or sets the index of the channel which is represented by the horizontal axis of the scatter plot.
        /// </summary>
        [FunctionPropertyAttribute]
        public int IndexHorizontal { get; set; }

        /// <summary>
        /// Gets or sets the index of the channel which is represented by the vertical axis of the scatter plot.
        /// </summary>
        [FunctionPropertyAttribute]
        public int IndexVertical { get; set; }

        /// <summary>
        /// Gets or sets the output of this function.
        /// </summary>
        public object Output
        {
            get
            {
                // Lazily creates an empty table, so the getter never returns null.
                if (null == this.tableDocument)
                {
                    this.tableDocument = new TableDocument();
                }

                return this.tableDocument;
            }

            set
            {
                // Values that are not a TableDocument, and the instance already held, are ignored.
                if (value is TableDocument && this.tableDocument != value)
                {
                    this.tableDocument = value as TableDocument;
                }
            }
        }

        /// <summary>
        /// Gets or sets an instance of ScatterRegions.
        /// </summary>
        public ScatterPlot.ScatterRegions ScatterRegion
        {
            get
            {
                // Returns null when nothing was ever assigned or when the referenced regions have
                // been collected.
                if (this.scatterRegion != null)
                {
                    return this.scatterRegion.Target as ScatterPlot.ScatterRegions;
                }

                return null;
            }

            // Every assignment wraps the value in a new weak reference, including null, which
            // makes the getter return null.
            set { this.scatterRegion = new System.WeakReference(value); }
        }

        /// <summary>
        /// Gets or sets the threshold [1, 65535] to be applied on the horizontal channel.
        /// </summary>
        [FunctionPropertyAttribute]
        public int ThresholdHorizontal { get; set; }

        /// <summary>
        /// Gets or sets the threshold [1, 65535] to be applied on the vertical channel.
        /// </summary>
        [FunctionPropertyAttribute]
        public int ThresholdVertical { get; set; }
        #endregion

        #region Public Methods 
        /// <summary>
        /// Updates all parameters based on the current input values.
        /// </summary>
        public override void UpdateMetadata()
        {
            base.UpdateMetadata();
            // Switches to the channel dimension only on the first update after a multichannel
            // input arrives. Later updates leave a user-chosen Dimension3rd alone.
            if (this.inputChanged && this.Input != null && this.Input.Bounds.IsMultiChannel)
            {
                this.Dimension3rd = ThirdProcessingDimension.C; // Set to C after image is loaded
            }

            // Rebuilds the index list and selects the first two entries, 0 and 1, when the
            // dimension changed or new input arrived. Otherwise the user's index choices are kept.
            if (this.lastDim3rd != this.Dimension3rd || this.inputChanged)
            {
                ColocHelper.SetDefaultIndexMetadata(this.Input, this.Dimension3rd, this.Metadata, this.list);
                this.IndexHorizontal = 0;
                this.IndexVertical = 1;
                this.lastDim3rd = this.Dimension3rd; // Remember the last Dimension3rd value
            }

            // Cleared so the next update does not reset the indices again.
            this.inputChanged = false;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Executes pre-execute jobs.
        /// </summary>
        protected override void PreExecuteOverride()
        {
            // Get selection masks
            ImageDocument inputImage = this.Input as ImageDocument;
            // Input must be an ImageDocument here. The masks are read once per run and reused for
            // every plane processed.
            this.selectionMasks = ColocHelper.GetSelectionMask(inputImage);

            // Make clone of display setting in order to get channel names more easily
            DisplaySetting displaySetting = inputImage.Metadata.DisplaySetting.Clone();
            // The indices are used as list positions into the display setting's channels, so they
            // must be valid channel positions at this point.
            this.horizontalChannelName = displaySetting.Channels[this.IndexHorizontal].Name;
            this.verticalChannelName = displaySetting.Channels[this.IndexVertical].Name;

            // Get table document and add columns for table
            this.tableDocument = new TableDocument();
            // The table is created fresh on every run. Its column order must match the positions
            // AppendRows writes to.
            AddColumns(this.tableDocument, this.horizontalChannelName, this.verticalChannelName);

            base.PreExecuteOverride();
            // Runs after the base pre-execution with the same indices and the current processing
            // dimension.
            ColocHelper.CheckIndices(this.IndexHorizontal, this.IndexVertical, this.Input, this.ProcessingDimension, this);
        }

        /// <summary>
        /// Post-executes jobs. 
        /// </summary>
        protected override void PostExecuteOverride()
        {
            // Create result table
            if (this.CreateTableView)
            {
                // Opens the table only when CreateTableView is set. Afterwards the input's events
                // are unfrozen and the table raises DataChanged once, after all rows are in.
                Zenlelio.Micro.OpenDocumentsManager.Instance.AddDocument(this.tableDocument);
            }

            // Unfreeze events
            ((ImageDocument)this.Input).FreezeEvents(false);

            // Update table
            this.tableDocument.RaiseDataChanged();
        }

        /// <summary>
        /// Executes image data on 3D image accessor arrays.
        /// </summary>
        /// <param name="inputImageAccessorArray">An array of input image 3D image accessors.</param>
        /// <param name="outputImageAccessorArray">An array of output image 3D image accessors.</param>
        protected override void ExecuteImageAccessor3dArray(ImageAccessor[] inputImageAccessorArray, ImageAccessor[] outputImageAccessorArray)
        {
            // Don't tile
            this.UseTiling = false;

            // Get 2D accessors for all channels
            ImageAccessorCollection channels = inputImageAccessorArray[0].Split2d();
            // SizeX and SizeY size the mask image, and the start and size values limit each region
            // rectangle.
            SubsetBounds bounds = inputImageAccessorArray[0].Bounds;
            // Null when the image has no scaling. AppendRows then uses 1 µm per pixel.
            Zenlelio.Micro.Document.Scaling scaling = inputImageAccessorArray[0].Metadata.HasScaling ? inputImageAccessorArray[0].Metadata.Scaling : null;

            // Clip indices and ensure reduction is deactivated
            int indexHorizontal = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(this.IndexHorizontal, channels.Count - 1, 0);
            // Clamps both indices into 0..Count-1 of the planes. For example, with three planes an
            // index of 5 becomes 2.
            int indexVertical = Zenlelio.Micro.Processing.Numerics.IpMath.Clip(this.IndexVertical, channels.Count - 1, 0);
            ImageDimension dim = this.ProcessingDimension;
            // Forced to Image2d while the planes are processed, and restored to the saved value at
            // the end of the method.
            this.ProcessingDimension = ImageDimension.Image2d;

            // Get 2D accessors for horizontal and vertical channel
            try
            {
                // Uses the first sub-block of each channel as a proxy. Any exception in the try
                // block, including one thrown inside Execute2d, sends the same two channels
                // through the accessor overload instead.
                Image2d hori = Image2d.CreateProxy(channels[indexHorizontal].GetSubBlocks()[0]);
                Image2d vert = Image2d.CreateProxy(channels[indexVertical].GetSubBlocks()[0]);

                // Invoke overload with Image2d array degree
                this.Execute2d(new[] { hori, vert }, null, null);
            }
            catch
            {
                ImageAccessor[] accessorArray = new[] 
                { 
                    channels[indexHorizontal], channels[indexVertical] 
                };

                // Invoke overload with Image2d accessor array degree
                this.ExecuteImageAccessor2dArray(accessorArray, null);
            }
            finally
            {
                // Enable swap
                channels[indexHorizontal].EnableSwap(true);
                // Both channel accessors get swap re-enabled whichever path ran and whether or not
                // it failed.
                channels[indexVertical].EnableSwap(true);
            }

            // Localized label for the whole-image rows.
            string entireImageString = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_EntireImage", "EntireImage");
            // Writes the five whole-image rows from the stats just computed. This has to happen
            // before the mask loop, because each mask run replaces this.stats.
            AppendRows(this.tableDocument, this.stats, this.horizontalChannelName, this.verticalChannelName, entireImageString, inputImageAccessorArray[0], scaling);

            // Calculate colocalizations in selection masks
            if (this.selectionMasks != null && this.selectionMasks.Count > 0)
            {
                // Each mask is measured alone: a one-element collection is built so that only this
                // mask shapes the mask image.
                foreach (GraphicElement selectionMask in this.selectionMasks)
                {
                    // Only calculate colocalization for current selection mask
                    GraphicElementCollection masks = new GraphicElementCollection();
                    masks.Add(selectionMask);

                    // A Gray8 image the size of the input plane, disposed after this mask's run.
                    using (CyriTix.ImageDocument temp = new CyriTix.ImageDocument(CyriTix.PixelType.Gray8, new CyriTix.SubsetBounds(bounds.SizeX, bounds.SizeY)))
                    {
                        using (CyriTix.ImageAccessor mask2d = temp.CreateAccessor())
                        {
                            // The mask image starts fully at 255 before ColocHelper.MaskRegions is
                            // applied with just this mask.
                            mask2d.Fill(255);
                            using (CyriTix.ImageAccessor tempMask = ColocHelper.MaskRegions(mask2d, masks))
                            {
                                // The rectangle is the mask's bounds widened: left and top move
                                // back by 1.5 and are floored at 0, width and height grow by 5.5,
                                // and all values are truncated to integers. For example, Left
                                // 10.2, Top 3, Width 20 and Height 8 give X 8, Y 1, width 25 and
                                // height 13.
                                System.Windows.Int32Rect oRect = new System.Windows.Int32Rect((int)System.Math.Max(0, (double)(selectionMask.Bounds.Left - 1.5)), (int)System.Math.Max(0, (double)(selectionMask.Bounds.Top - 1.5)), (int)(selectionMask.Bounds.Width + 5.5), (int)(selectionMask.Bounds.Height + 5.5));
                                // Clipped to the plane's bounds so the copies below stay inside
                                // the image.
                                oRect = oRect.Intersect(new System.Windows.Int32Rect(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY));

                                // Create subsets with ROI oRect
                                using (ImageAccessor roiChannelType0 = channels[indexHorizontal].CreateCopy(oRect)) 
                                using (ImageAccessor roiChannelType1 = channels[indexVertical].CreateCopy(oRect)) 
                                using (ImageAccessor roiTempMask = tempMask.CreateCopy(oRect)) 
                                {
                                    // All three copies share one rectangle, so channel pixels and
                                    // mask pixels line up. The third input is the mask for the
                                    // primitive.
                                    try
                                    {
                                        // Invoke Execute2d with regions
                                        Image2d hori = Image2d.CreateProxy(roiChannelType0.GetSubBlocks()[0]);
                                        Image2d vert = Image2d.CreateProxy(roiChannelType1.GetSubBlocks()[0]);
                                        Image2d mask = Image2d.CreateProxy(roiTempMask.GetSubBlocks()[0]);

                                        // Invoke protected Execute2d method
                                        this.Execute2d(new[] { hori, vert, mask }, null, null);
                                    }
                                    catch
                                    {
                                        // Fallback with the same three region copies when the
                                        // proxy path throws.
                                        ImageAccessor[] accessorArray = new[] 
                                        { 
                                            roiChannelType0, roiChannelType1, roiTempMask 
                                        };

                                        this.ExecuteImageAccessor2dArray(accessorArray, null);
                                    }
                                }
                            }
                        }
                    }

                    // Runs after the copies are disposed and reads the stats of this mask's run.
                    // The region label is DisplayId, a space, then Name; for example, DisplayId 3
                    // and Name Nucleus give "3 Nucleus".
                    AppendRows(this.tableDocument, this.stats, this.horizontalChannelName, this.verticalChannelName, selectionMask.DisplayId + " " + selectionMask.Name, inputImageAccessorArray[0], scaling);
                } // loop over all selection masks
            }

            // Restores the processing dimension saved before the planes were processed.
            this.ProcessingDimension = dim;
        }

        /// <summary>
        /// Implements the core 2d processing calculation.
        /// </summary>
        /// <param name="inputs2d">Input two-dimensional images.</param>
        /// <param name="outputs2d">Output two-dimensional images.</param>
        /// <param name="tileContext">Defines the current tile. NULL if executed per slice.</param>
        protected override void Execute2d(Image2d[] inputs2d, Image2d[] outputs2d, TileContext tileContext)
        {
            // Gets a new primitive on every call, carrying the current indices and thresholds.
            var primitive = (ColocalizationTable2d)this.GetPrimitive();

            // Assign the ScatterRegion parameter to the primitive before Execute is called.
            primitive.ScatterRegions = this.ScatterRegion != null ? this.ScatterRegion.ShallowClone() : null;

            // The primitive receives a clone of the scatter regions (or null) and the current
            // execute site before it runs.
            primitive.ExecuteSite = this.ExecuteSite;  // Share the current site
            // The input order is horizontal channel, vertical channel, then an optional mask.
            primitive.Execute(inputs2d, outputs2d);
            // Stored for AppendRows. Only the latest run's result is kept.
            this.stats = primitive.Stats;
            // Cleared after the run so the primitive no longer holds the site or the regions.
            primitive.ExecuteSite = null;
            primitive.ScatterRegions = null;
        }

        /// <summary>
        /// Gets an instance of the current primitive.
        /// </summary>
        /// <returns>An instance of the current primitive.</returns>
        protected override ImageProcessingPrimitive GetPrimitive()
        {
            // Copies the four parameters unchanged. The index properties are not clipped here.
            return new ColocalizationTable2d { IndexHorizontal = this.IndexHorizontal, IndexVertical = this.IndexVertical, ThresholdHorizontal = this.ThresholdHorizontal, ThresholdVertical = this.ThresholdVertical };
        }

        /// <summary>
        /// Callback handler of the Input property.
        /// </summary>
        protected virtual void OnInputChanged()
        {
            // IsMultiChannel-behaviour relates on the input image,
            // but since it can't be set from there, it has to be
            // handled through an internal field in order to postpone it to
            // the UpdateMetadata method.
            if (this.Input != null)
            {
                // Only a non-null input raises the flag. Assigning null leaves both the flag and
                // the metadata as they were.
                this.inputChanged = true;
                this.UpdateMetadata();
            }
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Creates columns for a given table.
        /// </summary>
        /// <param name="tableDocument">(Empty) TableDocument.</param>
        /// <param name="nameH">Horizontal channel name.</param>
        /// <param name="nameV">Vertical channel name.</param>
        private static void AddColumns(TableDocument tableDocument, string nameH, string nameV)
        {
            // Columns are added to the given table directly.
            DataColumnCollection columns = tableDocument.Columns;

            string region = Zenlelio.Micro.Localizer.Instance.GetString("FunctionProperty_Region", "Region");
            string scatterQuadrant = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_ScatterQuadrant", "Scatter Quadrant");
            string nrOfPixels = Zenlelio.Micro.Localizer.Instance.GetString("FunctionProperty_NPixels", "Nr. of Pixels");
            string area = Zenlelio.Micro.Localizer.Instance.GetString("FunctionProperty_Area", "Area ") + "(" + Convert.ToChar(181) + "m" + Convert.ToChar(178) + ")"; // µm²
            string relativeArea = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_RelativeArea", "Relative Area (%)");
            string pearson = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_Pearson", "Pearson");
            string manders = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_Manders", "Manders");
            // Per-channel captions are built by appending the channel name straight after the
            // localized text. For example, a horizontal channel named Red gives ": Coloc Coeff
            // 1:Red".
            string colocCoeff1 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_ColocCoeff1", ": Coloc Coeff 1:");
            string colocCoeff2 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_ColocCoeff2", ": Coloc Coeff 2:");
            string wColocCoeff1 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_WColocCoeff1", ": W Coloc Coeff 1:");
            string wColocCoeff2 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_WColocCoeff2", ": W Coloc Coeff 2");
            string meanIntensity1 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_MeanIntensity1", ": Mean Intensity 1:");
            string meanIntensity2 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_MeanIntensity2", ": Mean Intensity 2:");
            string stdDev1 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_StdDev1", ": Std Dev 1:");
            string stdDev2 = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_StdDev2", ": Std Dev 2:");
            string indexZ = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_IndexZ", "Index Z");
            string indexT = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_IndexT", "Index T");
            string aquTimeString = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_AcquisitionTime", "Acquisition Time");
            string focusPositionString = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_FocusPosition", "Focus Position");

            // Create table
            if (columns.Count == 0)
            {
                // Columns are added only to a table that has none, so calling this again leaves
                // names and captions unchanged. AppendRows fills rows by position, so this order
                // fixes columns 0 to 18.
                columns.Add("Region");
                columns.Add("ScatterQuadrant");
                columns.Add("NPixels");
                columns.Add("Area");
                columns.Add("RelativeArea");
                columns.Add("Pearson");
                columns.Add("Manders");
                columns.Add("ColocCoeff1");
                columns.Add("ColocCoeff2");
                columns.Add("WColocCoeff1");
                columns.Add("WColocCoeff2");
                columns.Add("MeanIntensity1");
                columns.Add("MeanIntensity2");
                columns.Add("StdDev1");
                columns.Add("StdDev2");
                columns.Add("IndexZ");
                columns.Add("IndexT");
                columns.Add("AcquisitionTime");
                columns.Add("FocusPosition");

                // Internal column names stay fixed, while captions come from the localizer.
                columns["Region"].Caption = region;
                columns["ScatterQuadrant"].Caption = scatterQuadrant;
                columns["NPixels"].Caption = nrOfPixels;
                columns["Area"].Caption = area;
                columns["RelativeArea"].Caption = relativeArea;
                columns["Pearson"].Caption = pearson;
                columns["Manders"].Caption = manders;
                columns["ColocCoeff1"].Caption = colocCoeff1 + nameH;
                columns["ColocCoeff2"].Caption = colocCoeff2 + nameV;
                columns["WColocCoeff1"].Caption = wColocCoeff1 + nameH;
                columns["WColocCoeff2"].Caption = wColocCoeff2 + nameV;
                columns["MeanIntensity1"].Caption = meanIntensity1 + nameH;
                columns["MeanIntensity2"].Caption = meanIntensity2 + nameV;
                columns["StdDev1"].Caption = stdDev1 + nameH;
                columns["StdDev2"].Caption = stdDev2 + nameV;
                columns["IndexZ"].Caption = indexZ;
                columns["IndexT"].Caption = indexT;
                columns["AcquisitionTime"].Caption = aquTimeString;
                columns["FocusPosition"].Caption = focusPositionString;
            }
        }

        /// <summary>
        /// Appends a row to the given table.
        /// </summary>
        /// <param name="mainTable">Target TableDocument.</param>
        /// <param name="stats">Calculated statistics instance.</param>
        /// <param name="nameH">Horizontal channel name.</param>
        /// <param name="nameV">Vertical channel name.</param>
        /// <param name="regionName">Current region name.</param>
        /// <param name="inputImageAccessor">Input image.</param>
        /// <param name="scaling">Scaling.</param>
        private static void AppendRows(TableDocument mainTable, ImageStats stats, string nameH, string nameV, string regionName, ImageAccessor inputImageAccessor, Zenlelio.Micro.Document.Scaling scaling)
        {
            double percentageArea;
            // Area[4] is the reference total, and percentageArea is 100 divided by it. For
            // example, a total of 400 pixels and a quadrant of 100 give a relative area of 25. A
            // zero total makes every relative area 0.
            if (stats.Area[4] != 0)
            {
                percentageArea = 100D / stats.Area[4];
            }
            else
            {
                percentageArea = 0;
            }

            // With no usable scaling, the Area column equals the pixel count.
            double unitX = 1, unitY = 1; // Default scaling: 1µm / 1px 
            if (scaling != null)
            {
                Zenlelio.Micro.DistanceUnitItem or = scaling["X"] as Zenlelio.Micro.DistanceUnitItem;
                Zenlelio.Micro.DistanceUnitItem oy = scaling["Y"] as Zenlelio.Micro.DistanceUnitItem;
                // Both axes must supply a distance unit; otherwise both factors stay 1.
                if (or != null && oy != null)
                {
                    // A pixel covers unitX times unitY square micrometers. For example, 0.5 µm on
                    // each axis turns 100 pixels into 25 µm².
                    unitX = or.TotalMicrometers;
                    unitY = oy.TotalMicrometers;
                }
            }

            string colocalizationString = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_Colocalization", "Colocalization");
            string backgroundString = Zenlelio.Micro.Localizer.Instance.GetString("ColocalizationTable_Background", "Background");
            string globalString = Zenlelio.Micro.Localizer.Instance.GetString("FunctionProperty_Global", "Global");

            // One row per quadrant. i indexes the stats arrays and is also compared with the
            // PlotRegion values to pick the row's label and columns.
            for (byte i = 0; i < 5; i++)
            {
                // The row is sized to the table's column count and expects the 19 columns created
                // by AddColumns. Columns left unset stay null.
                object[] resultRow = new object[mainTable.ColumnCount];
                resultRow[0] = regionName;
                // Area[i] holds the quadrant's pixel count, rounded to five decimals like every
                // computed value.
                resultRow[2] = System.Math.Round(stats.Area[i], 5);
                resultRow[3] = System.Math.Round(stats.Area[i] * unitX * unitY, 5);
                resultRow[4] = System.Math.Round(stats.Area[i] * percentageArea, 5);

                double numerator;
                switch (i)
                {
                    // Coefficient 1 is Area[2] divided by (Area[0] + Area[2]), and coefficient 2
                    // is Area[2] divided by (Area[1] + Area[2]). For example, Area[0] 30 and
                    // Area[2] 70 give 0.7. The weighted pair uses the gray-value sums the same
                    // way. A zero sum yields 0.
                    case (byte)ScatterPlot.PlotRegion.Colocalization:
                        resultRow[1] = colocalizationString;
                        resultRow[5] = System.Math.Round(stats.PearsonCoefficient[0], 5);
                        resultRow[6] = System.Math.Round(stats.Overlap[0], 5);
                        numerator = stats.Area[0] + stats.Area[2];
                        resultRow[7] = numerator != 0 ? System.Math.Round(stats.Area[2] / numerator, 5) : 0;
                        numerator = stats.Area[1] + stats.Area[2];
                        resultRow[8] = numerator != 0 ? System.Math.Round(stats.Area[2] / numerator, 5) : 0;
                        numerator = stats.SumGrayHorizontal[2] + stats.SumGrayHorizontal[0];
                        resultRow[9] = numerator != 0 ? System.Math.Round(stats.SumGrayHorizontal[2] / numerator, 5) : 0;
                        numerator = stats.SumGrayVertical[2] + stats.SumGrayVertical[1];
                        resultRow[10] = numerator != 0 ? System.Math.Round(stats.SumGrayVertical[2] / numerator, 5) : 0;
                        break;

                    // The global row takes entry 1 of the Pearson and overlap arrays, and its four
                    // coefficients are always 1.
                    case (byte)ScatterPlot.PlotRegion.Global:
                        resultRow[1] = globalString;
                        resultRow[5] = System.Math.Round(stats.PearsonCoefficient[1], 5);
                        resultRow[6] = System.Math.Round(stats.Overlap[1], 5);
                        resultRow[7] = 1;
                        resultRow[8] = 1;
                        resultRow[9] = 1;
                        resultRow[10] = 1;
                        break;

                    // The remaining quadrants get a name label and "--" in columns 5 to 10.
                    default:
                        switch (i)
                        {
                            case (byte)ScatterPlot.PlotRegion.Horizontal:
                                resultRow[1] = nameH;
                                break;

                            case (byte)ScatterPlot.PlotRegion.Vertical:
                                resultRow[1] = nameV;
                                break;

                            case (byte)ScatterPlot.PlotRegion.Background:
                                resultRow[1] = backgroundString;
                                break;
                        }

                        resultRow[5] = "--";
                        resultRow[6] = "--";
                        resultRow[7] = "--";
                        resultRow[8] = "--";
                        resultRow[9] = "--";
                        resultRow[10] = "--";
                        break;
                }

                double meanIntensityNomin = 0, meanIntensityDenom = 0, stdDevNomin = 0, stdDevDenom = 0;

                // Mean is sum divided by count. Standard deviation is sqrt((sum of squares − mean
                // × sum) / (count − 1)). For example, values 2 and 4 give sum 6, squares 20, mean
                // 3 and sqrt(2/1) ≈ 1.414. An empty quadrant keeps all four values at 0.
                if (stats.Area[i] != 0)
                {
                    meanIntensityNomin = stats.SumGrayHorizontal[i] / stats.Area[i];
                    meanIntensityDenom = stats.SumGrayVertical[i] / stats.Area[i];
                    stdDevNomin = stats.Area[i] > 1 ? System.Math.Sqrt((stats.SumGraySquareHorizontal[i] - meanIntensityNomin * stats.SumGrayHorizontal[i]) / (stats.Area[i] - 1)) : 0;
                    stdDevDenom = stats.Area[i] > 1 ? System.Math.Sqrt((stats.SumGraySquareVertical[i] - meanIntensityDenom * stats.SumGrayVertical[i]) / (stats.Area[i] - 1)) : 0;
                }

                resultRow[11] = System.Math.Round(meanIntensityNomin, 5);
                resultRow[12] = System.Math.Round(meanIntensityDenom, 5);
                resultRow[13] = System.Math.Round(stdDevNomin, 5);
                resultRow[14] = System.Math.Round(stdDevDenom, 5);
                // Z and T are reported one-based, so StartZ 0 appears as 1.
                resultRow[15] = inputImageAccessor.Bounds.StartZ + 1;
                resultRow[16] = inputImageAccessor.Bounds.StartT + 1;
                CyriTix.ImageSubBlockCollection subBlocks = inputImageAccessor.GetSubBlocks();
                // Acquisition time and focus come from the first sub-block only. With no
                // sub-blocks, columns 17 and 18 stay null.
                if (subBlocks.Count > 0)
                {
                    CyriTix.ImageSubBlock subBlock = subBlocks[0];
                    subBlock.BeginImageMetadataAccess();
                    // Invariant culture keeps the time text independent of the user's locale.
                    resultRow[17] = subBlock.Metadata.AcquisitionTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    resultRow[18] = System.Math.Round(subBlock.Metadata.FocusPosition, 5);
                }

                // Rows are added without a change notification. PostExecuteOverride raises
                // DataChanged once after all regions are written.
                mainTable.AccessDataView.AddDataRow(resultRow);
            }
        }
        #endregion
    }
}
