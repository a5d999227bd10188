/*
 * Static helpers that link graphic elements drawn on an image to their stored measurement records.
 * GetRenderGeometry turns an element's outline and any inner regions into frozen WPF geometry.
 * IsRecordChanged compares that geometry and the element's selected features against a record to
 * decide whether the measurement must be redone. The name-based helpers relabel and reorder
 * MeasureResult lists so they follow the order of the selected features. The intersection helpers
 * decide, per scene or other dimension, whether a rectangle or element overlaps actual image data.
 * All methods are stateless and touch only the objects passed in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlelio.Micro.Graphics;
using CyriTix;
using Zenlelio.Micro.Metadata;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Zenlelio.Micro.Reflection;

namespace Zenlelio.Micro.Analyzing.InteractiveMeasurement
{
    public static class InteractiveMeasurementHelper
    {
        #region Static Methods

        public static bool SupportPixelType(PixelType pixelType)
        {
            return (pixelType != PixelType.Bit)
                && (pixelType != PixelType.Int8);
        }

        /// <summary>
        /// Builds a new SelectedFeatures from the element's stored FeatureItems, converting each
        /// through FeatureHelper.GetSelectedFeatureInfo in stored order. It returns null, not an
        /// empty object, when the element is null, has no ElementInfo or has no selected features,
        /// so callers can treat null as "nothing selected". element.Metadata itself is assumed
        /// non-null.
        /// </summary>
        public static SelectedFeatures GetSelectedFeatures(GraphicElement element)
        {
            if (element != null && element.Metadata.ElementInfo != null
                && element.Metadata.ElementInfo.SelectedFeatures.Count > 0)
            {
                SelectedFeatures result = new SelectedFeatures();
                // Copying into an array first means the loop runs over a snapshot rather than the
                // live collection.
                FeatureItem[] features = new FeatureItem[element.Metadata.ElementInfo.SelectedFeatures.Count];
                element.Metadata.ElementInfo.SelectedFeatures.CopyTo(features, 0);

                foreach (FeatureItem feature in features)
                {
                    result.Features.Add(FeatureHelper.GetSelectedFeatureInfo(feature));
                }
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the render geometry, this geometry may be a composite geometry(has inner regions).
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns></returns>
        public static Geometry GetRenderGeometry(GraphicElement element)
        {
            // The outer outline comes from GetPoints; inner regions exist only when the element
            // implements IHasInnerRegions.
            if (element != null)
            {
                IList<Point> polygonPoints = element.GetPoints();
                IHasInnerRegions hasInnerRegionsElement = element as IHasInnerRegions;
                IList<ObservablePointCollection> innnerRegionPoints = hasInnerRegionsElement != null 
                    ? hasInnerRegionsElement.GetInnerRegionsPoints() 
                    : null;

                Geometry renderGeometry = CreateGeometryFromPoints(polygonPoints);

                // With inner regions, the outer and inner outlines are combined in a
                // GeometryGroup. Its default EvenOdd fill rule leaves each inner region as a hole
                // when filled. If the outer outline produced no geometry, the group holds only the
                // inner ones.
                if (innnerRegionPoints != null && innnerRegionPoints.Count > 0)
                {
                    GeometryGroup group = new GeometryGroup();
                    if (renderGeometry != null)
                    {
                        group.Children.Add(renderGeometry);
                    }

                    Geometry innnerRegionGeometry;
                    foreach (ObservablePointCollection innnerPoints in innnerRegionPoints)
                    {
                        innnerRegionGeometry = CreateGeometryFromPoints(innnerPoints);
                        if (innnerRegionGeometry != null)
                        {
                            group.Children.Add(innnerRegionGeometry);
                        }
                    }

                    // Freezing makes the result immutable and usable from other threads, so it can
                    // be stored in a record and compared later.
                    group.Freeze();
                    return group;
                }
                else
                {
                    if (renderGeometry != null)
                    {
                        renderGeometry.Freeze();
                    }
                    // Without inner regions the single outline is returned as is, or null when the
                    // element has no points.
                    return renderGeometry;
                }
            }

            return null;
        }

        /// <summary>
        /// Creates the geometry from points.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns></returns>
        public static Geometry CreateGeometryFromPoints(IList<Point> points)
        {
            // Null or empty input yields null, and GetRenderGeometry skips such results.
            if (points != null && points.Count > 0)
            {
                // A figure is closed only when the last point exactly repeats the first. For
                // example, (0,0),(5,0),(5,5),(0,0) closes, while (0,0),(5,0),(5,5) stays an open
                // polyline.
                bool isClosed = (points[0] == points[points.Count - 1]);

                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext context = streamGeometry.Open())
                {
                    // The figure is marked filled whether or not it is closed.
                    context.BeginFigure(points[0], true, isClosed);
                    context.PolyLineTo(points, true, true);
                }

                streamGeometry.Freeze();
                return streamGeometry;
            }

            return null;
        }

        /// <summary>
        /// Searches the document's own graphic layers first. Only if nothing matches there does it
        /// search the layers of each direct child metadata node. The first element whose UniqueName
        /// equals the given name (ordinal, case-sensitive string equality) wins. A null document or
        /// no match returns null.
        /// </summary>
        public static GraphicElement FindElement(ImageDocument imageDocument, string elementUniqueName)
        {
            GraphicElement result = null;

            if (imageDocument != null)
            {
                result = FindElement(imageDocument.Metadata.Layers, elementUniqueName);
                if (result == null)
                {
                    result = FindElement(imageDocument.Metadata.MetadataNodes, elementUniqueName);
                }
            }

            return result;
        }

        /// <summary>
        /// Layers are scanned in order, and elements within each layer in order, so with duplicate
        /// names the earliest element is returned.
        /// </summary>
        public static GraphicElement FindElement(
            GraphicLayerCollection layers, 
            string elementUniqueName)
        {
            if (layers != null)
            {
                foreach (GraphicLayer layer in layers)
                {
                    foreach (GraphicElement element in layer.Elements)
                    {
                        if (element.UniqueName == elementUniqueName)
                        {
                            return element;
                        }
                    }
                }
            }

            return null;
        }

        public static GraphicElement FindElement(
            ImageMetadataNodeCollection metadataNodes, 
            string elementUniqueName)
        {
            // Only one level is searched: each node's own layers, not nodes nested beneath it.
            if (metadataNodes != null)
            {
                GraphicElement element;
                foreach (ImageMetadataNode node in metadataNodes)
                {
                    element = FindElement(node.Layers, elementUniqueName);
                    if (element != null)
                    {
                        return element;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the features in current whose Name does not appear in old. When old is null,
        /// current's own Features collection is returned rather than a copy. Both null returns
        /// null, and current null with old present also returns null. Example: old {Area,
        /// Perimeter} and current {Area, Max} give {Max}.
        /// </summary>
        public static MeasurementFeatureInfoCollection FindNewSelectedFeatures(
            SelectedFeatures currentSelectedFeatures,
            SelectedFeatures oldSelectedFeatures)
        {
            if (oldSelectedFeatures == null)
            {
                if (currentSelectedFeatures == null)
                {
                    return null;
                }

                return currentSelectedFeatures.Features;
            }
            else if (currentSelectedFeatures != null)
            {
                MeasurementFeatureInfoCollection newMeasurementFeatures =
                    new MeasurementFeatureInfoCollection();
                bool isSameFeature;

                foreach (MeasurementFeatureInfo currentItem in currentSelectedFeatures.Features)
                {
                    isSameFeature = false;
                    // Linear scan per item, so the cost is current count times old count.
                    foreach (MeasurementFeatureInfo oldItem in oldSelectedFeatures.Features)
                    {
                        if (oldItem.Name == currentItem.Name)
                        {
                            isSameFeature = true;
                            break;
                        }
                    }

                    if (!isSameFeature)
                    {
                        newMeasurementFeatures.Add(currentItem);
                    }
                }

                return newMeasurementFeatures;
            }

            return null;
        }

        /// <summary>
        /// Updates the record measurements names according to selected features.
        /// In some cases, the name of the measurement is not the same of the name of the measurement feature.
        /// For example, the measurement result of intensity line profile measurements #Left.Max is "Left.Max".
        /// This method updates measurement localizedName to the feature localized name.
        /// </summary>
        /// <param name="selectedFeatures">The selected features.</param>
        /// <param name="measurements">The measurements.</param>
        public static void UpdateRecordMeasurementsNames(
            SelectedFeatures selectedFeatures,
            IList<MeasureResult> measurements)
        {
            if (selectedFeatures == null || measurements == null)
            {
                return;
            }

            // Every measurement is tested against every feature. A measurement matching in one of
            // three name forms gets its LocalizedName rebuilt from the feature's NameLocalized.
            for (int i = 0; selectedFeatures != null && i < selectedFeatures.Features.Count; i++)
            {
                var feature = selectedFeatures.Features[i];
                if (feature != null)
                {
                    for (int j = 0; measurements != null && j < measurements.Count; j++)
                    {
                        var result = measurements[j];
                        if (result != null)
                        {
                            // Exact match: the whole localized name is replaced.
                            if (result.Name == feature.Name)
                            {
                                result.LocalizedName = feature.NameLocalized;
                            }
                            else if (result.Name.EndsWith("." + feature.Name, StringComparison.Ordinal))
                            {
                                // Dotted form: LocalizedName is cut just after its first '.' and
                                // the feature's localized name is appended. Example: LocalizedName
                                // "Left.Max" with feature "Max" localized as "Maximum" gives index
                                // 5, value "Left." and result "Left.Maximum". If LocalizedName has
                                // no '.', index is 0 and the result is just the localized feature
                                // name.
                                int index = result.LocalizedName.IndexOf('.') + 1;
                                string value = result.LocalizedName.Remove(index);
                                result.LocalizedName = value.Insert(index, feature.NameLocalized);
                            }
                            else if (result.Name.StartsWith(feature.Name + "_", StringComparison.Ordinal))
                            {
                                // Underscore form: the text from the last '_' of LocalizedName
                                // onward is kept and prefixed with the feature's localized name.
                                // Example: Name and LocalizedName "Sd_Left" with feature "Sd"
                                // localized as "Deviation" give value "_Left" and result
                                // "Deviation_Left".
                                int index = result.LocalizedName.LastIndexOf('_');
                                string value = result.LocalizedName.Substring(index);
                                result.LocalizedName = feature.NameLocalized + value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the geometry is changed.
        /// </summary>
        /// <param name="geometry1">The geometry1.</param>
        /// <param name="geometry2">The geometry2.</param>
        /// <returns>
        ///   <c>true</c> if the geometry is changed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsGeometryChanged(Geometry geometry1, Geometry geometry2)
        {
            // Two non-null geometries are compared by bounding box, then by area. Equal bounds
            // together with equal area count as unchanged; individual points are not compared.
            if (geometry1 != null && geometry2 != null)
            {
                if (geometry1.Bounds != geometry2.Bounds)
                {
                    // diff bounds, the geometry has changed definitely.
                    return true;
                }

                // GetArea results are compared with exact floating-point inequality, so any
                // difference, however small, counts as a change.
                if (geometry1.GetArea() != geometry2.GetArea())
                {
                    return true;
                }

                return false;
            }
            else if ((geometry1 == null) ^ (geometry2 == null))
            {
                // Exactly one null counts as changed; both null fall through to false.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is selected features changed] [the specified selected features1].
        /// </summary>
        /// <param name="selectedFeatures1">The selected features1.</param>
        /// <param name="selectedFeatures2">The selected features2.</param>
        /// <returns>
        ///   <c>true</c> if [is selected features changed] [the specified selected features1]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSelectedFeaturesChanged(
            SelectedFeatures selectedFeatures1,
            SelectedFeatures selectedFeatures2)
        {
            // The sets are unchanged only when both have the same count and every feature in the
            // first finds a same-named partner in the second. The partner must be built-in in both
            // sets, or user-defined in both with an equal Expression. Order is ignored: {Area,
            // Perimeter} against {Perimeter, Area} is unchanged. A user-defined feature whose
            // expression changed, or one switching between built-in and user-defined, counts as
            // changed.
            if (selectedFeatures1 != null && selectedFeatures2 != null)
            {
                if (selectedFeatures1.Features.Count == selectedFeatures2.Features.Count)
                {
                    int sameFeaturesCount = 0;
                    for (int i = 0; selectedFeatures1 != null && i < selectedFeatures1.Features.Count; i++)
                    {
                        var feature1 = selectedFeatures1.Features[i];
                        if (feature1 != null)
                        {
                            for (int j = 0; selectedFeatures2 != null && j < selectedFeatures2.Features.Count; j++)
                            {
                                var feature2 = selectedFeatures2.Features[j];
                                if (feature2 != null && feature1.Name == feature2.Name)
                                {
                                    if ((feature1.IsUserDefined && feature2.IsUserDefined
                                        && feature1.Expression == feature2.Expression)
                                        || (!feature1.IsUserDefined && !feature2.IsUserDefined))
                                    {
                                        // The break stops at the first qualifying partner, so each
                                        // feature1 adds at most one to the count.
                                        sameFeaturesCount++;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A null entry in the first set is never counted, so it makes the sets differ.
                    if (selectedFeatures1 != null && sameFeaturesCount == selectedFeatures1.Features.Count)
                    {
                        return false;
                    }
                }

                return true;
            }
            else if ((selectedFeatures1 == null) ^ (selectedFeatures2 == null))
            {
                // One null and one non-null counts as changed; both null does not.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Relabels the results in place first, then returns a new list ordered by features.
        /// Relabelling writes only LocalizedName, and reordering matches on Name, so the two steps
        /// do not interfere.
        /// </summary>
        public static IList<MeasureResult> SynchronizeMeasurementsWithFeatures(
            SelectedFeatures selectedFeatures,
            IList<MeasureResult> measurements)
        {
            UpdateRecordMeasurementsNames(selectedFeatures, measurements);

            return ReorderMeasurements(selectedFeatures, measurements);
        }

        /// <summary>
        /// Reads the element's measurements and selected features, reorders them, and writes the
        /// list back through FeatureMeasurer.SetMeasurements. Measurements matching no selected
        /// feature are therefore dropped from the element. If the element has no selected features,
        /// the list is written back unchanged.
        /// </summary>
        public static void ReorderMeasurements(GraphicElement element)
        {
            IList<MeasureResult> measurements = FeatureMeasurer.GetMeasurements(element);
            SelectedFeatures selectedFeatures = GetSelectedFeatures(element);
            FeatureMeasurer.SetMeasurements(element, ReorderMeasurements(selectedFeatures, measurements));
        }

        /// <summary>
        /// Reorders the measurements to match with selected features.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="measurements">The measurements.</param>
        /// <returns>IList&lt;MeasureResult&gt;.</returns>
        public static IList<MeasureResult> ReorderMeasurements(
            GraphicElement element,
            IList<MeasureResult> measurements)
        {
            SelectedFeatures selectedFeatures = GetSelectedFeatures(element);
            return ReorderMeasurements(selectedFeatures, measurements);
        }

        /// <summary>
        /// Builds a new list ordered by the selected features. For each feature, every measurement
        /// matching it by exact name, a "name_" prefix or a ".name" suffix is appended in its
        /// original order, with IsDisplayEnabled copied from the feature. Example: features [Max,
        /// Area] with measurements [Area, Left.Max, Right.Max, Perimeter] give [Left.Max,
        /// Right.Max, Area], and Perimeter is left out. If either input is null, the original list
        /// is returned as is.
        /// </summary>
        public static IList<MeasureResult> ReorderMeasurements(
            SelectedFeatures selectedFeatures,
            IList<MeasureResult> measurements)
        {
            if (selectedFeatures != null && measurements != null)
            {
                // Both inputs are copied to arrays so the loops run over snapshots.
                MeasurementFeatureInfo[] selFeatures = new MeasurementFeatureInfo[selectedFeatures.Features.Count];
                selectedFeatures.Features.CopyTo(selFeatures, 0);

                List<MeasureResult> resultList = new List<MeasureResult>();

                MeasureResult[] measuerementResults = new MeasureResult[measurements.Count];
                measurements.CopyTo(measuerementResults, 0);

                foreach (var feature in selFeatures)
                {
                    if (feature != null)
                    {
                        foreach (var result in measuerementResults)
                        {
                            if (result != null)
                            {
                                // For the measurements of type intensity line profile,
                                // results are multiplied by start/end/middle types.
                                // For example, result.Name of Max feature are "Left.Max"/"Right.Max",
                                // the start, end or middle postfix, are added in the beginning of name,
                                // their mixtures may also be included in the name, like "LeftRight.Max".
                                // result.Name of Sd feature are "Left_Sd"/"Right_Sd"/"Middle_Sd",
                                // the start, end or middle postfix are added in the underline and end of name.
                                // These forms of measurement name are handled in this method.
                                if (result.Name == feature.Name
                                    || result.Name.StartsWith(feature.Name + "_", StringComparison.Ordinal)
                                    || result.Name.EndsWith("." + feature.Name, StringComparison.Ordinal))
                                {
                                    result.IsDisplayEnabled = feature.IsDisplayEnabled;
                                    resultList.Add(result);
                                }
                            }
                        }
                    }
                }

                return resultList; // return the new order measurements list.
            }

            return measurements;
        }

        /// <summary>
        /// Determines whether the specified element is changed in comparison to a record.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="record">The record.</param>
        /// <returns>
        /// <c>true</c> if the specified element is changed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsRecordChanged(GraphicElement element, InteractiveMeasurementRecord record)
        {
            // Geometry is checked first and short-circuits; features are compared only when the
            // outline is unchanged. A null record or element is reported as changed.
            if (record != null && element != null)
            {
                // if geometry changed
                Geometry geometry = GetRenderGeometry(element);
                bool isGeometryChanged = IsGeometryChanged(geometry, record.ElementGeometry);

                if (isGeometryChanged)
                {
                    return true;
                }

                // if selected features changed
                SelectedFeatures selectedFeatures = GetSelectedFeatures(element);
                bool isSelectedFeaturesChanged = IsSelectedFeaturesChanged(selectedFeatures, record.SelectedFeatures);

                return isSelectedFeaturesChanged;
            }

            return true;
        }

        /// <summary>
        /// Returns the indices along dimension (for example Scene) whose sub-blocks cover an XY
        /// extent overlapping rect. Returns null when an input is unusable, the dimension is not
        /// valid for the accessor, or rect misses the accessor's whole XY area. Returns an empty
        /// list when the whole area overlaps but no single index does.
        /// </summary>
        public static IList<int> GetImageDimensionIntersection(
            ImageAccessor imageAccessor,
            Rect rect,
            ImageDimension dimension)
        {
            if (imageAccessor == null || rect.IsEmpty || dimension == ImageDimension.None
                || !imageAccessor.Bounds.GetValid(dimension))
            {
                return null;
            }

            Rect imageAccessorBounds = new Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY,
                imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            if (!rect.IntersectsWith(imageAccessorBounds))
            {
                return null;
            }

            IList<int> intersections = new List<int>();

            // end is exclusive: start 2 and size 3 visit indices 2, 3 and 4.
            int start = imageAccessor.Bounds.GetStart(dimension);
            int end = start + imageAccessor.Bounds.GetSize(dimension);

            // One clone is reused. Each pass overwrites start and size so the subset covers
            // exactly index i in this dimension and keeps the original bounds in all the others.
            SubsetBounds newSubsetBounds = imageAccessor.Bounds.Clone();
            for (int i = start; i < end; i++)
            {
                newSubsetBounds.SetStart(dimension, i);
                newSubsetBounds.SetSize(dimension, 1);

                ImageAccessor accessor = imageAccessor.CreateAccessor(newSubsetBounds);
                ImageSubBlockCollection subBlocks = accessor.Container.SubBlocks.GetSubset(newSubsetBounds);

                if (subBlocks != null && subBlocks.Count > 0)
                {
                    // The sub-block bounds give the XY extent actually covered at that index,
                    // which can be smaller than the accessor's overall bounds.
                    SubsetBounds bounds = subBlocks.GetBounds();

                    imageAccessorBounds = new Rect(bounds.StartX, bounds.StartY,
                        bounds.SizeX, bounds.SizeY);

                    if (rect.IntersectsWith(imageAccessorBounds))
                    {
                        intersections.Add(i);
                    }
                }
            }

            return intersections;
        }

        /// <summary>
        /// Returns true when rect overlaps the accessor's XY bounds. For multi-scene images it must
        /// also overlap at least one scene's own sub-block extent, because a rect can fall inside
        /// the overall bounds yet lie between scenes.
        /// </summary>
        public static bool IntersectImage(ImageAccessor imageAccessor, Rect rect)
        {
            if (imageAccessor == null || rect.IsEmpty)
            {
                return false;
            }

            bool result = true;
            Rect imageAccessorBounds = new Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY,
                imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            if (!imageAccessorBounds.IntersectsWith(rect))
            {
                result = false;
            }

            // The scene check runs only when the first test passed, and it reads IsMultiScene from
            // the Container's bounds.
            if (result && imageAccessor.Container != null && imageAccessor.Container.Bounds.IsMultiScene)
            {
                IList<int> intersctedDims = GetImageDimensionIntersection(imageAccessor, rect, ImageDimension.S);
                if (intersctedDims == null || intersctedDims.Count < 1)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the same per-index scan as the Rect overload, but each overlap test is delegated to
        /// element.IntersectsRect instead of a rectangle intersection.
        /// </summary>
        public static IList<int> GetImageDimensionIntersection(
            ImageAccessor imageAccessor,
            GraphicElement element,
            ImageDimension dimension)
        {
            if (imageAccessor == null || element == null || dimension == ImageDimension.None
                || !imageAccessor.Bounds.GetValid(dimension))
            {
                return null;
            }

            Rect imageAccessorBounds = new Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY,
                imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);

            if (!element.IntersectsRect(imageAccessorBounds))
            {
                return null;
            }

            IList<int> intersections = new List<int>();

            int start = imageAccessor.Bounds.GetStart(dimension);
            int end = start + imageAccessor.Bounds.GetSize(dimension);

            SubsetBounds newSubsetBounds = imageAccessor.Bounds.Clone();
            for (int i = start; i < end; i++)
            {
                newSubsetBounds.SetStart(dimension, i);
                newSubsetBounds.SetSize(dimension, 1);

                ImageAccessor accessor = imageAccessor.CreateAccessor(newSubsetBounds);
                ImageSubBlockCollection subBlocks = accessor.Container.SubBlocks.GetSubset(newSubsetBounds);

                if (subBlocks != null && subBlocks.Count > 0)
                {
                    SubsetBounds bounds = subBlocks.GetBounds();

                    imageAccessorBounds = new Rect(bounds.StartX, bounds.StartY,
                        bounds.SizeX, bounds.SizeY);

                    if (element.IntersectsRect(imageAccessorBounds))
                    {
                        intersections.Add(i);
                    }
                }
            }

            return intersections;
        }

        /// <summary>
        /// Element counterpart of the Rect overload of IntersectImage, with the same multi-scene
        /// rule.
        /// </summary>
        public static bool IntersectImage(ImageAccessor imageAccessor, GraphicElement element)
        {
            if (imageAccessor == null || element == null)
            {
                return false;
            }

            bool result = true;
            Rect imageAccessorBounds = new Rect(imageAccessor.Bounds.StartX, imageAccessor.Bounds.StartY,
                imageAccessor.Bounds.SizeX, imageAccessor.Bounds.SizeY);
            if (!element.IntersectsRect(imageAccessorBounds))
            {
                result = false;
            }

            if (result && imageAccessor.Container != null && imageAccessor.Container.Bounds.IsMultiScene)
            {
                IList<int> intersctedDims = GetImageDimensionIntersection(imageAccessor, element, ImageDimension.S);
                if (intersctedDims == null || intersctedDims.Count < 1)
                {
                    result = false;
                }
            }

            return result;
        }
        #endregion
    }
}
