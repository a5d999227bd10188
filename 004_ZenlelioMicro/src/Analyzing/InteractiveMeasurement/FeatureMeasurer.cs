/*
 * Measures shapes drawn on an image, stores each shape's results under a "Measurements" metadata
 * entry, and builds the label text shown beside the shape. Most entry points end in the Measure
 * overload that takes feature hierarchies. That overload picks the selected features and runs them
 * through MeasureImageAccessor, which measures intensity-like features once per channel on
 * multi-channel images and every other feature once. It then replaces only the re-measured results
 * through RemoveMeasurements and AddMeasurements, both of which finish in SetMeasurements.
 * Elements of a few categories skip this path and go to dedicated measurers or text updaters
 * chosen by category string. MeasureToTable walks every Z and time slice, gathers one record per
 * measured element, and turns the records into table columns and rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    /// <summary>
    /// FeatureMeasurer is the helper class to provide measure functions that has no dependence with UI.
    /// </summary>
    public static class FeatureMeasurer
    {
        /// <summary>
        /// The object used to synchronize the measurements update.
        /// </summary>
        private static object syncObject = new object();

        /// <summary>
        /// Measure the elements using the selected feature information.
        /// </summary>
        /// <param name="imageDocument">The specified image document to be measured.</param>
        /// <param name="dataTable">The input data table.</param>
        /// <returns>The output data table with measurements values added.</returns>
        public static TableDocument MeasureToTable(ImageDocument imageDocument, TableDocument dataTable)
        {
            // A null table ends the call before any measuring is done. Otherwise the same table
            // instance is filled in place and returned. If MeasureAllSubsets yields null, because
            // the document is null or no recorder could be created, the nested helper returns
            // early and the table comes back unchanged. The layers measured are those whose usage
            // string equals the name of the MEASUREMENT enum value.
            if (dataTable == null)
            {
                return null;
            }

            // Measure all the subsets.
            InteractiveMeasurementRecordCollection measurementRecords = MeasureAllSubsets(imageDocument, GraphicLayerUsage.Measurement.ToString());

            // Measure the measurement record to the input data table.
            MeasurementTableHelper.MeasureToTable(measurementRecords, dataTable);

            // The nested helper's return value is ignored, so callers always get back the table
            // they passed in, whether or not rows were added.
            return dataTable;
        }

        /// <summary>
        /// Measure the specified image.
        /// </summary>
        /// <param name="imageAccessor">The image acess which to be measured.</param>
        /// <param name="layers">The layers collection stored image-based measurements.</param>
        public static void MeasureImageData(ImageAccessor imageAccessor, GraphicLayerCollection layers)
        {
            // Null input ends the call silently. Each element is measured and its results are
            // merged into what it already stores; nothing is removed first.
            if (imageAccessor == null || layers == null)
            {
                return;
            }

            // One IntMeasurer serves every element in every layer. Because GraphicElement is
            // reassigned before each MeasureImageData call and the results are read right after
            // it, the values read always belong to the element just measured.
            IntMeasurer intMeasurer = new IntMeasurer();

            foreach (GraphicLayer layer in layers)
            {
                foreach (GraphicElement element in layer.Elements)
                {
                    // Get selected feature information.
                    MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.GetSelectedFeatures(element, FeatureHierarchy.Image);

                    // The Image-hierarchy selection only decides whether an element is measured at
                    // all. The feature collection is not passed to MeasureImageData, so the
                    // results kept are whatever names and values the measurer reports.
                    if (selectedFeatures == null || selectedFeatures.Count < 1)
                    {
                        continue;
                    }

                    // Measure the image.
                    intMeasurer.GraphicElement = element;
                    // Image data is measured on the full accessor given, with no per-channel split
                    // and no channel prefix on the result names.
                    intMeasurer.MeasureImageData(imageAccessor);

                    // The list used to save the measurements results added to the measurement record.
                    List<MeasureResult> measurements = new List<MeasureResult>();

                    // Add the measurements to the result measurements in record.
                    GetMeasurements(imageAccessor, element, intMeasurer, measurements);
                    // AddMeasurements keeps the element's earlier results whose features are still
                    // selected and overlays the new ones by name. If the element has no
                    // ElementInfo, nothing is stored.
                    AddMeasurements(element, measurements);
                }
            }
        }

        /// <summary>
        /// Measures the profile values.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="element">The graphic element.</param>
        /// <param name="pixelDistance">The pixel distance.</param>
        /// <returns>The double array for each profile sample.</returns>
        public static double[][] MeasureProfile(ImageAccessor imageAccessor, GraphicElement element, int pixelDistance, ref System.Windows.Point[] samplePoints)
        {
            // A fresh measurer is used per call, so concurrent profile requests share no state.
            // samplePoints passes through by reference, so any array the measurer assigns reaches
            // the caller. The returned jagged array comes straight from the measurer and holds one
            // inner array per profile sample.
            IntMeasurer intMeasurer = new IntMeasurer();
            double[][] dataSet = null;
            intMeasurer.GraphicElement = element;
            dataSet = intMeasurer.MeasureProfile(imageAccessor, pixelDistance, ref samplePoints);
            return dataSet;
        }

        /// <summary>
        /// Measures local maximum/minimum position.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <returns>The local maximum/minimum position.</returns>
        public static System.Windows.Point MeasureLocalMaximumPosition(ImageAccessor imageAccessor)
        {
            // No graphic element is assigned to this measurer; the position comes only from the
            // accessor.
            IntMeasurer intMeasurer = new IntMeasurer();
            return intMeasurer.MeasureLocalMaximumPosition(imageAccessor);
        }

        /// <summary>
        /// Measures low cost path.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="startPoint">The start point.</param>
        /// <param name="endPoint">The end point.</param>
        /// <param name="pathPoints">The path points.</param>
        public static void MeasureLowCostPath(ImageAccessor imageAccessor, System.Windows.Point startPoint, System.Windows.Point endPoint, IList<System.Windows.Point> pathPoints)
        {
            // The caller's pathPoints list is handed on as is, and the computed path comes back
            // through that list rather than as a return value.
            IntMeasurer intMeasurer = new IntMeasurer();
            intMeasurer.MeasureLowCostPath(imageAccessor, startPoint, endPoint, pathPoints);
        }

        /// <summary>
        /// Measure the elements using the selected feature information.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="layers">The layers collection stored image-based measurements</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicLayerCollection layers)
        {
            // A null accessor or layer collection is skipped silently. AllGraphicPositionMask maps
            // to the full list of position-related hierarchies in GetFeatureHierarchies, so every
            // selected feature of those kinds is re-measured and stored.
            if (imageAccessor != null && layers != null)
            {
                foreach (GraphicLayer layer in layers)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        Measure(imageAccessor, element, GraphicEditFlags.AllGraphicPositionMask);
                    }
                }
            }
        }

        /// <summary>
        /// Measure the elements using the selected feature information.
        /// </summary>
        /// <param name="imageAccessor">The image access which will be processed.</param>
        /// <param name="layers">The layers collection stored image-based measurements</param>
        /// <param name="displaySetting">The display setting</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicLayerCollection layers, DisplaySetting displaySetting)
        {
            foreach (GraphicLayer layer in layers)
            {
                foreach (GraphicElement element in layer.Elements)
                {
                    // The display setting reaches only the special measurers, such as those for
                    // profiles. Every other element goes through the ordinary path, which never
                    // sees the display setting.
                    IMeasure specialMeasurer = GetSpecialMeasurer(element);
                    if (specialMeasurer != null)
                    {
                        specialMeasurer.Measure(imageAccessor, displaySetting);
                    }
                    else
                    {
                        Measure(imageAccessor, element, GraphicEditFlags.AllGraphicPositionMask);
                    }
                }
            }
        }

        /// <summary>
        /// Measure the element using the selected feature information.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="element">The measurement graphic element measured and saved 
        /// results in the metadata of this element.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElement element)
        {
            // Shorthand for measuring with the full hierarchy list from AllGraphicPositionMask;
            // results are stored on the element.
            Measure(imageAccessor, element, GraphicEditFlags.AllGraphicPositionMask);
        }

        /// <summary>
        /// Measure the elements using the selected feature information.
        /// </summary>
        /// <param name="imageAccessor">The image access which will be processed.</param>
        /// <param name="elements">The graphic elements will be measured and results
        /// will be added to the metadata of these elements.</param>
        /// <param name="graphicEditMode">The graphic edit mode.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElementCollection elements,
            GraphicEditFlags graphicEditMode)
        {
            // Measure the elements.
            foreach (GraphicElement element in elements)
            {
                // The edit mode is mapped to hierarchies once per element. A mode other than the
                // four position masks maps to null, so the loop then measures nothing.
                Measure(imageAccessor, element, graphicEditMode);
            }
        }

        /// <summary>
        /// Measure the element using the selected feature information.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed</param>
        /// <param name="element">The measurement graphic element measured and saved 
        /// results in the metadata of this element.</param>
        /// <param name="graphicEditMode">The graphic edit mode.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElement element, GraphicEditFlags graphicEditMode)
        {
            // GetFeatureHierarchies returns null for modes it does not map, and the called
            // overload treats a null hierarchy list as a reason to return without measuring.
            Measure(imageAccessor, element, GetFeatureHierarchies(graphicEditMode));
        }

        /// <summary>
        /// Measure the image accessor by the image accessor and the specified graphic element and returns the measurement results.
        /// </summary>
        /// <param name="imageAccessor">The image accessor</param>
        /// <param name="element">The graphic element that need to measure</param>
        /// <param name="graphicEditMode">The graphic edit mode</param>
        /// <returns>The measurement results.</returns>
        public static IList<MeasureResult> Measure(GraphicElement element, GraphicEditFlags graphicEditMode, ImageAccessor imageAccessor)
        {
            // A mode outside the four position masks gives a null hierarchy list, which makes the
            // called overload return null.
            return Measure(element, GetFeatureHierarchies(graphicEditMode), imageAccessor);
        }

        /// <summary>
        /// Measure the image accessor by the image accessor and the specified graphic element and returns the measurement results.
        /// </summary>
        /// <param name="imageAccessor">The image accessor</param>
        /// <param name="element">The graphic element that need to measure</param>
        /// <param name="selectedValidFeatures">The selected feature infos</param>
        /// <returns>The measurement results.</returns>
        public static IList<MeasureResult> Measure(GraphicElement element, ImageAccessor imageAccessor, MeasurementFeatureInfoCollection selectedValidFeatures)
        {
            // The list returned is never null. On invalid input MeasureImageAccessor returns
            // without adding anything, so the list comes back empty. Special measurers are not
            // consulted here, and nothing is written to the element.
            List<MeasureResult> resultMeasurements = new List<MeasureResult>();
            MeasureImageAccessor(imageAccessor, element, selectedValidFeatures, resultMeasurements);
            return resultMeasurements;
        }

        /// <summary>
        /// Measure the image accessor by the image accessor and the specified graphic element and returns the measurement results.
        /// </summary>
        /// <param name="imageAccessor">The image accessor</param>
        /// <param name="element">The graphic element that need to measure</param>
        /// <param name="featureHierarchies">The feature hierarchies to be measured</param>
        /// <returns>The measurement results.</returns>
        public static IList<MeasureResult> Measure(GraphicElement element, IList<FeatureHierarchy> featureHierarchies, ImageAccessor imageAccessor)
        {
            // Check for the required parameters validity.
            if (imageAccessor == null || element == null ||
                !element.IsMeasurementVisible || featureHierarchies == null || 
                !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                // Null here means the element was not measured at all: a null argument, a hidden
                // element, a null hierarchy list, or an unsupported pixel type. An empty list, by
                // contrast, means measuring ran and produced nothing.
                return null;
            }

            IMeasure specialMeasurer = GetSpecialMeasurer(element);
            if (specialMeasurer != null)
            {
                // The special measurer for the original element only serves as a category test. A
                // second one is built around a clone, so the measurer writes its results into the
                // clone's metadata and the original element's stored results and label text stay
                // untouched.
                GraphicElement clone = element.Clone ();
                specialMeasurer = GetSpecialMeasurer(clone);
                if (specialMeasurer != null)
                {
                    specialMeasurer.Measure(imageAccessor);
                }
                // Results are read back from the clone's stored metadata. This can be null if the
                // clone has no results or HasMeasure is false.
                return GetMeasurements(clone);
            }

            // Get the selected feature infos from the element available features list.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.GetSelectedFeatures(element, featureHierarchies);

            // The list used to save the measurements results added to the measurement record.
            List<MeasureResult> resultMeasurements = new List<MeasureResult>();

            // Measure image accessor.
            MeasureImageAccessor(imageAccessor, element, selectedFeatures, resultMeasurements);
            // The results go only to the caller; unlike the void overloads, this one neither
            // removes nor adds measurements on the element.
            return resultMeasurements;
        }

        /// <summary>
        /// Measure the elements using the specified feature hierarchy.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="layers">The layers collection stored image-based measurements</param>
        /// <param name="featureHierarchy">The feature hierarchy of the features to be measured.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicLayerCollection layers, 
            FeatureHierarchy featureHierarchy)
        {
            // A null layer collection is ignored. The accessor is not checked here because the
            // per-element overload checks it.
            if (layers == null)
            {
                return;
            }

            // Measure the elements one by one by its layer.
            foreach (GraphicLayer layer in layers)
            {
                // Each layer's element collection is measured with the single hierarchy, which the
                // next overload wraps into a one-item list.
                Measure(imageAccessor, layer.Elements, featureHierarchy);
            }
        }

        /// <summary>
        /// Measure the elements using the specified feature hierarchy.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="elements">The graphic elements will be measured and results will 
        /// be added to the metadata of these elements.</param>
        /// <param name="featureHierarchy">The feature hierarchy of the features to be measured.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElementCollection elements,
            FeatureHierarchy featureHierarchy)
        {
            // A null collection is ignored. The one-item hierarchy list is built once and shared
            // by every element in the loop.
            if (elements == null)
            {
                return;
            }

            // The list of feature hierarchies to be measured.
            List<FeatureHierarchy> featureHierarchies = new List<FeatureHierarchy>(){ featureHierarchy };

            // Measure the elements one by one.
            foreach (GraphicElement element in elements)
            {
                // Each element goes through the full remove-then-add update, so only results of
                // this one hierarchy are replaced and the others stay stored.
                Measure(imageAccessor, element, featureHierarchies);
            }
        }   

        /// <summary>
        /// Measure the specified graphic element using the feature hierarchies.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="element">The graphic element will be measured and results will 
        /// be added to the metadata of this element.</param>
        /// <param name="featureHierarchies">The list of feature hierarchies to be measured.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElement element, 
            IList<FeatureHierarchy> featureHierarchies)
        {
            // Check for the required parameters' validity.
            if (imageAccessor ==  null || element == null || 
                !element.IsMeasurementVisible || featureHierarchies == null ||
                !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                // Silent return for a null accessor or element, a hidden element, a null hierarchy
                // list, or a pixel type the helper rejects. Results already stored on the element
                // are left as they were.
                return;
            }

            // Decide whether the element belongs to special ones that need special treatment.
            IMeasure specialMeasurer = GetSpecialMeasurer(element);
            // Profile, rectangle-profile and points-relative elements are measured by their
            // dedicated measurer, which takes care of storage itself. Returning here skips the
            // remove/add steps below.
            if (specialMeasurer != null)
            {
                specialMeasurer.Measure(imageAccessor);
                return;
            }

            // Get the selected feature infos from the element available features list.
            MeasurementFeatureInfoCollection selectedValidFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, featureHierarchies);

            // Check whether need to measure for this element.
            var selectedFeatures = FeatureSelectionManager.Instance.GetSelectedFeatures(element);

            // The list used to save the measurements results added to the measurement record.
            List<MeasureResult> resultMeasurements = new List<MeasureResult>();

            // Measure image accessor.
            MeasureImageAccessor(imageAccessor, element, selectedValidFeatures, resultMeasurements);

            // Remove previous measurement result that will be measured again in the following.
            RemoveMeasurements(element, selectedValidFeatures);

            // Update the element's measurements.
            if (resultMeasurements.Count > 0)
            {
                // Old results are removed before new ones are added for a reason. AddMeasurements
                // keeps any old result whose base name is still a selected feature, so without the
                // removal an old value for a feature the measurer no longer reported would survive
                // beside the new results.
                AddMeasurements(element, resultMeasurements);
            }
            else if (selectedFeatures != null && selectedFeatures.Count == 0)
            {
                // The element is cleared only when nothing was produced and the element has no
                // selected features at all. SetMeasurements(null) then sets HasMeasure to false
                // and, on the generic text path, an empty label. If features are selected but
                // produced nothing, the stored list stays as RemoveMeasurements left it.
                SetMeasurements(element, null);
            }
        }

        /// <summary>
        /// Measure the graphic elements using the specified feature.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="elements">The graphic elements will be measured.</param>
        /// <param name="featureName">The specified feature name of the features to be measured.</param>
        public static void Measure(ImageAccessor imageAccessor, IList<GraphicElement> elements, string featureName)
        {
            // A null list is ignored; each element is updated on its own for the one named
            // feature.
            if (elements == null)
            {
                return;
            }

            // Measure the elements one by one.
            foreach (GraphicElement element in elements)
            {
                // Each call removes and re-adds only results whose base name matches featureName,
                // so an element's other stored results are kept.
                Measure(imageAccessor, element, featureName);
            }
        }

        /// <summary>
        /// Measure the specified graphic element using the specified feature.
        /// </summary>
        /// <param name="imageAccessor">The image acess which will be processed.</param>
        /// <param name="element"> The graphic element will be measured and results will 
        /// be added to the metadata of this element.</param>
        /// <param name="featureName">The specified feature name of the features to be measured.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElement element, string featureName)
        {
            // Check for the required parameters' validity.
            if (imageAccessor == null || element == null || string.IsNullOrEmpty(featureName))
            {
                // An empty feature name is treated as nothing to measure.
                return;
            }

            // Get the available features and get the selected features by the specified feature name.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, new List<string> { featureName });

            // The selection is filtered to the single name. If the element does not have that
            // feature selected, the call ends here without removing or measuring anything.
            if (selectedFeatures == null || selectedFeatures.Count < 1)
            {
                return;
            }

            // Check whether need to measure for this element.
            var wholeSelectedFeatures = FeatureSelectionManager.Instance.GetSelectedFeatures(element);

            // The list used to save the measurements results added to the measurement record.
            List<MeasureResult> measurements = new List<MeasureResult>();

            // Measure image accessor.
            MeasureImageAccessor(imageAccessor, element, selectedFeatures, measurements);

            // Remove previous measurement result that will be measured again in the following.
            RemoveMeasurements(element, selectedFeatures);

            // Update the element's measurements.
            if (measurements.Count > 0)
            {
                // Same order as the hierarchy overload: measure, drop the old results for this
                // feature, then merge the new ones. For example, re-measuring "Mean" on a
                // three-channel image drops the three old "Channel_n_….Mean" entries and adds
                // three fresh ones.
                AddMeasurements(element, measurements);
            }
            else if (wholeSelectedFeatures != null && wholeSelectedFeatures.Count == 0)
            {
                // The element is cleared only when nothing was measured and its full selection is
                // empty. When the selection is null, nothing is cleared.
                SetMeasurements(element, null);
            }
        }

        /// <summary>
        /// Measures the image accessor using the image accessor, graphic element and selected feature infos.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfos">The selected feature infos that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void Measure(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements)
        {
            // Check for the required parameter's validity.
            if (imageAccessor == null || element == null || selectedFeatureInfos == null ||
                measurements == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                // On invalid input the caller's list is left untouched. This overload never writes
                // to the element; storage is left to the caller.
                return;
            }

            {
                // Decide whether the element belongs to special ones that need special treatment.
                IMeasure specialMeasurer = GetSpecialMeasurer(element);
                // Special elements get the selected infos and append their own results to the
                // caller's list. The general channel-splitting path below is not used for them.
                if (specialMeasurer != null)
                {
                    // Measure the image accessor using the specified selected features.
                    specialMeasurer.Measure(imageAccessor, selectedFeatureInfos, measurements);
                    return;
                }
            }

            // Validation repeats inside MeasureImageAccessor, so this call cannot reach a null
            // argument.
            MeasureImageAccessor(imageAccessor, element, selectedFeatureInfos, measurements);
        }

        /// <summary>
        /// Measures the image accessor using the image accessor, graphic element and selected feature infos.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfos">The selected feature infos that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfoCollection selectedFeatureInfos,IList<MeasureResult> measurements)
        {
            // Check for the required parameter's validity.
            if (imageAccessor == null || element == null || selectedFeatureInfos == null ||
                measurements == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                // No exception is thrown for bad input; the measurements list is simply not
                // extended.
                return;
            }

            // Decides whether to use multiple channel or single channel measuring.
            if (imageAccessor.Bounds.IsMultiChannel)
            {
                // Two fresh collections split the selection so that one measuring pass per channel
                // covers only the features measured per channel.
                MeasurementFeatureInfoCollection multiChannelFeatures = new MeasurementFeatureInfoCollection();
                MeasurementFeatureInfoCollection singleChannelFeatures = new MeasurementFeatureInfoCollection();
                foreach (MeasurementFeatureInfo info in selectedFeatureInfos)
                {
                    // Intensity, IntensityNeighbor, Topo, Texture and Image features are measured
                    // once per channel; position, geometric and the rest are measured once on the
                    // whole accessor. For example, with Length (Geometric) and Mean (Intensity)
                    // selected on a three-channel image, Length yields one result and Mean yields
                    // three channel-prefixed results.
                    if (info.Hierarchy == FeatureHierarchy.Intensity ||
                        info.Hierarchy == FeatureHierarchy.IntensityNeighbor ||
                        info.Hierarchy == FeatureHierarchy.Topo ||
                        info.Hierarchy == FeatureHierarchy.Texture ||
                        info.Hierarchy == FeatureHierarchy.Image)
                    {
                        // Multi-channel features.
                        multiChannelFeatures.Add(info);
                    }
                    else
                    {
                        // Single-channel features.
                        singleChannelFeatures.Add(info);
                    }
                }

                // Multi-channel results are appended first and single-channel ones after. The
                // order in storage is settled later by ReorderMeasurements in SetMeasurements.
                // Both calls run even when one of the collections is empty.
                MeasureMultiChannelsImageAccessor(imageAccessor, element, multiChannelFeatures, measurements);
                MeasureSingleChannelImageAccessor(imageAccessor, element, singleChannelFeatures, measurements);
            }
            else 
            {
                // On a single-channel image every feature, intensity features included, is
                // measured once on the whole accessor, and the result names carry no channel
                // prefix.
                MeasureSingleChannelImageAccessor(imageAccessor, element, selectedFeatureInfos, measurements);
            }
        }

        /// <summary>
        /// Measures the multiple channels(special measurements, which need to extract the single channel from the image) image accessor using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfos">The selected feature infos that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureMultiChannelsImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements)
        {
            // This public entry repeats the checks because it can be called without going through
            // MeasureImageAccessor.
            if (imageAccessor == null || element == null || selectedFeatureInfos == null ||
                measurements == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                return;
            }

            // Measures one channel by one channel.
            IntMeasurer intMeasurer = new IntMeasurer();

            // Traverse all channels.
            int channelStart = imageAccessor.Bounds.StartC;
            // Despite its name, channelCount holds the exclusive end index. With StartC 2 and
            // SizeC 2 it is 4, so channels 2 and 3 are visited.
            int channelCount = imageAccessor.Bounds.SizeC + imageAccessor.Bounds.StartC;
            for (int i = channelStart; i < channelCount; i++)
            {
                // Create a subset bounds avoiding influencing image's own bounds.
                SubsetBounds subsetBounds = new SubsetBounds();
                // Union copies the accessor's extent into the new bounds, so narrowing the channel
                // on the next two lines leaves the accessor's own Bounds unchanged.
                subsetBounds.Union(imageAccessor.Bounds);
                subsetBounds.StartC = i;
                // Each pass covers exactly one channel, i, with every other dimension kept from
                // the accessor.
                subsetBounds.SizeC = 1;

                // If the element has a subset bounds assigned with, measure the channel only in
                // the corresponding layer within the intersection of it and the assigned subset bounds.
                if (element.Metadata.AdditionalValues.Contains("SubsetBounds"))
                {
                    // Try to get assigned subset bounds information.
                    SubsetBounds elementSubsetBounds = element.Metadata.AdditionalValues["SubsetBounds"].
                        List[0].Value as SubsetBounds;
                    // Only the first value of the element's "SubsetBounds" entry is used. A
                    // channel whose one-channel bounds do not intersect it produces no results at
                    // all, rather than empty or zero results.
                    if (!subsetBounds.IntersectsWith(elementSubsetBounds))
                    {
                        // Currently, treat them as non-measured.
                        continue;
                    }
                }

                // The same IntMeasurer is reused for every channel; its accessor is swapped for a
                // one-channel view each pass, so results read right after Measure belong to
                // channel i.
                intMeasurer.ImageAccessor = imageAccessor.CreateAccessor(subsetBounds);
                intMeasurer.GraphicElement = element;
                intMeasurer.Measure(selectedFeatureInfos);
                // i is the absolute channel index. It both names the results, shown one-based, and
                // indexes the display-setting channel list.
                GetMultiChannelsMeasurements(imageAccessor, i, element, intMeasurer, measurements);
            }
        }

        /// <summary>
        /// Measures the single channel image access using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfos">The selected feature infos that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureSingleChannelImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfoCollection selectedFeatureInfos, IList<MeasureResult> measurements)
        {
            // Silent return on invalid input or a null selection. A null selection happens when
            // the hierarchy-based overloads find nothing for the element.
            if (imageAccessor == null || element == null || selectedFeatureInfos == null ||
                measurements == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                return;
            }

            // A fresh measurer per call means no setting such as intersection testing or
            // coordinate system carries over from the overload that sets them.
            IntMeasurer intMeasurer = new IntMeasurer();
            intMeasurer.ImageAccessor = imageAccessor;
            intMeasurer.GraphicElement = element;
            // All features in the selection are measured in a single pass on the full accessor,
            // and GetMeasurements then names them without a channel prefix.
            intMeasurer.Measure(selectedFeatureInfos);
            GetMeasurements(imageAccessor, element, intMeasurer, measurements);
        }

        /// <summary>
        /// Measures the single channel image access using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfo">The selected feature info that need to measure.</param>
        /// <param name="isIntersectionTestEnabled">Whether the intersection test is enabled.</param>
        /// <param name="coordinateSystem">The coordinate system.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
		public static void MeasureSingleChannelImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfo selectedFeatureInfo, bool isIntersectionTestEnabled, Zenlelio.Micro.Graphics.CoordinateSystemGraphics coordinateSystem, IList<MeasureResult> measurements)
        {
            // Same checks as the collection overload, but applied to a single feature info.
            if (imageAccessor == null || element == null || selectedFeatureInfo == null ||
                measurements == null || !InteractiveMeasurementHelper.SupportPixelType(imageAccessor.PixelType))
            {
                return;
            }

            IntMeasurer intMeasurer = new IntMeasurer();
            intMeasurer.ImageAccessor = imageAccessor;
            intMeasurer.GraphicElement = element;
            // Intersection testing and the coordinate system are set only on this path. Other
            // paths use a new measurer's defaults for both.
            intMeasurer.IsIntersectionTestEnabled = isIntersectionTestEnabled;
            intMeasurer.CoordinateSystem = coordinateSystem;
            // This measures one feature info directly instead of a collection.
            intMeasurer.Measure(selectedFeatureInfo);
            GetMeasurements(imageAccessor, element, intMeasurer, measurements);
        }

        /// <summary>
        /// Measures the single channel image access using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="selectedFeatureInfo">The selected feature info that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureSingleChannelImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            MeasurementFeatureInfo selectedFeatureInfo, IList<MeasureResult> measurements)
        {
            // Wraps the one feature into a collection and uses the collection overload, so no
            // intersection or coordinate settings apply.
            MeasurementFeatureInfoCollection selectedFeatureInfos = new MeasurementFeatureInfoCollection() { selectedFeatureInfo };
            MeasureSingleChannelImageAccessor(imageAccessor, element, selectedFeatureInfos, measurements);
        }

        /// <summary>
        /// Measures the single channel image access using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="featureHierarchies">The selected feature hierarchies that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureSingleChannelImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            IList<FeatureHierarchy> featureHierarchies, IList<MeasureResult> measurements)
        {
            // When the element yields no selection for these hierarchies, the callee's null check
            // makes this a no-op.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, featureHierarchies);
            MeasureSingleChannelImageAccessor(imageAccessor, element, selectedFeatures, measurements);
        }

        /// <summary>
        /// Measures the single channel image access using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="featureHierarchy">The selected feature hierarchy that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureSingleChannelImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            FeatureHierarchy featureHierarchy, IList<MeasureResult> measurements)
        {
            // Single-hierarchy form of the same lookup. The selection is measured on the whole
            // accessor, whatever the hierarchy.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, featureHierarchy);
            MeasureSingleChannelImageAccessor(imageAccessor, element, selectedFeatures, measurements);
        }

        /// <summary>
        /// Measures the multiple channels(special measurements, which need to extract the single channel from the image) image accessor using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="featureHierarchies">The selected feature hierarchies that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureMultiChannelsImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            IList<FeatureHierarchy> featureHierarchies, IList<MeasureResult> measurements)
        {
            // The selection is measured once per channel even if it holds position or geometric
            // features, because no split by hierarchy happens on this path.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, featureHierarchies);
            MeasureMultiChannelsImageAccessor(imageAccessor, element, selectedFeatures, measurements);
        }

        /// <summary>
        /// Measures the multiple channels(special measurements, which need to extract the single channel from the image) image accessor using the specified parameters and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor to be measured.</param>
        /// <param name="element">The graphic element that need to measure.</param>
        /// <param name="featureHierarchy">The selected feature hierarchies that need to measure.</param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        public static void MeasureMultiChannelsImageAccessor(ImageAccessor imageAccessor, GraphicElement element,
            FeatureHierarchy featureHierarchy, IList<MeasureResult> measurements)
        {
            // Same as the list form, filtered to one hierarchy, and measured channel by channel.
            MeasurementFeatureInfoCollection selectedFeatures = FeatureSelectionManager.Instance.
                GetSelectedFeatures(element, featureHierarchy);
            MeasureMultiChannelsImageAccessor(imageAccessor, element, selectedFeatures, measurements);
        }

        /// <summary>
        /// Get the feature hierarchies by the graphic element edit mode.
        /// </summary>
        /// <param name="graphicEditMode">Graphic edit mode.</param>
        public static IList<FeatureHierarchy> GetFeatureHierarchies(GraphicEditFlags graphicEditMode)
        {
            // The four position masks all map to the same twelve hierarchies. A new list is built
            // on every call, so callers may change the list they get.
            switch (graphicEditMode)
            {
                case GraphicEditFlags.AllGraphicPositionMask:
                case GraphicEditFlags.HorizontalPositionMask:
                case GraphicEditFlags.LinearPositionMask:
                case GraphicEditFlags.VerticalPositionMask:
                    return new List<FeatureHierarchy>{ FeatureHierarchy.Position, FeatureHierarchy.Geometric, 
                        FeatureHierarchy.User, FeatureHierarchy.Image,
                        FeatureHierarchy.Neighbor, FeatureHierarchy.Position1, FeatureHierarchy.Geometric1,
                        FeatureHierarchy.Intensity, FeatureHierarchy.Topo, 
                        FeatureHierarchy.IntensityNeighbor, FeatureHierarchy.Polygon,
                        FeatureHierarchy.Other};

                // Null is the signal for "no measuring"; every Measure overload that takes
                // hierarchies returns early when given it.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Judge whether the feature is display enabled.
        /// </summary>
        /// <param name="selectedFeatures">The selected features collection.</param>
        /// <param name="featureName">The feature name.</param>
        /// <returns>A value whether the feature is display enabled.</returns>
        public static bool IsFeatureDisplayEnabled(SelectedFeatures selectedFeatures, string featureName)
        {
            // Check for the valid parameters.
            if (string.IsNullOrEmpty(featureName) || selectedFeatures == null)
            {
                // A missing name or selection counts as not display-enabled, so the result is left
                // out of the label text.
                return false;
            }

            foreach (MeasurementFeatureInfo feature in selectedFeatures.Features)
            {
                if (feature.Name == featureName)
                {
                    // When several features share the name, the first one in Features decides.
                    return feature.IsDisplayEnabled;
                }
            }

            // A name that is not in the selection counts as not display-enabled.
            return false;
        }

        /// <summary>
        /// Judge whether the feature is display enabled.
        /// </summary>
        /// <param name="selectedFeatures">The selected features collection.</param>
        /// <param name="featureName">The feature name.</param>
        /// <returns>A value whether the feature is display enabled.</returns>
        public static bool IsFeatureDisplayEnabled(IList<Zenlelio.Micro.Graphics.FeatureItem> selectedFeatures, string featureName)
        {
            // Check for the valid parameters.
            if (string.IsNullOrEmpty(featureName) || selectedFeatures == null)
            {
                return false;
            }

            // When no item matches, FirstOrDefault on the projected bools gives false, matching
            // the loop version above. When several items match, the first decides.
            return selectedFeatures.Where(featureItem => featureItem.Name == featureName)
                                   .Select(featureItem => featureItem.IsDisplayEnabled).FirstOrDefault();
        }

        /// <summary>
        /// Judge whether the feature is user defined.
        /// </summary>
        /// <param name="selectedFeatures">The selected features collection.</param>
        /// <param name="featureName">The feature name.</param>
        /// <returns>A value whether the feature is user defined.</returns>
        public static bool IsFeatureUserDefined(SelectedFeatures selectedFeatures, string featureName)
        {
            // Check for the valid parameters.
            if (string.IsNullOrEmpty(featureName) || selectedFeatures == null)
            {
                // A missing name or selection counts as not user defined. GetMeasurements
                // nevertheless flags results as user defined when the element has no ElementInfo,
                // because it never reaches this call in that case.
                return false;
            }

            foreach (MeasurementFeatureInfo feature in selectedFeatures.Features)
            {
                if (feature.Name == featureName)
                {
                    // The first feature with that name decides.
                    return feature.IsUserDefined;
                }
            }

            // An unknown name counts as not user defined.
            return false;
        }

        /// <summary>
        /// Judge whether the feature is user defined.
        /// </summary>
        /// <param name="selectedFeatures">The selected features collection.</param>
        /// <param name="featureName">The feature name.</param>
        /// <returns>A value whether the feature is user defined.</returns>
        public static bool IsFeatureUserDefined(IList<Zenlelio.Micro.Graphics.FeatureItem> selectedFeatures, string featureName)
        {
            // Check for the valid parameters.
            if (string.IsNullOrEmpty(featureName) || selectedFeatures == null)
            {
                return false;
            }

            // FirstOrDefault gives false when nothing matches. The first match decides.
            return selectedFeatures.Where(featureItem => featureItem.Name == featureName)
                                  .Select(featureItem => featureItem.IsUserDefined).FirstOrDefault();
        }

        /// <summary>
        /// Set the element metadata measurement key with new measurement value. If the input measurement is null, set the element 
        /// measurement key as false; if the input measurement is not null, set its measurement information.
        /// </summary>
        /// <param name="element">The graphic element whose measurement will be updated.</param>
        /// <param name="measurements">The input new measurement results.</param>
        public static void SetMeasurements(GraphicElement element, IList<MeasureResult> measurements)
        {
            // The default path always refreshes the label text. RemoveMeasurements is the one
            // caller in this class that passes false.
            SetMeasurements(element, measurements, true);
        }

        /// <summary>
        /// Set the element metadata measurement key with new measurement value. If the input measurement is null, set the element 
        /// measurement key as false; if the input measurement is not null, set its measurement information.
        /// </summary>
        /// <param name="element">The graphic element whose measurement will be updated.</param>
        /// <param name="measurements">The input new measurement results.</param>
        /// <param name="updateMeasurementsText">is true that update measurements text, otherwise not update measurements text.</param>
        public static void SetMeasurements(GraphicElement element, IList<MeasureResult> measurements,
            bool updateMeasurementsText)
        {
            // Check for required parameter validity.
            if (element == null)
            {
                // A null element is skipped.
                return;
            }

            // Remove whole old measurements.
            lock (syncObject)
            {
                // syncObject is static, so every element's "Measurements" replacement is
                // serialized across the whole process. Only SetMeasurements takes this lock, and
                // GetMeasurements reads without it.
                if (element.Metadata.AdditionalValues.Contains("Measurements"))
                {
                    // The old entry is always removed, even when the new list is null, so a null
                    // call leaves the element with no stored results.
                    element.Metadata.AdditionalValues.Remove("Measurements");
                }

                // New metadata list.
                MetadataListItemCollection items = new MetadataListItemCollection();

                // Delta measurements used to measurement text update.
                IList<MeasureResult> deltaMeasurements = null;

                // Measurements cannot be null will contain the whole measurements
                if (measurements != null)
                {
                    // Reorder the measurements that the name order in the measurements list is as the available feature 
                    // infos order in the element metadata.
                    deltaMeasurements = InteractiveMeasurementHelper.ReorderMeasurements(element, measurements);

                    // Just set has measure as true as current measurement is not null.
                    element.Metadata.HasMeasure = true;

                    // The metadata list item used to save each MeasureResult.
                    foreach (MeasureResult measurement in deltaMeasurements)
                    {
                        // Each result is wrapped as is, so the stored entry refers to the very
                        // MeasureResult objects that ReorderMeasurements returned.
                        items.Add(new MetadataListItem(measurement));
                    }

                    // Put the metadata to the element metadata.
                    CombinedMetadata measurementMetadata = new CombinedMetadata("Measurements", items);
                    // The stored entry is always named "Measurements", and GetMeasurements,
                    // RemoveMeasurements and AddMeasurements all look results up by that name.
                    element.Metadata.AdditionalValues.Add(measurementMetadata);
                }
                else
                {
                    // Otherwise, set it has measure as false.
                    element.Metadata.HasMeasure = false;
                }

                if (updateMeasurementsText)
                {
                    // For a null list, deltaMeasurements stays null. The generic text path then
                    // produces an empty label, while the special updaters for circles and calipers
                    // get null.
                    UpdateMeasurementsText(element, deltaMeasurements);
                }
            }
        }

        /// <summary>
        /// Add custom feature to element metadata.
        /// </summary>
        /// <param name="element">The graphic element to add custom feature info.</param>
        /// <param name="customFeature">The custom feature to be added.</param>
        public static void AddCustomFeature(GraphicElement element, MeasurementFeatureInfo customFeature)
        {
            // Check for the parameters validity.
            if (element == null || customFeature == null)
            {
                // A null element or feature is ignored.
                return;
            }

            // Get the element info from all available graphic element infos via element category.
            if (element.Metadata.ElementInfo == null 
                && FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument != null)
            {
                // ElementInfo is resolved lazily: when the element has none, it is looked up in
                // the active feature selection document by the element's category.
                GraphicElementInfoCollection availableElementInfos = FeatureSelectionManager.Instance.
                    ActiveFeatureSelectionDocument.AvailableGraphicElements;

                // A category missing from the available elements leaves ElementInfo null, and the
                // custom feature is then dropped.
                if (availableElementInfos.Contains(element.Category))
                {
                    element.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(
                        availableElementInfos[element.Category]);
                }
            }

            // Check for element info validity.
            if (element.Metadata.ElementInfo == null)
            {
                // Without ElementInfo there is no selection list to add the feature to.
                return;
            }

            // Check weather it is new feature info.
            bool isExisted = false;
            foreach (FeatureItem featureItem in element.Metadata.ElementInfo.SelectedFeatures)
            {
                // A feature counts as the same only if both its name and its localized name match.
                // Matching only the name adds a second entry.
                if (featureItem.Name == customFeature.Name && featureItem.LocalizedName == customFeature.NameLocalized)
                {
                    isExisted = true;
                    // For an existing feature only the expression is updated; its display and
                    // user-defined flags stay as they were.
                    featureItem.Expression = customFeature.Expression;
                    break;
                }
            }

            // If it is new feature info, add it to the feature infos list.
            if (!isExisted)
            {
                // A new feature is converted to a FeatureItem by FeatureHelper before it is
                // appended to the selection.
                element.Metadata.ElementInfo.SelectedFeatures.Add(FeatureHelper.GetFeatureItem(customFeature));
            }
        }

        /// <summary>
        /// Add custom feature to element metadata.
        /// </summary>
        /// <param name="element">The graphic element to add custom feature info.</param>
        /// <param name="customFeature">The custom feature to be added.</param>
        public static void AddCustomFeature(GraphicElement element, Zenlelio.Micro.Graphics.FeatureItem customFeature)
        {
            // Check for the parameters validity.
            if (element == null || customFeature == null)
            {
                // A null element or feature is ignored.
                return;
            }

            // Get the element info from all available graphic element infos via element category.
            if (element.Metadata.ElementInfo == null 
                && FeatureSelectionManager.Instance.ActiveFeatureSelectionDocument != null)
            {
                // ElementInfo is resolved from the active feature selection document, the same way
                // as in the MeasurementFeatureInfo overload.
                GraphicElementInfoCollection availableElementInfos = FeatureSelectionManager.Instance.
                    ActiveFeatureSelectionDocument.AvailableGraphicElements;

                // The element's category is the lookup key into the available graphic elements.
                if (availableElementInfos.Contains(element.Category))
                {
                    element.Metadata.ElementInfo = FeatureSelectionManager.Instance.GetElementFeautreInfo(
                        availableElementInfos[element.Category]);
                }
            }

            // Check for element info validity.
            if (element.Metadata.ElementInfo == null)
            {
                // Without ElementInfo the custom feature has nowhere to go and is dropped.
                return;
            }

            // Check weather it is new feature info.
            bool isExisted = false;
            foreach (FeatureItem featureItem in element.Metadata.ElementInfo.SelectedFeatures)
            {
                // Both the name and the localized name must match for an existing entry to be
                // updated.
                if (featureItem.Name == customFeature.Name && featureItem.LocalizedName == customFeature.LocalizedName)
                {
                    isExisted = true;
                    // Only the expression is copied from the given item; the stored item keeps its
                    // other settings.
                    featureItem.Expression = customFeature.Expression;
                    break;
                }
            }

            // If it is new feature info, add it to the feature infos list.
            if (!isExisted)
            {
                // The caller's own FeatureItem instance is appended, not a copy, so later changes
                // to that object show up in the element's selection.
                element.Metadata.ElementInfo.SelectedFeatures.Add(customFeature);
            }
        }

        /// <summary>
        /// Update the element measurements text using the new measurements.
        /// </summary>
        /// <param name="element">The graphic element whose measurement text will be updated by the new measurements.</param>
        /// <param name="measurements">The new measurements for update.</param>
        public static void UpdateMeasurementsText(GraphicElement element, IList<MeasureResult> measurements)
        {
            // By default the change is announced through the element's MeasurementText property.
            UpdateMeasurementsText(element, measurements, true);
        }

        /// <summary>
        /// Update the element measurements text using the new measurements.
        /// </summary>
        /// <param name="element">The graphic element whose measurement text will be updated by the new measurements.</param>
        /// <param name="measurements">The new measurements for update.</param>
        /// <param name="isChangeNotified">is true that notify element, otherwise not notify element.</param>
        public static void UpdateMeasurementsText(GraphicElement element, IList<MeasureResult> measurements, bool isChangeNotified)
        {
            // Check for the parameter validity.
            if (element != null)
            {
                // If a specialized measurements text update is specified for this element, change measurements text by it.
                IMeasurementTextUpdate measurementsTextUpdate = GetSpecialMeasurementTextUpdate(element);
                // Circle-type and multi-caliper elements build their own label from the same
                // measurements and flag. The generic "name value unit" lines below do not apply to
                // them.
                if (measurementsTextUpdate != null)
                {
                    measurementsTextUpdate.SetMeasurementsText(element, measurements, isChangeNotified);
                }
                else
                {
                    // A null or empty list gives an empty string, which clears the label.
                    string measurementText = GetMeasurementsText(measurements);
                    if (isChangeNotified)
                    {
                        //Notify this event can let the UI knows the measurement changed.
                        element.MeasurementText = measurementText;
                    }
                    else
                    {
                        // The text is updated without raising the change notification, so no
                        // listener is told the label changed.
                        element.SetMeasurementTextWithoutNotification(measurementText);
                    }
                }
            }
        }

        /// <summary>
        /// Format the measurements to measurement text.
        /// </summary>
        /// <param name="measurements">The measurements to be formatted to text.</param>
        /// <returns>The measurements text for the input measurements.</returns>
        public static string GetMeasurementsText(IList<MeasureResult> measurements)
        {
            // Empty unless there is at least one display-enabled result.
            string retMeasurementText = string.Empty;

            // Get the measurement text from the measurements.
            if (measurements != null && measurements.Count > 0)
            {
                // Use double string format here.
                int decimalPlaces = ProcessingGlobals.Instance.TableDecimalPlaces;
                // The number format is derived from the global TableDecimalPlaces setting, so
                // labels and tables round double values the same way. It applies to double values
                // only.
                string doubleFormat = StringFormatHelper.DoubleStringFormat(decimalPlaces);

                // Iterate the measurements.
                foreach (MeasureResult measurement in measurements)
                {
                    // Results whose display is disabled are left out entirely; they do not even
                    // get an empty line.
                    if (measurement.IsDisplayEnabled)
                    {
                        string value = string.Empty;
                        // A null value gives an empty value part. For example, a result named
                        // Length with unit µm then reads "Length  µm", with two spaces.
                        if (measurement.Value != null)
                        {
                            // use double string format here.
                            if (measurement.Value is double)
                            {
                                double doubleValue = (double)measurement.Value;
                                // The current culture picks the decimal separator. For example,
                                // 12.5 shows as "12,5" under a culture that uses a comma.
                                value = doubleValue.ToString(doubleFormat, CultureInfo.CurrentCulture);
                            }
                            else
                            {
                                // Non-double values, such as integers or the flattened per-channel
                                // entries that are not doubles, use their own ToString without the
                                // decimal setting.
                                value = measurement.Value.ToString();
                            }
                        }
                        // Each line is "localized name, space, value, space, unit, newline". For
                        // example, a result Length 12.3456 µm with a format of two decimals
                        // becomes "Length 12.35 µm".
                        retMeasurementText = retMeasurementText + measurement.LocalizedName + " " +
                            value + " " + measurement.Unit + "\n";
                    }
                }
                if (!string.IsNullOrEmpty(retMeasurementText))
                {
                    // Only the trailing newline after the last line is trimmed, so the label has
                    // no empty final line.
                    retMeasurementText = retMeasurementText.TrimEnd(new char[] { '\n' });
                }
            }

            return retMeasurementText;
        }

        /// <summary>
        /// Get the measurements from the element.
        /// </summary>
        /// <param name="element">The element to get measurements.</param>
        /// <returns>The measurements from the element.</returns>
        public static IList<MeasureResult> GetMeasurements(GraphicElement element)
        {
            // Get measurements from element.
            if (element == null || !element.Metadata.HasMeasure || 
                !element.Metadata.AdditionalValues.Contains("Measurements"))
            {
                // Null if the element is missing, HasMeasure is false, or there is no
                // "Measurements" entry. An element cleared with SetMeasurements(null) therefore
                // returns null.
                return null;
            }

            CombinedMetadata measurementInfo = element.Metadata.AdditionalValues["Measurements"];
            MetadataListItemCollection metadataList = measurementInfo.List;

            // If measurement metadata is empty, return none.
            if (metadataList == null || metadataList.Count == 0)
            {
                // An entry with no items also gives null, so callers need not tell "never
                // measured" apart from "measured to an empty list".
                return null;
            }

            List<MeasureResult> measurements = new List<MeasureResult>();
            foreach (MetadataListItem metadataListItem in metadataList)
            {
                // Items that are not MeasureResult are skipped.
                MeasureResult measurement = metadataListItem.Value as MeasureResult;
                if (measurement != null)
                {
                    // The list is new, but its items are the stored MeasureResult objects
                    // themselves, so changing them changes the element's stored results;
                    // SetMeasurementsInNewScaling relies on this.
                    measurements.Add(measurement);
                }
            }

            // The list is never empty at this point only if at least one item was a MeasureResult;
            // otherwise an empty list is returned.
            return measurements;
        }

        /// <summary>
        /// Clones the measurements.
        /// </summary>
        /// <param name="measurements">The measurements.</param>
        /// <returns>The list of measureResult cloned </returns>
        public static IList<MeasureResult> CloneMeasurements(IList<MeasureResult> measurements)
        {
            // A null input gives null, not an empty list.
            if (measurements != null)
            {
                List<MeasureResult> retMeasurements = new List<MeasureResult>();
                foreach (MeasureResult measurement in measurements)
                {
                    // Each result is cloned through MeasureResult.Clone, so the returned objects
                    // can be changed without touching the stored ones.
                    retMeasurements.Add(measurement.Clone());
                }
                return retMeasurements;
            }
            return null;
        }

        /// <summary>
        /// Add measurements to element without broken anything.
        /// </summary>
        /// <param name="element">The element with measurements to update.</param>
        /// <param name="measurements">The new measurements needed to add.</param>
        public static void AddMeasurements(GraphicElement element, IList<MeasureResult> measurements)
        {
            // A null or empty new list leaves the stored results untouched; clearing is
            // SetMeasurements' job.
            if (element != null && measurements != null && measurements.Count > 0)
            {
                // Check for element info to add measurements.
                if (element.Metadata.ElementInfo == null)
                {
                    // Without ElementInfo there is no feature selection to merge against, so the
                    // new results are not stored at all.
                    return;
                }

                // Check for old element measurements.
                IList<MeasureResult> oldMeasurements = GetMeasurements(element);
                if (oldMeasurements == null)
                {
                    // With no earlier results, the new list is stored as is, with
                    // ReorderMeasurements still applied inside SetMeasurements.
                    SetMeasurements(element, measurements);
                    return;
                }

                // Old measurement and new measurement add operation.
                List<MeasureResult> addMeasurement = new List<MeasureResult>();

                Collection<FeatureItem> features = element.Metadata.ElementInfo.SelectedFeatures;
                foreach (MeasureResult oldMeasurement in oldMeasurements)
                {
                    // Each old result is reduced to its base feature name before it is compared
                    // with the selection.
                    string resultMeasurementTemp = oldMeasurement.Name;
                    // Remove channel information before dot if existing.
                    resultMeasurementTemp = resultMeasurementTemp.StartsWith("Ch", StringComparison.Ordinal) ?
                    resultMeasurementTemp.Substring(resultMeasurementTemp.IndexOf('.') + 1) : resultMeasurementTemp;

                    char[] separators = { '_' };
                    string[] result = resultMeasurementTemp.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                    if (result.GetLength(0) > 0)
                    {
                        // Only the text before the first underscore is kept, so "Mean_0" becomes
                        // "Mean". A name without an underscore is unchanged.
                        resultMeasurementTemp = result[0];
                    }

                    // Keep user defined features old measurements.
                    bool isKept = false;
                    if (oldMeasurement.IsUserDefined)
                    {
                        // User-defined results are kept whether or not they are still in the
                        // selection.
                        isKept = true;
                    }
                    else
                    {
                        foreach (FeatureItem item in features)
                        {
                            if (item.Name == resultMeasurementTemp)
                            {
                                // A non-user-defined old result survives only while its base name
                                // is still a selected feature; results of deselected features are
                                // dropped here.
                                isKept = true;

                                break;
                            }
                        }
                    }

                    if (isKept)
                    {
                        MeasureResult operationMeasurement = oldMeasurement;
                        foreach (MeasureResult newMeasurement in measurements)
                        {
                            if (oldMeasurement.Name == newMeasurement.Name)
                            {
                                // A kept old result is replaced by the new result with exactly the
                                // same full name, so it keeps its position in the list.
                                operationMeasurement = newMeasurement;
                                break;
                            }
                        }
                        // When no new result has that name, the old result is carried over
                        // unchanged.
                        addMeasurement.Add(operationMeasurement);
                    }
                }

                // Add the remaining new measurements to the kept old measurements.
                foreach (MeasureResult newMeasurement in measurements)
                {
                    // New results already placed by replacing an old one are skipped, so each new
                    // result appears once. The rest are appended after the kept ones.
                    if (!addMeasurement.Contains(newMeasurement))
                    {
                        addMeasurement.Add(newMeasurement);
                    }
                }

                // Reset the adjusted measurements.
                SetMeasurements(element, addMeasurement);
            }
        }

        /// <summary>
        /// Remove measurements from element without broken anything.
        /// </summary>
        /// <param name="element">The element with measurements to update.</param>
        /// <param name="selectedValidFeatures">The features whose measurements are removed.</param>
        public static void RemoveMeasurements(GraphicElement element, MeasurementFeatureInfoCollection selectedValidFeatures)
        {
            if (element == null || selectedValidFeatures == null)
            {
                // A null element or feature collection means there is nothing to remove.
                return;
            }
            IList<MeasureResult> measurements = GetMeasurements(element);
            if (measurements == null)
            {
                // An element with no stored results has nothing to remove.
                return;
            }
            List<MeasureResult> removeMeasurement = new List<MeasureResult>();
            foreach (MeasureResult measurement in measurements)
            {
                string resultMeasurementTemp = measurement.Name;
                // Remove channel information before dot if existing.
                resultMeasurementTemp = resultMeasurementTemp.StartsWith("Ch", StringComparison.Ordinal) ?
                resultMeasurementTemp.Substring(resultMeasurementTemp.IndexOf('.') + 1) : resultMeasurementTemp;

                char[] separators = { '_' };
                string[] result = resultMeasurementTemp.Split(separators, StringSplitOptions.RemoveEmptyEntries);
                if (result.GetLength(0) > 0)
                {
                    // Keeping only the part before the first underscore makes per-channel list
                    // entries such as "Mean_2" match the feature "Mean".
                    resultMeasurementTemp = result[0];
                }

                // Remove the old measurements of the selected features.
                bool isRemoved = false;
                foreach (MeasurementFeatureInfo item in selectedValidFeatures)
                {
                    // Matching is on the base name, so every channel's and every index's result
                    // for a selected feature is removed together.
                    if (item.Name == resultMeasurementTemp)
                    {
                        isRemoved = true;

                        break;
                    }
                }
                if (!isRemoved)
                {
                    // Despite its name, removeMeasurement collects the results to keep.
                    removeMeasurement.Add(measurement);
                }
            }

            // The label text is deliberately not refreshed, because the caller adds the new
            // results right after and that update refreshes it. If everything was removed, an
            // empty list is stored, which keeps HasMeasure true while GetMeasurements returns
            // null.
            SetMeasurements(element, removeMeasurement, false);
        }

        /// <summary>
        /// Gets the special measurer.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The measurer that needed to measure special graphic element category if availiable.</returns>
        public static IMeasure GetSpecialMeasurer(GraphicElement element)
        {
            if (element != null)
            {
            // The choice rests only on the element's Category string, and a new measurer is built
            // on every call.
            switch (element.Category)
            {
                case "ProfileGraphics":
                    // The element is cast to the matching graphics type with as, so the measurer
                    // is bound to this element instance.
                    return new ProfileMeasurer(element as ProfileGraphics);

                case "RectangleProfileGraphics":
                    return new RectangleProfileMeasurer(element as RectangleProfileGraphics);

                case "PointsRelativeGraphics":
                    return new PointsRelativeMeasurer(element as PointsRelativeGraphics);

                default:
                    break;
            }
            }
            // Null means the element goes through the general IntMeasurer path.
            return null;
        }

        /// <summary>
        /// Gets the special measurement text updater.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The updater that needed to update the measurement text for special graphic element category if availiable.</returns>
        public static IMeasurementTextUpdate GetSpecialMeasurementTextUpdate(GraphicElement element)
        {
            if (element != null)
            {
                // Four circle categories share one text updater and two multi-point categories
                // share another; a new updater is built on every call.
                switch (element.Category)
                {
                    case "CircleGraphics":
                    case "InOutCircleGraphics":
                    case "OutInCircleGraphics":
                    case "PointsCircleGraphics":
                        return new CircleMeasurementsTextUpdate();

                    case "MultiCalipersGraphics":
                    case "MultiDistanceGraphics":
                        return new MultiCalipersMeasurementsTextUpdate();

                    default:
                        break;
                }
            }

            // Null sends the element to the generic GetMeasurementsText formatting.
            return null;
        }

        /// <summary>
        /// Sets the measurements in new scaling.
        /// </summary>
        /// <param name="imageDocument">The image document to be measured.</param>
        /// <param name="scaling">The new scaling.</param>
        public static void SetMeasurementsInNewScaling(ImageDocument imageDocument, Scaling scaling)
        {
            if (imageDocument == null || scaling == null)
            {
                // Null input skips rescaling altogether.
                return;
            }

            // The document's top-level layers and every metadata node's layers are merged into one
            // collection, so elements on all slices are rescaled.
            GraphicLayerCollection layers = new GraphicLayerCollection();

            // Add measurement layers of the image in the top subset.
            layers.Merge(imageDocument.Metadata.Layers);

            // Add measurement layers of the image in the subset collection.
            ImageMetadataNodeCollection subNodes = imageDocument.Metadata.MetadataNodes;
            foreach (ImageMetadataNode subNode in subNodes)
            {
                if (subNode.HasLayers)
                {
                    layers.Merge(subNode.Layers);
                }
            }

            // Collect all elements, which have measurements, are in the image accessor.
            List<GraphicElement> allElements = layers.GetAllElements();
            foreach (GraphicElement element in allElements)
            {
                // GetMeasurements returns the stored objects themselves, so the loop below changes
                // the element's results in place.
                IList<MeasureResult> measurements = GetMeasurements(element);
                if (measurements == null)
                {
                    continue;
                }

                // Update measurements in new scaling.
                foreach (MeasureResult measurement in measurements)
                {
                    // Every result, user-unit ones included, is reformatted with the new scaling's
                    // unit.
                    measurement.SetFormattedValue(scaling[ImageDimension.Unit]);
                }
                // Storing again runs ReorderMeasurements and, more importantly, refreshes the
                // label text so it shows the rescaled values.
                SetMeasurements(element, measurements);
            }

            // Collect all elements, which have measurements, for measure tool in measurement layer.
            InteractiveMeasurementRecorder recorder = InteractiveMeasurementRecorder.CreateMeasurementRecorder(imageDocument, false, null);
            if (recorder != null)
            {
                // Recorded measurements are reformatted in place only; records are not stored
                // again and no text is touched.
                foreach (InteractiveMeasurementRecord record in recorder.InteractiveMeasurementStorage.Records)
                {
                    if (record.Measurements == null)
                    {
                        continue;
                    }

                    // Update measurements in new scaling.
                    foreach (MeasureResult measurement in record.Measurements)
                    {
                        measurement.SetFormattedValue(scaling[ImageDimension.Unit]);
                    }
                }
            }
        }

        /// <summary>
        /// Get the measurement result from the measurer and added to the record.
        /// </summary>
        /// <param name="imageAccessor">The image accessor of the graphic element added to the record.</param>
        /// <param name="element">The graphic element added to the measurement record.</param>
        /// <param name="intMeasurer">The interactive measurer that used to measure image accessor. </param>
        /// <param name="measurements">The output parameter to return the measurement results.</param>
        private static void GetMeasurements(ImageAccessor imageAccessor, GraphicElement element, IntMeasurer intMeasurer, IList<MeasureResult> measurements)
        {
            // Check for the required parameters validity.
            if (intMeasurer == null || measurements == null ||
                intMeasurer.FeatureNames == null || intMeasurer.FeatureNames.Count <= 0 ||
                intMeasurer.FeatureNames.Count != intMeasurer.FeatureValues.Count)
            {
                // Names and values must be present and of equal count. The localized names, unit
                // types and units are then read with the same index, so the measurer's lists are
                // assumed to run in parallel.
                return;
            }

            // Add all the selected measurers result added to the measurements.
            for (int i = 0; i < intMeasurer.FeatureNames.Count; i++)
            {
                // A feature's value is either a single object or a List<double> holding several
                // values.
                object value = intMeasurer.FeatureValues[i];
                string measurementName = intMeasurer.FeatureNames[i];
                string measurementNameLocalized = intMeasurer.LocalizedFeatureNames[i];

                // Flatten the measurement if there are multiple channel measurement.
                List<double> valueList = value as List<double>;
                if (valueList != null)
                {
                    // Each entry in a list gets its own result with a "_k" suffix. For example,
                    // "Mean" with two values becomes "Mean_0" and "Mean_1", and RemoveMeasurements
                    // and AddMeasurements later strip the suffix again.
                    for (int k = 0; k < valueList.Count; k++)
                    {
                        // Create new measurement result.
                        MeasureResult measurement = new MeasureResult()
                        {
                            Name = measurementName + '_' + k,
                            LocalizedName = measurementNameLocalized + '_' + k,
                            DefaultValue = valueList[k],
                            MeasureUnitType = intMeasurer.FeatureUnitTypes[i],
                            MeasureUnit = intMeasurer.MeasureUnit,
                            IsDisplayEnabled = element.Metadata != null && element.Metadata.ElementInfo != null && 
                                IsFeatureDisplayEnabled(element.Metadata.ElementInfo.SelectedFeatures, measurementName),
                            IsUserDefined = element.Metadata == null || element.Metadata.ElementInfo == null || 
                                IsFeatureUserDefined(element.Metadata.ElementInfo.SelectedFeatures, measurementName)
                        };

                        // Compute the value with the unit if it is not user defined.
                        if (intMeasurer.FeatureUnitTypes[i] == MeasureUnitType.User)
                        {
                            // User-unit results keep the raw value and take the measurer's unit
                            // string; no scaling is applied.
                            measurement.Value = measurement.DefaultValue;
                            measurement.Unit = intMeasurer.FeatureUnits[i];
                        }
                        else
                        {
                            // Other results have Value and Unit set by SetFormattedValue from the
                            // unit of the accessor's scaling, so the calibration in force now
                            // determines the stored value.
                            measurement.SetFormattedValue(imageAccessor.Metadata.Scaling[ImageDimension.Unit]);
                        }

                        // The results are appended to the caller's list, which may already hold
                        // results from other channels or passes.
                        measurements.Add(measurement);
                    }
                }
                else
                {
                    // Create new measurement result.
                    MeasureResult measurement = new MeasureResult()
                    {
                        Name = measurementName,
                        LocalizedName = measurementNameLocalized,
                        DefaultValue = value,
                        MeasureUnitType = intMeasurer.FeatureUnitTypes[i],
                        MeasureUnit = intMeasurer.MeasureUnit,
                        IsDisplayEnabled = element.Metadata != null && element.Metadata.ElementInfo != null && 
                            IsFeatureDisplayEnabled(element.Metadata.ElementInfo.SelectedFeatures, measurementName),
                        IsUserDefined = element.Metadata == null || element.Metadata.ElementInfo == null || 
                            IsFeatureUserDefined(element.Metadata.ElementInfo.SelectedFeatures, measurementName)
                    };

                    // Compute the value with the unit if it is not user defined.
                    if (intMeasurer.FeatureUnitTypes[i] == MeasureUnitType.User)
                    {
                        // A user-unit single value is stored raw with its own unit.
                        measurement.Value = measurement.DefaultValue;
                        measurement.Unit = intMeasurer.FeatureUnits[i];
                    }
                    else
                    {
                        // A single value is formatted with the accessor's current scaling unit.
                        measurement.SetFormattedValue(imageAccessor.Metadata.Scaling[ImageDimension.Unit]);
                    }

                    // Display and user-defined flags are looked up by the plain feature name, not
                    // the suffixed or prefixed result name.
                    measurements.Add(measurement);
                }
            }
        }

        /// <summary>
        /// Gets the multi channels measurements using the specified image accessor, channel id, element, intMeasurer and updates the measurements.
        /// </summary>
        /// <param name="imageAccessor">The image accessor.</param>
        /// <param name="channelId">The channel id.</param>
        /// <param name="element">The element.</param>
        /// <param name="intMeasurer">The int measurer.</param>
        /// <param name="measurements">The measurements.</param>
        private static void GetMultiChannelsMeasurements(ImageAccessor imageAccessor, int channelId, GraphicElement element, IntMeasurer intMeasurer, IList<MeasureResult> measurements)
        {
            // Check for the required parameters' validity.
            if (intMeasurer == null || measurements == null ||
                intMeasurer.FeatureNames == null || intMeasurer.FeatureNames.Count <= 0 ||
                intMeasurer.FeatureNames.Count != intMeasurer.FeatureValues.Count)
            {
                // Same count requirement as the single-channel version; on a mismatch no result
                // from this channel is added.
                return;
            }

            // Display settings of the target channel.
            ChannelSettingCollection channels = imageAccessor.Metadata.DisplaySetting.Channels;

            // Add all the selected measurers result added to the measurements.
            for (int i = 0; i < intMeasurer.FeatureNames.Count; i++)
            {
                object value = intMeasurer.FeatureValues[i];

                // Flatten the measurement if there are multiple channel measurement.
                List<double> valueList = value as List<double>;
                if (valueList != null)
                {
                    // Per-channel list values are flattened with a "_k" suffix after the
                    // channel-prefixed name.
                    for (int k = 0; k < valueList.Count; k++)
                    {
                        // Create new measurement result.
                        MeasureResult measurement = new MeasureResult()
                        {
                            Name = "Channel_" + (channelId + 1) + "_" + channels[channelId].Name + '.' +
                                intMeasurer.FeatureNames[i] + '_' + k,
                            LocalizedName = Localizer.Instance.GetString("S_Channel", "Channel")
                                + "_" + (channelId + 1) + "_" +
                                    Localizer.Instance.GetString("S_" + channels[channelId].Name, channels[channelId].Name) +
                                    '.' + intMeasurer.LocalizedFeatureNames[i] + '_' + k,
                            DefaultValue = valueList[k],
                            MeasureUnitType = intMeasurer.FeatureUnitTypes[i],
                            MeasureUnit = intMeasurer.MeasureUnit,
                            IsDisplayEnabled = element.Metadata != null && element.Metadata.ElementInfo != null && 
                                IsFeatureDisplayEnabled(element.Metadata.ElementInfo.SelectedFeatures, intMeasurer.FeatureNames[i]),
                            IsUserDefined = element.Metadata == null || element.Metadata.ElementInfo == null || 
                                IsFeatureUserDefined(element.Metadata.ElementInfo.SelectedFeatures, intMeasurer.FeatureNames[i])
                        };

                        // Compute the value with the unit if it is not user defined.
                        if (intMeasurer.FeatureUnitTypes[i] == MeasureUnitType.User)
                        {
                            // User-unit values skip scaling, just as in the single-channel
                            // version.
                            measurement.Value = measurement.DefaultValue;
                            measurement.Unit = intMeasurer.FeatureUnits[i];
                        }
                        else
                        {
                            // The scaling comes from the full accessor's metadata, so all channels
                            // share one unit.
                            measurement.SetFormattedValue(imageAccessor.Metadata.Scaling[ImageDimension.Unit]);
                        }

                        measurements.Add(measurement);
                    }
                }
                else
                {
                    // Create new measurement result.
                    MeasureResult measurement = new MeasureResult()
                    {
                        Name = "Channel_" + (channelId + 1) + "_" + channels[channelId].Name + '.' +
                            intMeasurer.FeatureNames[i],
                        LocalizedName = Localizer.Instance.GetString("S_Channel", "Channel")
                            + "_" + (channelId + 1) + "_" +
                            Localizer.Instance.GetString("S_" + channels[channelId].Name, channels[channelId].Name) +
                            '.' + intMeasurer.LocalizedFeatureNames[i],
                        DefaultValue = value,
                        MeasureUnitType = intMeasurer.FeatureUnitTypes[i],
                        MeasureUnit = intMeasurer.MeasureUnit,
                        IsDisplayEnabled = element.Metadata != null && element.Metadata.ElementInfo != null && 
                            IsFeatureDisplayEnabled(element.Metadata.ElementInfo.SelectedFeatures, intMeasurer.FeatureNames[i]),
                        IsUserDefined = element.Metadata == null ||  element.Metadata.ElementInfo == null || 
                            IsFeatureUserDefined(element.Metadata.ElementInfo.SelectedFeatures, intMeasurer.FeatureNames[i])
                    };

                    // Compute the value with the unit if it is not user defined.
                    if (intMeasurer.FeatureUnitTypes[i] == MeasureUnitType.User)
                    {
                        // A user-unit single value is stored raw with its own unit.
                        measurement.Value = measurement.DefaultValue;
                        measurement.Unit = intMeasurer.FeatureUnits[i];
                    }
                    else
                    {
                        // Scaled single values depend on the calibration in force when this runs.
                        measurement.SetFormattedValue(imageAccessor.Metadata.Scaling[ImageDimension.Unit]);
                    }

                    measurements.Add(measurement);
                }
            }
        }

        /// <summary>
        /// Measures all image accessor's subsets and attaches their measure results to a measurement record.
        /// </summary>
        /// <param name="imageDocument">The specified image to be measured.</param>
        /// <param name="graphicLayerUsage">The graphic layer usage.</param>
        /// <returns>The record of the measured results.</returns>
        private static InteractiveMeasurementRecordCollection MeasureAllSubsets(ImageDocument imageDocument, string graphicLayerUsage)
        {
            // Check for the required parameters validity.
            if (imageDocument == null || string.IsNullOrEmpty(graphicLayerUsage))
            {
                // Null, not an empty collection, signals invalid input.
                return null;
            }

            // Create measurement recorder.
            InteractiveMeasurementRecorder measurementRecorder = InteractiveMeasurementRecorder.CreateMeasurementRecorder(imageDocument, false, null);
            if (measurementRecorder == null)
            {
                // Without a recorder nothing can be measured; the caller's table helper then
                // returns early on the null.
                return null;
            }

            // Whole measurement records added to this.
            InteractiveMeasurementRecordCollection measurementRecords = new InteractiveMeasurementRecordCollection();

            // Measures all the elements in the image accessor.
            SubsetBounds imageBounds = imageDocument.Bounds;

            // Traverse all z Stack.
            int startZ = imageBounds.StartZ;
            // endZ and endT are exclusive ends. For example, with StartZ 0, SizeZ 3, StartT 0 and
            // SizeT 2, six slice-and-time accessors are measured.
            int endZ = imageBounds.StartZ + imageBounds.SizeZ;
            
            // Traverse all time.
            int startT = imageBounds.StartT;
            int endT = imageBounds.StartT + imageBounds.SizeT;

            // Register the subset image accessor and measure it.
            for (int i = startZ; i < endZ; i++)
            {
                for (int j = startT; j < endT; j++)
                {
                    // Use a clone measurement record and get its subset bounds.
                    SubsetBounds subsetBounds = imageBounds.Clone();
                    // Z and time are narrowed to one index only where the dimension is valid;
                    // otherwise the clone keeps the document's extent for that dimension.
                    if (subsetBounds.GetValid(ImageDimension.Z))
                    {
                        subsetBounds.SetStart(ImageDimension.Z, i);
                        subsetBounds.SetSize(ImageDimension.Z, 1);
                    }

                    if (subsetBounds.GetValid(ImageDimension.T))
                    {
                        subsetBounds.SetStart(ImageDimension.T, j);
                        subsetBounds.SetSize(ImageDimension.T, 1);
                    }

                    // Create image accessor using the subset id and the subset bounds.
                    ImageAccessor imageAccessor = imageDocument.CreateAccessor(subsetBounds);

                    // Get all the measurement layers in the image accessor.
                    GraphicLayerCollection layers = GetLayersFromImageAccessor(imageAccessor, graphicLayerUsage);
                    if (layers != null)
                    {
                        // Collect all elements, which have measurements, are in the image accessor.
                        List<GraphicElement> allElements = layers.GetAllElements();

                        foreach (GraphicElement element in allElements)
                        {
                            // Hidden elements produce no row.
                            if (!element.IsMeasurementVisible)
                            {
                                // If the element is not measurement visible, do not measure it.
                                continue;
                            }

                            // Measure the element and return the measurement result.
                            IList<MeasureResult> measurements = measurementRecorder.MakeMeasurementWithoutElementChange(imageAccessor, element, GraphicEditFlags.AllGraphicPositionMask, false);

                            // Wrap the each element measurement results and its subset bounds with measurement record.
                            if (measurements != null && measurements.Count > 0)
                            {
                                // Only elements with results become records. The bounds are cloned
                                // again because subsetBounds is the per-iteration object used by
                                // the accessor.
                                measurementRecords.Add(new InteractiveMeasurementRecord()
                                {
                                    ElementUniqueName = element.Name,
                                    Measurements = measurements,
                                    SubsetBounds = subsetBounds.Clone()
                                });
                            }
                        }
                    }
                }
            }

            // Return the whole measurement records.
            return measurementRecords;
        }

        /// <summary>
        /// Gets the image accessor's layers with the specified graphic layer usage.
        /// </summary>
        /// <param name="imageAccessor">The image.access.</param>
        /// <param name="graphicLayerUsage">The graphic layer usage.</param>
        /// <returns>The image accessor's layers with the specified graphic layer usage.</returns>
        internal static GraphicLayerCollection GetLayersFromImageAccessor(ImageAccessor imageAccessor, string graphicLayerUsage)
        {
            // Check for the parameters validity.
            if (imageAccessor == null || imageAccessor.Container == null || string.IsNullOrEmpty(graphicLayerUsage))
            {
                // A null accessor, a missing container or an empty usage gives null, and the
                // caller then skips that slice.
                return null;
            }

            // Get all the metadata nodes in the specified image accessor.
            ImageMetadataNodeCollection metadataNodes = imageAccessor.Container.Metadata.MetadataNodes.
                GetSubset(imageAccessor.Bounds);

            // Merge all the metadata nodes into a image metadata node.
            GraphicLayerCollection layers = new GraphicLayerCollection();
            foreach (ImageMetadataNode metadataNode in metadataNodes)
            {
                if (metadataNode.HasLayers)
                {
                    // Layers from the matching nodes are merged into one collection before the
                    // image-level layers are added.
                    layers.Merge(metadataNode.Layers);
                }
            }

            // Since the collect layer function needed only
            // the document as a parameter, it is necessary to
            // merge the layers on the image level explictly.
            layers.Merge(imageAccessor.Container.Metadata.Layers);

            // Find the measurement layers.
            return layers.FindLayers(graphicLayerUsage);
        }

        /// <summary>
        /// Measurement table helper that measurement record class to data table.
        /// </summary>
        private static class MeasurementTableHelper
        {
            /// <summary>
            /// Measure the specified measurement record map to the specified data table.
            /// </summary>
            /// <param name="measurementRecords">The measurement records that contain multiple measurement results.</param>
            /// <param name="tableDocument">The data table used to measure the specified measurement record.</param>
            public static TableDocument MeasureToTable(IList<InteractiveMeasurementRecord> measurementRecords, TableDocument tableDocument)
            {
                if (measurementRecords == null)
                {
                    // Null records, which happens when MeasureAllSubsets failed, leave the table
                    // untouched.
                    return null;
                }

                // Set the page index and page size to invalid.
                if (tableDocument == null)
                {
                    return null;
                }
                // The view's paging is reset before columns and rows are added.
                tableDocument.TableConfigView.Init(0, 0);

                // New columns from the specified measurement record.
                SetTableColumnsFromMeasurementRecords(tableDocument, measurementRecords);

                // Set the values from the measurement records to the table columns whether they have the measurements results or not.
                List<string> tableColumnNames = tableDocument.AccessDataView.GetColumnKeys();

                // Add new data row to the data table using the record values.
                foreach (InteractiveMeasurementRecord measurementRecord in measurementRecords)
                {
                    // One row of feature values corresponding to the table column names.
                    object[] rowFeatureValues = new object[tableColumnNames.Count];
                    // Columns a record has no result for stay null in its row.
                    GetMeasurementsValues(tableColumnNames, measurementRecord, rowFeatureValues);

                    // Put a new row to the data table.
                    tableDocument.AccessDataView.AddDataRow(rowFeatureValues);
                }

                // Return the table document.
                return tableDocument;
            }

            /// <summary>
            /// Sets the table columns using the specified measurement records.
            /// </summary>
            /// <param name="tableDocument">The table document.</param>
            /// <param name="measurementRecords">The measurement records.</param>
            private static void SetTableColumnsFromMeasurementRecords(TableDocument tableDocument, IList<InteractiveMeasurementRecord> measurementRecords)
            {
                // With no records, not even the Name column is added.
                if (tableDocument != null && measurementRecords != null && measurementRecords.Count > 0)
                {
                    // Add name column.
                    string nameStr = Localizer.Instance.GetString("S_Name", "Name");
                    // AddTableColumn skips names already in the table, so calling this repeatedly
                    // does not duplicate columns.
                    AddTableColumn(tableDocument, "Name", nameStr, typeof(string), string.Empty);

                    // A Time column is added when any record has a valid time dimension.
                    if (IsTimeLapse(measurementRecords))
                    {
                        // Add Time column.
                        AddTableColumn(tableDocument, "Time", Localizer.Instance.GetString("S_Time", "Time"), typeof(int), string.Empty);
                    }

                    // A Z-Position column is added when any record has a valid Z dimension.
                    if (IsZStack(measurementRecords))
                    {
                        // Add Z-Position column.
                        AddTableColumn(tableDocument, "Z-Position", Localizer.Instance.GetString("S_Z-Position", "Z-Position"), typeof(int), string.Empty);
                    }

                    foreach (InteractiveMeasurementRecord measurementRecord in measurementRecords)
                    {
                        if (measurementRecord.Measurements != null)
                        {
                            // Add measurements.
                            foreach (MeasureResult measurement in measurementRecord.Measurements)
                            {
                                // Columns follow the first-seen order of result names across
                                // records, and a name seen again is skipped.
                                AddNewMeasurementColumn(tableDocument, measurement);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Determines whether this file is from time lapse or multiple scale.
            /// </summary>
            /// <param name="measurementRecords">The measurement records.</param>
            /// <returns>
            ///   <c>true</c> if this instance is time lapse; otherwise, <c>false</c>.
            /// </returns>
            private static bool IsTimeLapse(IList<InteractiveMeasurementRecord> measurementRecords)
            {
                // No records means not time-lapse.
                if (measurementRecords == null || measurementRecords.Count < 1)
                {
                    return false;
                }

                foreach (InteractiveMeasurementRecord measurementRecord in measurementRecords)
                {
                    // The first record with a valid T is enough for a Time column.
                    if (measurementRecord.SubsetBounds.ValidT)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Determines whether this file is from Z stack file.
            /// </summary>
            /// <param name="measurementRecords">The measurement records.</param>
            /// <returns>
            ///   <c>true</c> if this instance is from Z stack file; otherwise, <c>false</c>.
            /// </returns>
            private static bool IsZStack(IList<InteractiveMeasurementRecord> measurementRecords)
            {
                // No records means not a Z-stack.
                if (measurementRecords == null || measurementRecords.Count < 1)
                {
                    return false;
                }

                foreach (InteractiveMeasurementRecord measurementRecord in measurementRecords)
                {
                    // The first record with a valid Z is enough for a Z-Position column.
                    if (measurementRecord.SubsetBounds.ValidZ)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Add table column to the specified source data table.
            /// </summary>
            /// <param name="tableDocument">The source data table.</param>
            /// <param name="columnName">Column name.</param>
            /// <param name="columnCaption">Column caption.</param>
            /// <param name="columnDataType">Column data type.</param>
            /// <param name="columnUnit">Column unit.</param>
            private static void AddTableColumn(TableDocument tableDocument, string columnName,
                string columnCaption, Type columnDataType, string columnUnit)
            {
                // An existing column of that name is left as it is, type and caption included.
                if (tableDocument != null && !tableDocument.Columns.Contains(columnName))
                {
                    DataColumn dataColumn = tableDocument.Columns.Add(columnName);
                    dataColumn.Caption = columnCaption;
                    dataColumn.ColumnName = columnName;
                    dataColumn.DataType = columnDataType;
                    // The unit is set through the table's config view, keyed by the same column
                    // name.
                    tableDocument.TableConfigView.Columns[columnName].ColumnUnit = columnUnit;
                }
            }

            /// <summary>
            /// Adds new measurement column to the specified source data table.
            /// </summary>
            /// <param name="tableDocument">The source data table.</param>
            /// <param name="measurement">The measurement result.</param>
            private static void AddNewMeasurementColumn(TableDocument tableDocument, MeasureResult measurement)
            {
                // The first result seen for a name fixes the column. Later records with the same
                // name only fill values.
                if (tableDocument != null && measurement != null && !tableDocument.Columns.Contains(measurement.Name))
                {
                    DataColumn dataColumn = null;
                    if (measurement.Value != null)
                    {
                        Type type = measurement.Value.GetType();
                        // The column type comes from the first value's runtime type. For example,
                        // a double value gives a double column.
                        dataColumn = tableDocument.Columns.Add(measurement.Name, type);
                        tableDocument.TableConfigView.Columns[measurement.Name].ColumnUnit = measurement.Unit;
                    }
                    else
                    {
                        // A result whose value is null gets a default DataColumn, whose type is
                        // string, and no unit.
                        dataColumn = tableDocument.Columns.Add(measurement.Name);
                    }
                    // The caption shows the localized name, while the column name stays the stable
                    // result name.
                    dataColumn.Caption = measurement.LocalizedName;
                }
            }

            /// <summary>
            /// Gets the measurement values by the measurement record to each table column.
            /// </summary>
            /// <param name="tableColumnNames">The table column names.</param>
            /// <param name="measurementRecord">The measurements results in the measurement record.</param>
            /// <param name="featureValues">The output parameter to return the measurement result.</param>
            /// <returns>True if successful, false otherwise.</returns>
            private static bool GetMeasurementsValues(List<string> tableColumnNames, InteractiveMeasurementRecord measurementRecord, object[] featureValues)
            {
                if (tableColumnNames == null || measurementRecord == null || featureValues == null)
                {
                    return false;
                }

                // Iterate all the table column names.
                for (int i = 0; i < tableColumnNames.Count; i++)
                {
                    // The three fixed columns are filled from the record itself, not from its
                    // measurements.
                    if (tableColumnNames[i] == "Name")
                    {
                        featureValues[i] = measurementRecord.ElementUniqueName;
                    }
                    else if (tableColumnNames[i] == "Time")
                    {
                        // Time is shown one-based, so StartT 0 appears as 1.
                        featureValues[i] = measurementRecord.SubsetBounds.StartT + 1;
                    }
                    else if (tableColumnNames[i] == "Z-Position")
                    {
                        // Z is shown one-based, so StartZ 4 appears as 5.
                        featureValues[i] = measurementRecord.SubsetBounds.StartZ + 1;
                    }
                    else
                    {
                        IList<MeasureResult> measurements = measurementRecord.Measurements;
                        if (measurements != null)
                        {
                            foreach (MeasureResult measurement in measurements)
                            {
                                // The first result whose name matches the column wins. Columns
                                // with no match, including columns the table had beforehand, stay
                                // null.
                                if (measurement != null && measurement.Name == tableColumnNames[i])
                                {
                                    featureValues[i] = measurement.Value;
                                    break;
                                }
                            }
                        }
                    }
                }

                // True whenever the inputs are non-null, whether or not any value was found.
                return true;
            }
        }
    }
}
