/*
 * Builds the measure items that the measurements documents show: one item per measured graphic
 * element and image plane. The planes come from the data origin: the view's current plane only,
 * every Z plane of its time point, every time point of its Z plane, or every plane of the
 * document. The elements of a plane are those of the measurement layers (by usage) stored for it;
 * elements whose measurement is hidden and elements without results give no item. A cancelled
 * worker ends the walk with the items found so far.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Zenlelio.Micro.Analyzing.InteractiveMeasurement;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.ViewModels;

namespace Zenlelio.Micro.Analyzing.ViewModels
{
    /// <summary>
    /// Creates <see cref="MeasureItem"/>s from measured graphic elements.
    /// </summary>
    public static class MeasureItemsCreator
    {
        /// <summary>
        /// Items of the given elements, measured on the plane of currentSubsetBounds (the whole
        /// document when null).
        /// </summary>
        public static MeasureItemCollection CreateMeasureItems(GraphicElementCollection elements, ImageDocument imageDocument, SubsetBounds currentSubsetBounds, DataOrigin dataOrigin, BackgroundWorker worker)
        {
            var items = new MeasureItemCollection();
            if (elements == null || imageDocument == null)
            {
                return items;
            }

            InteractiveMeasurementRecorder recorder = InteractiveMeasurementRecorder.CreateMeasurementRecorder(imageDocument, false, null);
            if (recorder == null)
            {
                return items;
            }

            SubsetBounds bounds = currentSubsetBounds ?? imageDocument.Bounds;
            AddItems(items, elements, recorder, imageDocument.CreateAccessor(bounds), bounds, worker, false);
            return items;
        }

        public static MeasureItemCollection CreateMeasureItems(ImageViewModel view, DataOrigin dataOrigin, string graphicLayerUsage, BackgroundWorker worker)
        {
            return CreateMeasureItems(view, dataOrigin, graphicLayerUsage, worker, false);
        }

        /// <summary>
        /// Items of the elements of the measurement layers (graphicLayerUsage) on the planes that
        /// dataOrigin names around the view's current plane; updateEnforced measures again
        /// elements whose results are stored.
        /// </summary>
        public static MeasureItemCollection CreateMeasureItems(ImageViewModel view, DataOrigin dataOrigin, string graphicLayerUsage, BackgroundWorker worker, bool updateEnforced)
        {
            var items = new MeasureItemCollection();
            ImageDocument imageDocument;
            SubsetBounds current;
            InteractiveMeasurementRecorder recorder;
            if (!Prepare(view, out imageDocument, out current, out recorder))
            {
                return items;
            }

            foreach (SubsetBounds bounds in GetPlanes(imageDocument.Bounds, current, dataOrigin))
            {
                if (worker != null && worker.CancellationPending)
                {
                    break;
                }

                ImageAccessor imageAccessor = imageDocument.CreateAccessor(bounds);
                GraphicLayerCollection layers = FeatureMeasurer.GetLayersFromImageAccessor(imageAccessor, graphicLayerUsage);
                if (layers == null)
                {
                    continue;
                }

                AddItems(items, layers.GetAllElements(), recorder, imageAccessor, bounds, worker, updateEnforced);
            }

            return items;
        }

        /// <summary>
        /// Adds the items of the given elements, measured on the view's current plane.
        /// </summary>
        public static void AddNewMeasureItemsFrom(GraphicElementCollection elements, MeasureItemCollection measureItems, ImageViewModel view, DataOrigin dataOrigin)
        {
            ImageDocument imageDocument;
            SubsetBounds current;
            InteractiveMeasurementRecorder recorder;
            if (elements == null || measureItems == null || !Prepare(view, out imageDocument, out current, out recorder))
            {
                return;
            }

            AddItems(measureItems, elements, recorder, imageDocument.CreateAccessor(current), current, null, false);
        }

        /// <summary>
        /// Removes the items of the given elements (same name and class).
        /// </summary>
        public static void RemoveMeasureItems(GraphicElementCollection elements, MeasureItemCollection measureItems, ImageViewModel view, DataOrigin dataOrigin)
        {
            if (elements == null || measureItems == null)
            {
                return;
            }

            foreach (GraphicElement element in elements)
            {
                for (int i = measureItems.Count - 1; i >= 0; i--)
                {
                    if (measureItems[i].Name == element.Name && measureItems[i].ClassId == element.ClassId)
                    {
                        measureItems.RemoveAt(i);
                    }
                }
            }
        }

        private static bool Prepare(ImageViewModel view, out ImageDocument imageDocument, out SubsetBounds current, out InteractiveMeasurementRecorder recorder)
        {
            imageDocument = null;
            current = null;
            recorder = null;
            ImageAccessor currentAccessor = view != null ? view.CurrentImageAccessor : null;
            imageDocument = currentAccessor != null ? currentAccessor.Container as ImageDocument : null;
            if (imageDocument == null)
            {
                return false;
            }

            current = currentAccessor.Bounds;
            recorder = InteractiveMeasurementRecorder.CreateMeasurementRecorder(imageDocument, false, null);
            return recorder != null;
        }

        private static void AddItems(MeasureItemCollection items, IEnumerable<GraphicElement> elements, InteractiveMeasurementRecorder recorder, ImageAccessor imageAccessor, SubsetBounds bounds, BackgroundWorker worker, bool updateEnforced)
        {
            foreach (GraphicElement element in elements)
            {
                if (worker != null && worker.CancellationPending)
                {
                    return;
                }

                if (!element.IsMeasurementVisible)
                {
                    continue;
                }

                IList<MeasureResult> measurements = recorder.MakeMeasurementWithoutElementChange(imageAccessor, element, GraphicEditFlags.AllGraphicPositionMask, updateEnforced);
                if (measurements != null && measurements.Count > 0)
                {
                    items.Add(new MeasureItem(element.Name, element.ClassId, bounds.Clone(), measurements));
                }
            }
        }

        /// <summary>
        /// The planes (one Z, one time point each) of the document that the data origin takes
        /// around the current plane.
        /// </summary>
        private static IEnumerable<SubsetBounds> GetPlanes(SubsetBounds document, SubsetBounds current, DataOrigin dataOrigin)
        {
            if (dataOrigin == DataOrigin.CurrentView)
            {
                yield return current.Clone();
                yield break;
            }

            bool allZ = dataOrigin == DataOrigin.AllZstacks || dataOrigin == DataOrigin.AllViews;
            bool allT = dataOrigin == DataOrigin.AllTime || dataOrigin == DataOrigin.AllViews;
            SubsetBounds range = current.Clone();
            if (allZ && document.GetValid(ImageDimension.Z))
            {
                range.SetStart(ImageDimension.Z, document.StartZ);
                range.SetSize(ImageDimension.Z, document.SizeZ);
            }

            if (allT && document.GetValid(ImageDimension.T))
            {
                range.SetStart(ImageDimension.T, document.StartT);
                range.SetSize(ImageDimension.T, document.SizeT);
            }

            bool validZ = range.GetValid(ImageDimension.Z);
            bool validT = range.GetValid(ImageDimension.T);
            int endZ = validZ ? range.StartZ + range.SizeZ : range.StartZ + 1;
            int endT = validT ? range.StartT + range.SizeT : range.StartT + 1;
            for (int z = range.StartZ; z < endZ; z++)
            {
                for (int t = range.StartT; t < endT; t++)
                {
                    SubsetBounds plane = range.Clone();
                    if (validZ)
                    {
                        plane.SetStart(ImageDimension.Z, z);
                        plane.SetSize(ImageDimension.Z, 1);
                    }

                    if (validT)
                    {
                        plane.SetStart(ImageDimension.T, t);
                        plane.SetSize(ImageDimension.T, 1);
                    }

                    yield return plane;
                }
            }
        }
    }
}
