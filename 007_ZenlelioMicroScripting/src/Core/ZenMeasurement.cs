/*
 * Entry point for measuring. It exposes the collections of measurement sequences, feature sets and
 * feature subsets, measures an image into a results table, and starts an interactive measurement
 * run. Every measuring path first checks the measurement licence and throws
 * InvalidOperationException without it. Table measurement passes the image's and the table's Core
 * objects to FeatureMeasurer, either filling a table directly or measuring into a scratch table
 * that is then appended. The interactive run is handed over as a named request to
 * InteractiveScriptingProvider.
 */
namespace Zenlelio.Micro.Scripting.Core
{
    using Zenlelio.Micro.Analyzing;
    using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
    using System;
    using System.Runtime.InteropServices;

    using Zenlelio.Micro.Document;
    using Zenlelio.Micro.Scripting.Enumerations;

    /// <summary>
    /// Represents an Object oriented wrapper for Zen measurement functions.
    /// </summary>
    public class ZenMeasurement : StandardOleMarshalObject
    {
        /// <summary>
        /// The Zen measurement sequence settings.
        /// </summary>
        private ZenMeasurementSequenceSettings measurementSequenceSettings;

        /// <summary>
        /// The ZenFeatureSets.
        /// </summary>
        private ZenFeatureSets featureSets;

        /// <summary>
        /// The ZenFeatureSubsets.
        /// </summary>
        private ZenFeatureSubsets featureSubsets;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenMeasurement"/> class.
        /// </summary>
        public ZenMeasurement()
        {
           bool isInitialize = FeatureSelectionManager.Instance.IsInitialize;
        }

        /// <summary>
        /// Gets the ZenMeasurementSequenceSettings of mesurement.
        /// </summary>
        public ZenMeasurementSequenceSettings MeasurementSequenceSettings
        {
            get
            {
                // The collection object is created on first read and cached. The collection
                // classes keep no state of their own and read the application's document
                // categories on every call, so the cached instance always reflects the current
                // lists.
                if (this.measurementSequenceSettings == null)
                {
                    this.measurementSequenceSettings = new ZenMeasurementSequenceSettings();
                }

                return this.measurementSequenceSettings;
            }
        }

        /// <summary>
        /// Gets the ZenFeatureSets of mesurement.
        /// </summary>
        public ZenFeatureSets FeatureSets
        {
            get
            {
                // Uses the same lazy caching as MeasurementSequenceSettings.
                if (this.featureSets == null)
                {
                    this.featureSets = new ZenFeatureSets();
                }

                return this.featureSets;
            }
        }

        /// <summary>
        /// Gets the ZenFeatureSubsets of mesurement.
        /// </summary>
        public ZenFeatureSubsets FeatureSubsets
        {
            get
            {
                // Uses the same lazy caching as MeasurementSequenceSettings.
                if (this.featureSubsets == null)
                {
                    this.featureSubsets = new ZenFeatureSubsets();
                }

                return this.featureSubsets;
            }
        }

        /// <summary>
        /// Calculates the current ActiveFeatureSet.
        /// </summary>
        /// <param name="inputImage">The input image.</param>
        /// <returns>
        /// The measured results.
        /// </returns>
        public ZenTable MeasureToTable(ZenImage inputImage)
        {
            // This overload always measures into a brand-new table, in Fast mode.
            return MeasureToTable(inputImage, ZenMeasurementMode.Fast);
        }

        /// <summary>
        /// Calculates the current ActiveFeatureSet.
        /// </summary>
        /// <param name="inputImage">The input image.</param>
        /// <param name="dataTable">The data table.</param>
        /// <param name="appendData">if set to <c>true</c> [append data].</param>
        /// <returns>
        /// The measured results.
        /// </returns>
        public ZenTable MeasureToTable(ZenImage inputImage, ZenTable dataTable, bool appendData)
        {
            // Passes Fast mode, the caller's table and the append flag on to the private worker.
            return MeasureToTable(inputImage, ZenMeasurementMode.Fast, dataTable, appendData);
        }

        /// <summary>
        /// Calculates the current ActiveFeatureSet.
        /// </summary>
        /// <param name="inputImage">The input image.</param>
        /// <param name="mode">The ZenMeaurementMode.</param>
        /// <returns>The measured results.</returns>
        private static ZenTable MeasureToTable(ZenImage inputImage, ZenMeasurementMode mode)
        {
            // The licence is checked before any table exists, so an unlicensed call produces no
            // table at all.
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                throw new InvalidOperationException("No licence for Measurement.");
            }

            ZenTable dataTable = new ZenTable();
            ZenMeasurementMode measurementMode = mode;
            // inputImage must not be null, because its Core is read here. The result is a fresh
            // table filled by FeatureMeasurer.
            FeatureMeasurer.MeasureToTable(inputImage.Core, dataTable.Core);
            return dataTable;
        }

        /// <summary>
        /// core part of MeasureToTable.
        /// </summary>
        /// <param name="inputImage">ZenImage.</param>
        /// <param name="mode">MeasurementMode.</param>
        /// <param name="dataTable">ZenTable.</param>
        /// <param name="appendData">appendData.</param>
        /// <returns>The measured results.</returns>
        private static ZenTable MeasureToTable(ZenImage inputImage, ZenMeasurementMode mode, ZenTable dataTable, bool appendData)
        {
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                throw new InvalidOperationException("No licence for Measurement.");
            }

            // There are three cases. Appending with no table behaves like a fresh measurement.
            // Appending with a table measures into a scratch table and appends that to the
            // caller's table. Not appending measures straight into the caller's table, or into a
            // new one when none is given.
            if (appendData)
            {
                if (dataTable == null)
                {
                    dataTable = new ZenTable();
                    ZenMeasurementMode measurementMode = mode;
                    FeatureMeasurer.MeasureToTable(inputImage.Core, dataTable.Core);
                }
                else
                {
                    // In this case the measurer writes only into tempTable. The caller's table
                    // receives the results through AppendContent.
                    ZenTable tempTable = new ZenTable();
                    ZenMeasurementMode measurementMode = mode;
                    FeatureMeasurer.MeasureToTable(inputImage.Core, tempTable.Core);
                    dataTable.AppendContent(tempTable);
                }
            }
            else
            {
                if (dataTable == null)
                {
                    dataTable = new ZenTable();
                }

                ZenMeasurementMode measurementMode = mode;
                // Without append, the caller's table Core goes straight to the measurer.
                FeatureMeasurer.MeasureToTable(inputImage.Core, dataTable.Core);
            }

            // The returned table is the caller's own instance whenever one was passed. A new table
            // is returned only when dataTable was null.
            return dataTable;
        }

        /// <summary>
        /// Measure Image according to MeasureToolSetting.
        /// </summary>
        /// <param name="image">ZenImage.</param>
        /// <param name="measurementSequenceSetting">ZenMeasurementSequenceSetting.</param>
        public void MeasureSequenceInteractive(ZenImage image, ZenMeasurementSequenceSetting measurementSequenceSetting)
        {
            // The licence is checked before the arguments, so an unlicensed call throws even when
            // the setting is empty.
            if (!ZENLicensor.Instance.IsEnabledMeasurement)
            {
                throw new InvalidOperationException("No licence for Measurement.");
            }

            // A null setting, a null tool list or an empty tool list ends the call silently, so a
            // script gets no error for an empty sequence.
            if (measurementSequenceSetting == null || measurementSequenceSetting.Core.MeasureTools == null || measurementSequenceSetting.Core.MeasureTools.Count == 0)
            {
                return;
            }

            // image must not be null. An image whose Core is null, or whose DocumentType is
            // neither "Image" nor "LiveImage", is ignored without an error.
            if (image.Core != null)
            {
                if (image.Core.DocumentType == "Image" || image.Core.DocumentType == "LiveImage")
                {
                    // The request is named ShowInteractiveMeasureProgramExecutionWindow. It
                    // carries the image and setting wrappers themselves, not their Core objects,
                    // as its arguments.
                    InteractiveScriptingRequest request = new InteractiveScriptingRequest(string.Empty, "ShowInteractiveMeasureProgramExecutionWindow", new object[] { image, measurementSequenceSetting });
                    InteractiveScriptingProvider.Instance.ProcessRequest(request);
                }
            }
        }
    }
}
