/*
 * Exports an image document to OME-TIFF through the compound still-image writer found at
 * construction. ExecuteCore builds the exporter options from OmeTiffExportSettings with a fixed C,
 * T, Z dimension order. It resolves the base file name from the batch naming or configured naming,
 * falling back to the document name, and sets the BigTIFF flag on the writer's own options.
 * DoOMEExportOperation then either exports once, or reruns the same exporter once per selected
 * view or scene. Each rerun rewrites the name suffix and the subset string, and the loop stops at
 * the first aborted run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zenlelio.Micro;
using CyriTix;
using Zenlelio.Micro.Reflection;
using Zenlelio.Micro.Interfaces;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing.BatchProcessing;


namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Parameter merging compares incoming names against Key rather than a constant.
    /// </summary>
    [Function("OmeTiffExport", "Exports a document to an OME-TIFF file.")]
    public sealed class OmeTiffExport : ExportFunctionBase2, IBatchableFunction, IXPersistable
    {
        #region members
        /// <summary>
        /// The single settings instance, created in the constructor, read by ExecuteCore and
        /// written by merging and loading.
        /// </summary>
        OmeTiffExportSettings fileExportSettings;
        /// <summary>
        /// Class id of the first compound still-image writer in factory order, fixed at
        /// construction; every export creates its writer from it.
        /// </summary>
        Guid clsidOMETiffWriter;
        #endregion

        public OmeTiffExport()
        {
            fileExportSettings = new OmeTiffExportSettings();
            // Channels are chosen through the subset definition, which matches the subset string
            // kept by MergeAndApplyParameters.
            fileExportSettings.MCChannelSelectionMode = MultichannelChannelSelectionMode.SubsetDefinition;

            InitializeOMETiffWriterClsid();
            UseDirtyHandling = false; // must be false, otherwise we create permanent dependency on movie format options on the UI side - which we must NOT create !!!
        }

        #region exposed methods and properties
        [FunctionProperty]
        public OmeTiffExportSettings OmeTiffExportSettings { get { return fileExportSettings; } }

        #region IBatchableFunction Members
        /// <summary>
        /// A non-null context points DestinationFolder at the batch's current output path; null
        /// leaves the folder as it was.
        /// </summary>
        public IBatchInfoBlock BatchContext
        {
            get { return BatchContextCore; }
            set
            {
                BatchContextCore = value;
                if (BatchContextCore != null)
                    OmeTiffExportSettings.DestinationFolder = BatchContext.CurrentOutputPath;
            }
        }
        #endregion


        /// <summary>
        /// Function asks for pixeltype 
        /// </summary>
        /// <param name="pixelType">the pixeltype in question</param>
        /// <remarks>Would be cool to ask for CLSID as well. However, the nCam has a bit word width problem.
        /// It popped up at other places. As it is not popular now, we accept a small mismatch for now
        /// and do not ask for the writer. However, later it may turn out that we need it.</remarks>
        public override bool SupportsInputPixelType(PixelType pixelType)
        {
            return true; // writers manage pixeltypes, there is a conversion implicit, so this is generally supported
        }

        /// <summary>
        /// Throws the wrong-number-of-inputs exception when the input is not an ImageDocument;
        /// otherwise it configures one exporter and hands it to DoOMEExportOperation.
        /// </summary>
        protected override void ExecuteCore() //throws ProcessingFunctionException
        {
            ImageDocument imgDoc = Input as ImageDocument;

            if (imgDoc == null)
                throw ProcessingExceptionHelper.WrongNumberOfInputs(typeof(OmeTiffExport).Name, 0, 1);

            ImageExporterOptions options = new ImageExporterOptions();
            options.SetFromExportSettings(OmeTiffExportSettings);
            // Overwrites whatever dimension order SetFromExportSettings produced, so OME export
            // always uses C, T, Z.
            options.DimensionSequenceOrder = new List<ImageDimension>() 
                                                    { ImageDimension.C, 
                                                      ImageDimension.T, 
                                                      ImageDimension.Z };

            string namingToUse;
            if (IsOperatingInBatchContext && BatchContext != null && BatchContext.IndexedNameGenerator != null)
                namingToUse = GetPrefixFromNaming(imgDoc, BatchContext.IndexedNameGenerator);
            else
                namingToUse = options.NamingOptions.NamingFormat;

            ImageExporterNamingSettings naming = new ImageExporterNamingSettings();

            string prefix = namingToUse;
            // Falls back to the document name minus its last extension; the test i > 0 keeps a
            // name with a leading dot whole.
            if (string.IsNullOrEmpty(prefix))
            {
                prefix = imgDoc.Name;
                int i = prefix.LastIndexOf('.');
                if (i > 0)
                    prefix = prefix.Substring(0, i);
            }
            naming.NamingFormat = prefix;
            options.NamingOptions = naming;

            ImageExporter imgExporter = new ImageExporter();
            // Doc is whatever WrapMultiBlockDocumentIfNecessary returns, and its Bounds and
            // Metadata are what the view and scene loops later read.
            imgExporter.Doc = WrapMultiBlockDocumentIfNecessary(imgDoc);
            imgExporter.Options = options;
            imgExporter.ImageWriter = ExportImageWriterFactory.Instance.CreateImageWriter(clsidOMETiffWriter);
            // The writer's own options object is the base, and only UseBIGTiffFormat is overridden
            // from the settings; the as-cast expects the OME-TIFF option type.
            ExportImageWriterOptionsOMETIFF opts = imgExporter.ImageWriter.GetOptions() as ExportImageWriterOptionsOMETIFF;
            opts.UseBIGTiffFormat = OmeTiffExportSettings.UseBIGTiffFormat;
            imgExporter.Options.ImgWriterOptions = opts;

            imgExporter.ExportEvents = new ExportProgressAdapter(ExecuteSite);

            DoOMEExportOperation(imgExporter);
        }

        /// <summary>
        /// Returns the Z size recorded for view v, or -1 when there is no V metadata, no views, no
        /// entry for v, or no Z size. The caller only builds a Z range from a positive result.
        /// </summary>
        private static int GetZInfo(DimensionsVMetadata vDimensionMetadata, int v)
        {
            if (vDimensionMetadata == null || !vDimensionMetadata.HasViews) return -1;

            DimensionVViewMetadata zMetadata = vDimensionMetadata.Views.Find(v);
            if (zMetadata != null && zMetadata.HasSizeZ)
            {
                return zMetadata.SizeZ;
            }

            return -1;
        }

        /// <summary>
        /// Appends a one-based suffix to a zero-based index: prefix 'cells' with s = 0 gives
        /// 'cells_s1', and s = 2 gives 'cells_s3'. Used for both views and scenes.
        /// </summary>
        private static string AdjustName(string filename, int s)
        {
            StringBuilder sb = new StringBuilder(filename);
            sb.AppendFormat("_s{0}", s + 1);
            return sb.ToString();
        }

        /// <summary>
        /// Uses the per-view loop when V is valid and larger than 1. Otherwise the per-scene loop
        /// runs when S is valid or SizeS exceeds 1, and a single export runs in every other case.
        /// </summary>
        private void DoOMEExportOperation(ImageExporter exporter)
        {
            if (exporter.Doc.Bounds.ValidV && exporter.Doc.Bounds.SizeV > 1)
            {
                DoExportOperationMultiV(exporter);
            }
            else
            {
                if (exporter.Doc.Bounds.ValidS || exporter.Doc.Bounds.SizeS > 1)
                {
                    DoExportOperationMultiS(exporter);
                }
                else
                {
                    DoExportOperation(exporter);
                }
            }
        }

        /// <summary>
        /// Writes one file per view index accepted by the subset. For each view, all V and Z
        /// entries are replaced by that single view. Then the user's original Z range is added if
        /// there was one, and a 0..SizeZ-1 range is added if the view metadata has a Z size.
        /// Naming, range mode and subset string on the shared exporter options are overwritten on
        /// every pass and are not restored.
        /// </summary>
        private void DoExportOperationMultiV(ImageExporter exporter)
        {
            string prefix = exporter.Options.NamingOptions.NamingFormat;
            SubsetInfo info = new SubsetInfo();

            if (exporter.Options.ImageRangeSelectionMode == ImageExporterOptions.RangeSelectionMode.SubsetInfoString)
            {
                // Parsed only in subset-string range mode; otherwise info stays as newly
                // constructed.
                info.ParseSubsetString(exporter.Options.SubsetInfoString, IndexingMode.OneBased);
            }

            DimensionsVMetadata vDimensionMetadata = null;

            if (exporter.Doc.Metadata.HasInformation && 
                exporter.Doc.Metadata.Information.HasImage && 
                exporter.Doc.Metadata.Information.Image.HasDimensions && 
                exporter.Doc.Metadata.Information.Image.Dimensions.HasV)
            {
                vDimensionMetadata = exporter.Doc.Metadata.Information.Image.Dimensions.V;
            }
            List<SubsetInfo.DimensionSubset> dimSubsets = new List<SubsetInfo.DimensionSubset>(info.DimensionSubsets);
            
            // finding the current z range
            int z = dimSubsets.FindIndex(dimSubset => dimSubset.Dimension == ImageDimension.Z);
            SubsetInfo.DimensionSubset? zSubset = null;
            if (z >= 0)
            {
                zSubset = dimSubsets[z];
            }

            for (int v = exporter.Doc.Bounds.StartV, m = v + exporter.Doc.Bounds.SizeV; v < m; v++)
            {
                if (info.IsIndexValid(ImageDimension.V, v))
                {
                    // extend the file name with the index suffix
                    ImageExporterNamingSettings naming = exporter.Options.NamingOptions;
                    naming.NamingFormat = AdjustName(prefix, v);
                    exporter.Options.NamingOptions = naming; 

                    // removing the old v range
                    dimSubsets.RemoveAll(dimSubset => dimSubset.Dimension == ImageDimension.V || dimSubset.Dimension == ImageDimension.Z);

                    // putting the the current z range -if any-
                    if (zSubset != null)
                    {
                        dimSubsets.Add((SubsetInfo.DimensionSubset)zSubset);
                    }

                    // putting the new v range
                    dimSubsets.Add(new SubsetInfo.DimensionSubset(ImageDimension.V, new SubsetInfo.DimensionIndexSubset(v)));
                    int zZiseForIndexV = GetZInfo(vDimensionMetadata, v);
                    if (zZiseForIndexV > 0)
                    {
                        // Example: a view whose metadata gives SizeZ 5 gets the zero-based range
                        // '0-4'.
                        string rangeStr = String.Format("0-{0}", zZiseForIndexV - 1);
                        dimSubsets.Add(new SubsetInfo.DimensionSubset(ImageDimension.Z, SubsetInfo.DimensionIndexSubset.Parse(rangeStr, IndexingMode.ZeroBased)));
                    }

                    exporter.Options.ImageRangeSelectionMode = ImageExporterOptions.RangeSelectionMode.SubsetInfoString;
                    // The rebuilt subset string replaces the one used for the previous view.
                    exporter.Options.SubsetInfoString = new SubsetInfo(dimSubsets).SubsetString;
                    bool wasAborted;
                    DoExportOperation(exporter, out wasAborted);

                    // An aborted export ends the whole loop; earlier exports are not undone here.
                    if (wasAborted)
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the same per-index scheme as the view loop, but for scenes. Only the S entry is
        /// replaced, so the user's other dimension ranges, Z included, pass unchanged to every
        /// scene's export.
        /// </summary>
        private void DoExportOperationMultiS(ImageExporter exporter)
        {
            string prefix = exporter.Options.NamingOptions.NamingFormat;
            SubsetInfo info = new SubsetInfo();

            if (exporter.Options.ImageRangeSelectionMode == ImageExporterOptions.RangeSelectionMode.SubsetInfoString)
            {
                info.ParseSubsetString(exporter.Options.SubsetInfoString, IndexingMode.OneBased);
            }

            List<SubsetInfo.DimensionSubset> dimSubsets = new List<SubsetInfo.DimensionSubset>(info.DimensionSubsets);

            // Example: StartS 0 and SizeS 3 visit scenes 0, 1 and 2; each one the subset accepts
            // is written with the suffix _s1, _s2 or _s3.
            for (int s = exporter.Doc.Bounds.StartS, m = s + exporter.Doc.Bounds.SizeS; s < m; s++)
            {
                if (info.IsIndexValid(ImageDimension.S, s))
                {
                    // WPF-550: extend the file name with the index suffix
                    ImageExporterNamingSettings naming = exporter.Options.NamingOptions;
                    naming.NamingFormat = AdjustName(prefix, s);
                    exporter.Options.NamingOptions = naming;

                    // removing the old s range
                    dimSubsets.RemoveAll(dimSubset => dimSubset.Dimension == ImageDimension.S);

                    // putting the new s range
                    dimSubsets.Add(new SubsetInfo.DimensionSubset(ImageDimension.S, new SubsetInfo.DimensionIndexSubset(s)));

                    exporter.Options.ImageRangeSelectionMode = ImageExporterOptions.RangeSelectionMode.SubsetInfoString;
                    exporter.Options.SubsetInfoString = new SubsetInfo(dimSubsets).SubsetString;
                    bool wasAborted;
                    DoExportOperation(exporter, out wasAborted);

                    if (wasAborted)
                        break;
                }
            }
        }

        /// <summary>
        /// Takes the first writer in the compound still-image category in factory order; no other
        /// property of the writer is checked.
        /// </summary>
        void InitializeOMETiffWriterClsid()
        {
            List<ExportImageWriterFactory.ExportImageWriterClassInfo> cis = ExportImageWriterFactory.Instance.GetImageWriters();

            // hope yours is the only one in compound category..
            clsidOMETiffWriter = cis.Where(clsinfo => clsinfo.Category == ExportImageWriterFactory.ImageWriterCategory.CompoundStillImage)
                        .FirstOrDefault().Clsid;
        }
        #endregion

        #region IBatchableFunction Members

        public IConsistencyInfo ConsistencyInfo { get; set; }

        public IConsistencyInfo CheckConsistency()
        {
            return new ConsistencyInfoGeneral();
        }

        /// <summary>
        /// Rejects parameters whose function-name attribute is empty or differs ordinally from Key.
        /// Otherwise it copies zoom, multichannel, processing, pan and BigTIFF settings plus the
        /// subset into the live settings; other fields, DestinationFolder among them, keep their
        /// values.
        /// </summary>
        public bool MergeAndApplyParameters(IXStorage parameters)
        {
            string funcName = parameters.GetAttributeValue(FunctionNameXmlAttributeName, string.Empty);

            if (string.IsNullOrEmpty(funcName) || string.Compare(this.Key, funcName, StringComparison.Ordinal) != 0)
                return false;

            OmeTiffExportSettings newParams = new OmeTiffExportSettings();

            newParams.LoadFromXml(parameters);

            fileExportSettings.Zoom = newParams.Zoom;
            fileExportSettings.MultiChannelMode = newParams.MultiChannelMode;
            fileExportSettings.ProcessingMode = newParams.ProcessingMode;
            fileExportSettings.Pan_Option = newParams.Pan_Option;
            fileExportSettings.UseBIGTiffFormat = newParams.UseBIGTiffFormat;

            // The subset is reconciled with the current input and stored zero-based, or cleared
            // when that gives nothing.
            SubsetInfo info = CoalesceSubSetDefinition(Input as ImageDocument, newParams.SubsetString);

            if (info != null)
                fileExportSettings.SubsetString = info.GetStringRepresentation(IndexingMode.ZeroBased);
            else
                fileExportSettings.SubsetString = string.Empty;

            fileExportSettings.SubSetSelection = newParams.SubSetSelection;

            return true;
        }

        #endregion

        #region IXPersistable Members
        /// <summary>
        /// Loads straight into the shared settings object that ExecuteCore reads.
        /// </summary>
        protected override void LoadFromXmlCore(IXStorage st)
        {
            OmeTiffExportSettings.LoadFromXml(st);
        }

        /// <summary>
        /// Saves the same settings object that loading and merging update.
        /// </summary>
        protected override void SaveToXmlCore(IXStorage st)
        {
            OmeTiffExportSettings.SaveToXml(st);
        }
        #endregion
    }
}
