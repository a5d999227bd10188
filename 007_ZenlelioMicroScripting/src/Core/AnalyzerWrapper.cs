/*
 * Passes script calls from the ZenImage, ZenImageAnalysisSetting and ZenTable wrappers to the
 * analyzer, persister and table-creation services, unwrapping each argument through its Core
 * property. The segment, measure and analyze calls finish by asking the interactive scripting
 * provider to activate the analysis view. The table methods copy a list of ZenTable into a
 * TableDocumentCollection, let the analyzer fill it, then rebuild the same list from the result.
 * The two wizard entry points share three instance fields and one ManualResetEvent. Each clones
 * the setting, subscribes a close handler, shows the wizard, and pumps dispatcher events until
 * that handler sets the event, so each call overwrites the wizard state a previous call stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Input;

using System.Runtime.InteropServices;

using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Analyzing.Processing;
using Zenlelio.Micro.Analyzing.Regions;
using Zenlelio.Micro.Application;
using Zenlelio.Micro.Application.Wizards;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using CyriTix;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Scripting.Enumerations;
using Zenlelio.Micro.Utilities;
using DocumentContainerArea = Zenlelio.Micro.Application.DocumentContainerArea;

namespace Zenlelio.Micro.Scripting.Core
{
    /// <summary>
    /// Deriving from StandardOleMarshalObject sends COM callers through the standard OLE marshaler,
    /// so their calls reach the object on the thread that created it instead of running on the
    /// caller's thread.
    /// </summary>
    public class AnalyzerWrapper : StandardOleMarshalObject
    {
        // Defines the wizardParameter that was used for starting the wizard
        private WizardParameter wizardParameter;

        // Defines a reference to the imageAnalysisSetting that was used for the settings modifications
        private ImageAnalysisSetting imageAnalysisSettingChanged = null;

        // Defines a reference to the original imageAnalysisSetting
        private ImageAnalysisSetting imageAnalysisSettingOld = null;

        // Synchronisation event for end of wizard
        private ManualResetEvent wizardFinishedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Segments the image in place and returns the same wrapper, so calls can be chained; no
        /// setting is given, so the view is activated with a null setting.
        /// </summary>
        internal ZenImage Segment(ZenImage inputImage)
        {
            AnalyzerFunctionsWrapper.Segment(inputImage.Core);

            ActivateAnalysisView(inputImage.Core, null);

            return inputImage;
        }

        /// <summary>
        /// Same as the single-argument overload, but segments with the given setting, which is also
        /// handed to the analysis view.
        /// </summary>
        internal ZenImage Segment(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            AnalyzerFunctionsWrapper.Segment(inputImage.Core, ias.Core);

            ActivateAnalysisView(inputImage.Core, ias.Core);

            return inputImage;
        }

        /// <summary>
        /// The mask image's core is passed with the input and setting; only the input wrapper is
        /// returned.
        /// </summary>
        internal ZenImage Segment(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias)
        {
            AnalyzerFunctionsWrapper.Segment(inputImage.Core, maskImage.Core, ias.Core);

            ActivateAnalysisView(inputImage.Core, ias.Core);

            return inputImage;
        }

        /// <summary>
        /// Measures with the setting already attached to the image; the `as` cast yields null if
        /// that object is not an ImageAnalysisSetting, and that null then reaches both the measure
        /// call and the view.
        /// </summary>
        internal ZenImage Measure(ZenImage inputImage)
        {
            var imageAnalysisSetting = inputImage.Core.ImageAnalysisSetting as ImageAnalysisSetting;
            AnalyzerFunctionsWrapper.Measure(inputImage.Core, imageAnalysisSetting);

            ActivateAnalysisView(inputImage.Core, imageAnalysisSetting);

            return inputImage;
        }

        internal ZenImage Measure(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            AnalyzerFunctionsWrapper.Measure(inputImage.Core, ias.Core);

            ActivateAnalysisView(inputImage.Core, ias.Core);

            return inputImage;
        }

        /// <summary>
        /// The licence check comes first, so without the licence the call throws before the image
        /// or setting is touched.
        /// </summary>
        public ZenImage Analyze(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.Analyze(inputImage.Core, ias.Core);

            ActivateAnalysisView(inputImage.Core, ias.Core);

            return inputImage;
        }

        /// <summary>
        /// Same as the two-argument Analyze, with the mask core forwarded to the analyzer.
        /// </summary>
        public ZenImage Analyze(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.Analyze(inputImage.Core, maskImage.Core, ias.Core);

            ActivateAnalysisView(inputImage.Core, ias.Core);

            return inputImage;
        }

        /// <summary>
        /// Writes results to files under folderPath named from fileBaseName; unlike Analyze it does
        /// not activate the analysis view.
        /// </summary>
        public ZenImage AnalyzeToFile(ZenImage inputImage, ZenImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.AnalyzeToFile(inputImage.Core, null /* maskImageDocument */, ias.Core, folderPath, fileBaseName, appendData);
            return inputImage;
        }

        public ZenImage AnalyzeToFile(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.AnalyzeToFile(inputImage.Core, maskImage.Core, ias.Core, folderPath, fileBaseName, appendData);
            return inputImage;
        }

        /// <summary>
        /// Measures straight to files, and unlike the Analyze methods it makes no licence check.
        /// </summary>
        internal ZenImage MeasureToFile(ZenImage inputImage, ZenImageAnalysisSetting ias, string folderPath, string fileBaseName, bool appendData)
        {
            AnalyzerFunctionsWrapper.MeasureToFile(inputImage.Core, ias.Core, folderPath, fileBaseName, appendData);
            return inputImage;
        }

        /// <summary>
        /// Starts the analyzer with no tables and appendData false, then wraps whatever collection
        /// it returns in a new list of fresh ZenTable objects.
        /// </summary>
        [ComVisible(false)]
        public IList<ZenTable> AnalyzeToTable(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            TableDocumentCollection tables = AnalyzerFunctionsWrapper.AnalyzeToTable(
                inputImage.Core,
                null /* maskImageDocument */,
                ias.Core,
                null /* dataTables */,
                false /* appendData */);

            // Transform TableDocumentCollection to List<ZenTable>
            List<ZenTable> tablesOut = new List<ZenTable>();
            SetTableDocumentCollection(tables, tablesOut);
            return tablesOut;
        }

        /// <summary>
        /// Runs the whole setting over every image the analyzer finds in imageFolderPath; nothing
        /// is returned to the script.
        /// </summary>
        public void AnalyzeBatch(ZenImageAnalysisSetting ias, string imageFolderPath)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.AnalyzeBatch(ias.Core, imageFolderPath);
        }

        /// <summary>
        /// Batch form of AnalyzeToFile: images come from imageFolderPath and results go to
        /// dataFolderPath under dataBaseName, appended when appendData is true.
        /// </summary>
        public void AnalyzeToFileBatch(ZenImageAnalysisSetting ias, string imageFolderPath, string dataFolderPath, string dataBaseName, bool appendData)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            AnalyzerFunctionsWrapper.AnalyzeToFileBatch(ias.Core, imageFolderPath, dataFolderPath, dataBaseName, appendData);
        }

        /// <summary>
        /// Linear search by exact string equality on the core table name, returning the first
        /// match; for tables named "Cells" and "Nuclei" and className "Nuclei" it returns the
        /// second, and it returns null when nothing matches or the list is empty.
        /// </summary>
        [ComVisible(false)]
        public ZenTable GetTable(string className, IList<ZenTable> tables)
        {
            foreach (ZenTable table in tables)
            {
                if (table.Core.Name == className)
                {
                    return table;
                }
            }

            return null;
        }

        /// <summary>
        /// The caller's list is both input and output: its core tables go to the analyzer, the list
        /// is then refilled in place, and the same list instance is returned.
        /// </summary>
        [ComVisible(false)]
        internal IList<ZenTable> AnalyzeToTable(ZenImage inputImage, ZenImageAnalysisSetting ias, IList<ZenTable> dataTables, bool appendData)
        {
            // The collection holds the caller's own core table objects, so the analyzer writes
            // into or appends to those tables directly.
            TableDocumentCollection tables = GetTableDocumentCollection(dataTables);
            AnalyzerFunctionsWrapper.AnalyzeToTable(
                inputImage.Core,
                null /* maskImageDocument */,
                ias.Core,
                tables,
                appendData /* appendData */);
            // Replaces the list's ZenTable wrappers with new ones, which also picks up any table
            // the analyzer added to the collection.
            SetTableDocumentCollection(tables, dataTables);

            return dataTables;
        }

        [ComVisible(false)]
        internal IList<ZenTable> AnalyzeToTable(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias, IList<ZenTable> dataTables, bool appendData)
        {
            // Mask overload of the table analysis; the flow is the same as the overload above.
            TableDocumentCollection tables = GetTableDocumentCollection(dataTables);
            AnalyzerFunctionsWrapper.AnalyzeToTable(
                inputImage.Core,
                maskImage.Core,
                ias.Core,
                tables,
                appendData);
            SetTableDocumentCollection(tables, dataTables);

            return dataTables;
        }

        /// <summary>
        /// Measure-only counterpart of AnalyzeToTable, with the same in-place refill of dataTables.
        /// </summary>
        internal IList<ZenTable> MeasureToTable(ZenImage inputImage, ZenImageAnalysisSetting ias, IList<ZenTable> dataTables, bool appendData)
        {
            TableDocumentCollection tables = GetTableDocumentCollection(dataTables);
            AnalyzerFunctionsWrapper.MeasureToTable(
                inputImage.Core,
                ias.Core,
                tables,
                appendData /* appendData */);
            SetTableDocumentCollection(tables, dataTables);

            return dataTables;
        }

        /// <summary>
        /// Builds a new collection holding each wrapper's Core in list order; an empty list gives
        /// an empty collection.
        /// </summary>
        private TableDocumentCollection GetTableDocumentCollection(IList<ZenTable> dataTables)
        {
            TableDocumentCollection tables = new TableDocumentCollection();
            foreach (ZenTable table in dataTables)
            {
                tables.Add(table.Core);
            }

            return tables;
        }

        /// <summary>
        /// Rebuilds dataTables as one new ZenTable per distinct core table, in collection order;
        /// for a collection [A, B, A] the list ends as [ZenTable(A), ZenTable(B)], and earlier
        /// wrappers held by the caller are no longer in it.
        /// </summary>
        private TableDocumentCollection SetTableDocumentCollection(TableDocumentCollection tables, IList<ZenTable> dataTables)
        {
            // Clearing first means the duplicate search below only sees wrappers added during this
            // call.
            dataTables.Clear();
            foreach (TableDocument table in tables)
            {
                bool found = false;
                foreach (ZenTable zenTable in dataTables)
                {
                    // A core table already wrapped in this pass, compared with ==, is skipped, so
                    // a repeated entry does not give two list items.
                    if (zenTable.Core == table)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    dataTables.Add(new ZenTable(table));
                }
            }

            return tables;
        }

        /// <summary>
        /// Clears the analysis results stored on this one image through the persister.
        /// </summary>
        public void ResetAnalysisResult(ZenImage inputImage)
        {
            ImageDocument image = inputImage.Core;
            Analyzer2dPersister.ResetAnalyzer2dResult(image);
        }

        /// <summary>
        /// Folder form: the persister clears stored results for the images in imageFolderPath.
        /// </summary>
        public void ResetAnalysisResult(string imageFolderPath)
        {
            Analyzer2dPersister.ResetAnalyzer2dResult(imageFolderPath);
        }

        /// <summary>
        /// Same as the three-argument overload with no mask image.
        /// </summary>
        public ZenImageAnalysisSetting StartAnalysisSettingWizard(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            return StartAnalysisSettingWizard(inputImage, null, ias);
        }

        /// <summary>
        /// Opens the setting wizard on a clone of the setting and blocks the script until the
        /// wizard closes; the clone is written back to ias.Core only if the user finishes the
        /// wizard.
        /// </summary>
        public ZenImageAnalysisSetting StartAnalysisSettingWizard(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            // Reset all tuning and modify variables:
            this.wizardFinishedEvent.Reset();

            // Clears any references left by an earlier run before the new ones are stored.
            this.imageAnalysisSettingChanged = null;
            this.imageAnalysisSettingOld = null;

            // The wizard edits this clone, so ias.Core stays unchanged until the close handler
            // decides to copy.
            ImageAnalysisSetting imageAnalysisSetting = ias.Core.Clone() as ImageAnalysisSetting;

            // Clone the ias-core and save as currently used setting model.
            this.imageAnalysisSettingOld = ias.Core;
            this.imageAnalysisSettingChanged = imageAnalysisSetting;

            // Run analysis setting wizard
            ApplicationContext.Current.WizardClosed -= StartWizard_Closed;
            // Removing the handler before adding it keeps exactly one subscription, even if a
            // previous run left one attached.
            ApplicationContext.Current.WizardClosed += StartWizard_Closed;

            this.wizardParameter = new WizardParameter();
            // This flag is the only wizard parameter that differs from AnalyzeInteractive, which
            // sets it to false and adds a callback.
            this.wizardParameter.IsTeach = true;
            this.wizardParameter.ImageAnalysisSetting = imageAnalysisSetting;
            this.wizardParameter.ImageDocument = inputImage.Core;
            // A null mask leaves MaskImageDocument at its default instead of dereferencing null.
            if (maskImage != null)
            {
                this.wizardParameter.MaskImageDocument = maskImage.Core;
            }

            // The loop below, not this call, holds the script until the close handler sets the
            // event.
            ApplicationContext.Current.ShowWizard("AnalysisWizard1", this.wizardParameter);

            // Waits in 50 ms slices and pumps dispatcher events between them, so the dispatcher
            // keeps handling messages, including the wizard's, while this call waits.
            while (!this.wizardFinishedEvent.WaitOne(50))
            {
                Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
            }

            // Returns the caller's own wrapper; after Finish its Core holds the edited values,
            // otherwise it is unchanged.
            return ias;
        }

        public void AnalyzeInteractive(ZenImage inputImage, ZenImageAnalysisSetting ias)
        {
            // Same as the three-argument overload with no mask image.
            AnalyzeInteractive(inputImage, null, ias);
        }

        /// <summary>
        /// Opens the same wizard in its non-teach form, blocks until it closes, and lets the close
        /// handler run the analyzer on the clone.
        /// </summary>
        public void AnalyzeInteractive(ZenImage inputImage, ZenImage maskImage, ZenImageAnalysisSetting ias)
        {
            if (!ZENLicensor.Instance.IsEnabledImageAnalysis)
            {
                throw new InvalidOperationException("No licence for Image Analysis.");
            }

            // Reset all tuning and modify variables:
            this.wizardFinishedEvent.Reset();

            this.imageAnalysisSettingChanged = null;
            this.imageAnalysisSettingOld = null;

            ImageAnalysisSetting imageAnalysisSetting = ias.Core.Clone() as ImageAnalysisSetting;

            // This check runs after the event and fields are reset but before any subscription or
            // wizard, so a throw here leaves nothing pending.
            if (imageAnalysisSetting.AnalysisStepCollection.ExistInteractiveSegmentationStep &&
                imageAnalysisSetting.TilingMode != ImageAnalysisTilingMode.NoTiling)
            {
                // Interactive image analysis doesn't work with tiling mode.
                const string key = "ImageAnalysisWizard_InteractiveAnalysisNoTiling";
                // Looks up the localized text by key and falls back to the given English sentence.
                string message = Localizer.Instance.GetStringFormat(key, "Interactive image analysis doesn't work with tiling mode.");

                // The exception carries "Analyzer" as its two leading arguments, the localized
                // message and a null last argument.
                throw new ImageProcessingParameterException("Analyzer", "Analyzer", message, null);
            }

            // Clone the ias-core and save as currently used setting model.
            this.imageAnalysisSettingOld = ias.Core;
            this.imageAnalysisSettingChanged = imageAnalysisSetting;

            // Run analysis setting wizard
            ApplicationContext.Current.WizardClosed -= RunInteractive_Closed;
            // Same remove-then-add pattern as the setting wizard, using the interactive close
            // handler.
            ApplicationContext.Current.WizardClosed += RunInteractive_Closed;

            this.wizardParameter = new WizardParameter();
            this.wizardParameter.IsTeach = false;
            this.wizardParameter.ImageAnalysisSetting = imageAnalysisSetting;
            this.wizardParameter.ImageDocument = inputImage.Core;
            if (maskImage != null)
            {
                this.wizardParameter.MaskImageDocument = maskImage.Core;
            }
            // The callback captures the input core and the clone, and each time it runs it posts
            // an ActivateAnalysisView request; unlike the ActivateAnalysisView helper it does not
            // check that the provider instance is non-null.
            this.wizardParameter.RunAnalyzerCallback = new RunAnalyzerCallback(() =>
            {
                InteractiveScriptingProvider.Instance.ProcessRequest(new InteractiveScriptingRequest(
                    string.Empty,
                    "ActivateAnalysisView",
                    new object[] { inputImage.Core, imageAnalysisSetting }));
            });

            ApplicationContext.Current.ShowWizard("AnalysisWizard1", this.wizardParameter);

            // Same 50 ms wait-and-pump loop as the setting wizard; here the method returns nothing
            // once the event is set.
            while (!this.wizardFinishedEvent.WaitOne(50))
            {
                Zenlelio.Micro.Utilities.DispatcherHelper.DoEvents();
            }
        }

        /// <summary>
        /// Fills both tables from the image's analysis results in one call.
        /// </summary>
        public void FillTables(ZenImage inputImage, ZenTable regionTable, ZenTable regionsTable)
        {
            DataTableCreater.FillTables(inputImage.Core, regionTable.Core, regionsTable.Core);
        }

        /// <summary>
        /// Fills a single region table from the image's analysis results.
        /// </summary>
        public void FillRegionTable(ZenImage inputImage, ZenTable regionTable)
        {
            DataTableCreater.FillRegionTable(inputImage.Core, regionTable.Core);
        }

        /// <summary>
        /// As above, with regionClassName forwarded to the table creator.
        /// </summary>
        public void FillRegionTable(ZenImage inputImage, ZenTable regionTable, string regionClassName)
        {
            DataTableCreater.FillRegionTable(inputImage.Core, regionTable.Core, regionClassName);
        }

        /// <summary>
        /// Fills a single regions table from the image's analysis results.
        /// </summary>
        public void FillRegionsTable(ZenImage inputImage, ZenTable regionsTable)
        {
            DataTableCreater.FillRegionsTable(inputImage.Core, regionsTable.Core);
        }

        /// <summary>
        /// As above, with regionsClassName forwarded to the table creator.
        /// </summary>
        public void FillRegionsTable(ZenImage inputImage, ZenTable regionsTable, string regionsClassName)
        {
            DataTableCreater.FillRegionsTable(inputImage.Core, regionsTable.Core, regionsClassName);
        }

        /// <summary>
        /// Each Create method wraps the table returned by the creator in a new ZenTable.
        /// </summary>
        public ZenTable CreateRegionTable(ZenImage inputImage)
        {
            return new ZenTable(DataTableCreater.CreateRegionTable(inputImage.Core));
        }

        /// <summary>
        /// Same as the overload above with regionClassName forwarded to the creator.
        /// </summary>
        public ZenTable CreateRegionTable(ZenImage inputImage, string regionClassName)
        {
            return new ZenTable(DataTableCreater.CreateRegionTable(inputImage.Core, regionClassName));
        }

        /// <summary>
        /// Creates a regions table from the image and wraps it in a new ZenTable.
        /// </summary>
        public ZenTable CreateRegionsTable(ZenImage inputImage)
        {
            return new ZenTable(DataTableCreater.CreateRegionsTable(inputImage.Core));
        }

        /// <summary>
        /// Same as the overload above with regionsClassName forwarded to the creator.
        /// </summary>
        public ZenTable CreateRegionsTable(ZenImage inputImage, string regionsClassName)
        {
            return new ZenTable(DataTableCreater.CreateRegionsTable(inputImage.Core, regionsClassName));
        }

        /// <summary>
        /// When outputImage is null the labels are written into the input image itself, and that
        /// input wrapper is returned.
        /// </summary>
        internal ZenImage LabelRegions(ZenImage inputImage, ZenImage outputImage, double value)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelRegions(inputImage.Core, outputImage.Core, value);
            return outputImage;
        }

        /// <summary>
        /// Same output choice as above, with one value given for each of the red, green and blue
        /// channels.
        /// </summary>
        internal ZenImage LabelRegions(ZenImage inputImage, ZenImage outputImage, double valueRed, double valueGreen, double valueBlue)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelRegions(inputImage.Core, outputImage.Core, valueRed, valueGreen, valueBlue);
            return outputImage;
        }

        /// <summary>
        /// Same output choice as above, with the colour given as a ZenColor whose Core is passed
        /// on.
        /// </summary>
        internal ZenImage LabelRegions(ZenImage inputImage, ZenImage outputImage, ZenColor color)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelRegions(inputImage.Core, outputImage.Core, color.Core);
            return outputImage;
        }

        /// <summary>
        /// The scripting enum is mapped to the analyzer's LabelUniqueMode before the call.
        /// </summary>
        internal ZenImage LabelRegions(ZenImage inputImage, ZenImage outputImage, Enumerations.ZenLabelUniqueMode mode)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelRegions(inputImage.Core, outputImage.Core, GetLabelRegionsValue(mode));
            return outputImage;
        }

        /// <summary>
        /// A null setting returns outputImage unchanged, which may itself be null, and no labelling
        /// happens.
        /// </summary>
        internal ZenImage LabelRegions(ZenImage inputImage, ZenImage outputImage, ZenImageAnalysisSetting ias, Enumerations.ZenLabelClassMode mode)
        {
            if (ias == null)
            {
                return outputImage;
            }

            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelRegions(inputImage.Core, outputImage.Core, ias.Core, GetLabelRegionsValue(mode));
            return outputImage;
        }

        /// <summary>
        /// Contour counterpart of LabelRegions, with the same rule that a null output means drawing
        /// into the input.
        /// </summary>
        internal ZenImage LabelContours(ZenImage inputImage, ZenImage outputImage, double value)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelContours(inputImage.Core, outputImage.Core, value);
            return outputImage;
        }

        /// <summary>
        /// Contour counterpart of the per-channel LabelRegions overload.
        /// </summary>
        internal ZenImage LabelContours(ZenImage inputImage, ZenImage outputImage, double valueRed, double valueGreen, double valueBlue)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelContours(inputImage.Core, outputImage.Core, valueRed, valueGreen, valueBlue);
            return outputImage;
        }

        /// <summary>
        /// Contour counterpart of the ZenColor LabelRegions overload.
        /// </summary>
        internal ZenImage LabelContours(ZenImage inputImage, ZenImage outputImage, ZenColor color)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelContours(inputImage.Core, outputImage.Core, color.Core);
            return outputImage;
        }

        /// <summary>
        /// Contour counterpart of the unique-mode LabelRegions overload.
        /// </summary>
        internal ZenImage LabelContours(ZenImage inputImage, ZenImage outputImage, Enumerations.ZenLabelUniqueMode mode)
        {
            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelContours(inputImage.Core, outputImage.Core, GetLabelRegionsValue(mode));
            return outputImage;
        }

        /// <summary>
        /// Same null-setting early return as the class-mode LabelRegions.
        /// </summary>
        internal ZenImage LabelContours(ZenImage inputImage, ZenImage outputImage, ZenImageAnalysisSetting ias, Enumerations.ZenLabelClassMode mode)
        {
            if (ias == null)
            {
                return outputImage;
            }

            outputImage = GetOutputImage(inputImage, outputImage);
            AnalyzerFunctionsWrapper.LabelContours(inputImage.Core, outputImage.Core, ias.Core, GetLabelRegionsValue(mode));
            return outputImage;
        }

        /// <summary>
        /// MaxValue is the default and maps to Color; only ZenLabelUniqueMode.MinValue maps to
        /// RegionID.
        /// </summary>
        private static AnalyzerFunctionsWrapper.LabelUniqueMode GetLabelRegionsValue(Enumerations.ZenLabelUniqueMode mode)
        {
            AnalyzerFunctionsWrapper.LabelUniqueMode value = AnalyzerFunctionsWrapper.LabelUniqueMode.Color;
            if (mode == ZenLabelUniqueMode.MinValue)
            {
                value = AnalyzerFunctionsWrapper.LabelUniqueMode.RegionID;
            }

            return value;
        }

        /// <summary>
        /// ByClassName is the default and maps to RegionClassColor; only ZenLabelClassMode.ByClassId maps to
        /// RegionClass.
        /// </summary>
        private static AnalyzerFunctionsWrapper.LabelClassMode GetLabelRegionsValue(Enumerations.ZenLabelClassMode mode)
        {
            AnalyzerFunctionsWrapper.LabelClassMode value = AnalyzerFunctionsWrapper.LabelClassMode.RegionClassColor;
            if (mode == ZenLabelClassMode.ByClassId)
            {
                value = AnalyzerFunctionsWrapper.LabelClassMode.RegionClass;
            }

            return value;
        }

        /// <summary>
        /// Null output falls back to the input, so that image is labelled in place.
        /// </summary>
        private static ZenImage GetOutputImage(ZenImage input, ZenImage output)
        {
            if (output == null)
            {
                return input;
            }

            return output;
        }

        /// <summary>Handles the Closed event of the StartWizard control and finalizes the analysis setting.</summary>
        private void StartWizard_Closed(object sender, EventArgs e)
        {
            // Remove registration to Closed event again:
            ApplicationContext.Current.WizardClosed -= StartWizard_Closed;

            // Only a SaveYes result calls Copy on the original setting with the edited clone; any
            // other result drops the clone.
            if (this.wizardParameter != null && this.wizardParameter.WizardResult == WizardResult.SaveYes)
            {
                this.imageAnalysisSettingOld.Copy(this.imageAnalysisSettingChanged);
            }

            // Clearing the fields before setting the event means the resumed caller finds no
            // leftover wizard state.
            this.wizardParameter = null;
            this.imageAnalysisSettingOld = null;
            this.imageAnalysisSettingChanged = null;

            // Setting the event ends the wait loop in StartAnalysisSettingWizard.
            this.wizardFinishedEvent.Set();
        }

        /// <summary>Handles the Closed event of the RunInteractive control and finalizes the interactive analysis.</summary>
        private void RunInteractive_Closed(object sender, EventArgs e)
        {
            // Remove registration to Closed event again:
            ApplicationContext.Current.WizardClosed -= RunInteractive_Closed;

            // MustExecute decides between running the analyzer on the clone and discarding
            // temporary results.
            if (this.wizardParameter != null && this.wizardParameter.MustExecute)
            {
                // The using block restores the cursor when it exits, even if the analyzer throws.
                using (new OverrideCursor(Cursors.Wait))
                {
                    // With an interactive step the analyzer segments only; without one it
                    // segments and measures.
                    if (this.wizardParameter.HasInteractiveStep)
                    {
                        RunAnalyzer.Run(
                            this.wizardParameter.ImageDocument,
                            this.wizardParameter.MaskImageDocument,
                            this.wizardParameter.ImageAnalysisSetting,
                            AnalyzerModes.SegmentOnly,
                            RunAnalyzer.RunAnalyzerProcessingMode.SynchronousWithViewerActivate,
                            AnalyzerResultSinkType.Embed,
                            this.wizardParameter.RunAnalyzerCallback);
                    }
                    else
                    {
                        RunAnalyzer.Run(
                            this.wizardParameter.ImageDocument,
                            this.wizardParameter.MaskImageDocument,
                            this.wizardParameter.ImageAnalysisSetting,
                            AnalyzerModes.SegmentAndMeasure,
                            RunAnalyzer.RunAnalyzerProcessingMode.SynchronousWithViewerActivate,
                            AnalyzerResultSinkType.Embed,
                            this.wizardParameter.RunAnalyzerCallback);
                    }
                }
            }
            else
            {
                // Remove all analyzer temp data in test mode
                var imageDocument = DocumentContainerArea.Instance.CurrentDocument as ImageDocument;
                // The reset acts on whichever image is the current document in the container,
                // which need not be the input image given to AnalyzeInteractive.
                if (imageDocument != null)
                {
                    Analyzer2dPersister.ResetAnalyzer2dResult(imageDocument);

                    // Marking the document modified records the cleared results as a change.
                    imageDocument.IsModified = true;
                }
            }

            this.wizardParameter = null;

            // Setting the event ends the wait loop in AnalyzeInteractive once the run or reset
            // above has completed.
            this.wizardFinishedEvent.Set();
        }

        /// <summary>
        /// When no scripting provider instance exists, the request is skipped silently; the setting
        /// may be null, as Segment with one argument passes it.
        /// </summary>
        private static void ActivateAnalysisView(CyriTix.ImageDocument image, ImageAnalysisSetting ias)
        {
            var instance = InteractiveScriptingProvider.Instance;
            if (instance != null)
            {
                instance.ProcessRequest(
                    new InteractiveScriptingRequest(
                        string.Empty,
                        "ActivateAnalysisView",
                        new object[] { image, ias }));
            }
        }
    }
}
