/*
 * Manages the measurement and background regions of a time-lapse image document and works out
 * timing for its time points. Layers live either at document level or inside per-subset metadata
 * nodes; node lookups match by time range, and element lookups match by UniqueName, never by
 * object identity. Acquisition times come from the per-time-point subblock, or from dimension
 * metadata when that gives none, and are then turned into relative spans, unit values and
 * nearest-time indices. The file also covers custom storage items and attachments, background
 * values for correction, feature selection on regions, and subblock accessors for one channel and
 * one time point.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Zenlelio.Micro.Analyzing;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Graphics;
using CyriTix;
using CyriTix.View;
using Zenlelio.Micro.Metadata;
using Zenlelio.Micro;
using Zenlelio.Micro.Reflection;
namespace Zenlelio.Micro.Processing
{
    /// <summary>
    /// Stateless helpers; every method takes the document, nodes or layers it works on as
    /// arguments.
    /// </summary>
    public static class PhysiologyHelper
    {
        public static int UpdateInterval => 10;

        public static readonly string MeasureLayerUsage = GraphicLayerUsage.Measure.ToString();
        public static readonly string BackgroundLayerUsage = GraphicLayerUsage.Background.ToString();
        /// <summary>
        /// Same two usage strings as the fields above, in measure-then-background order, for the
        /// overloads that take a list of usages.
        /// </summary>
        public static readonly List<string> InterestLayerUsages = new List<string> { GraphicLayerUsage.Measure.ToString(), GraphicLayerUsage.Background.ToString() };

        public static readonly string ExperimentID = "ExperimentID";
        public static readonly string PrefixTimeSeriesMeasurement = "Physiology_TimeSeries_";
        public static readonly string PrefixMeasurementRecords = "Physiology_Records_";
        public static readonly string PrefixExtraMeasurement = "Physiology_Extra_";
        public static readonly string PrefixEventMarkers = "Physiology_EventMarkers";
        public static readonly string PrefixRatioMeasurements = "Physiology_RatioMeasurements";
        public static readonly string PrefixSubsetRois = "Physiology_SubsetRois";
        public static readonly string PrefixAcquisitionTime = "Physiology_AcquisitionTime";
        public static readonly string TagRatioIsCalculated = "RatioIsCalculated";

        #region "Layer management"

        /// <summary>
        /// Null document yields null; otherwise delegates to the node-collection overload using the
        /// document's metadata nodes.
        /// </summary>
        public static GraphicLayer CreateSubsetLayer(ImageDocument imageDocument, string layerUsage, SubsetBounds bounds)
        {
            if (imageDocument == null)          return null;

            return CreateSubsetLayer(imageDocument.Metadata.MetadataNodes,  layerUsage,  bounds);
        }

        /// <summary>
        /// Finds or creates the node for the bounds' time range, then ensures a layer with the
        /// requested usage on it and names the layer after that usage.
        /// </summary>
        public static GraphicLayer CreateSubsetLayer(ImageMetadataNodeCollection metadataNodes, string layerUsage,SubsetBounds bounds)
        {
            if (metadataNodes == null || bounds == null) return null;

            ImageMetadataNode node = null;
            // Only the time range is compared, so bounds that differ in channel or position but
            // cover the same time points map to the same node.
            var timeRange = bounds.GetRange(ImageDimension.T);
            foreach (var imageMetadataNode in metadataNodes)
            {
                // Nodes that are not time-lapse are never reused, even when their range would
                // match.
                if (imageMetadataNode.Bounds.IsTimeLapse && timeRange.Equals(imageMetadataNode.Bounds.GetRange(ImageDimension.T)))
                {
                    node = imageMetadataNode;
                    break;
                }
            }

            // No matching node: a new node built from the full bounds is appended to the live
            // collection, so the caller's metadata changes.
            if (node == null)
            { 
                node = new ImageMetadataNode(bounds);
                metadataNodes.Add(node);
            }

            var layer = node.Layers.EnsureLayer(layerUsage);
            layer.Name = layerUsage;
            return layer; 
         }
        /// <summary>
        /// Same find-or-create lookup as CreateSubsetLayer, but returns the node itself without
        /// touching its layers.
        /// </summary>
        public static ImageMetadataNode EnsureImageMetadataNode(ImageMetadataNodeCollection metadataNodes, SubsetBounds bounds)
        {
            if (metadataNodes == null || bounds == null) return null;

            ImageMetadataNode node = null;
            var timeRange = bounds.GetRange(ImageDimension.T);
            foreach (var imageMetadataNode in metadataNodes)
            {
                if (imageMetadataNode.Bounds.IsTimeLapse && timeRange.Equals(imageMetadataNode.Bounds.GetRange(ImageDimension.T)))
                {
                    node = imageMetadataNode;
                    break;
                }
            }

            if (node == null)
            {
                node = new ImageMetadataNode(bounds);
                metadataNodes.Add(node);
            }
            return node;
         }
        /// <summary>
        /// Collects every layer of one usage from two places: the document-level layer collection
        /// and all metadata nodes (bounds passed as null means no subset filter).
        /// </summary>
        public static GraphicLayerCollection GetAllLayers(ImageDocument imageDocument, string layerUsage)
        {
            if (imageDocument == null) return null;

            var result = new GraphicLayerCollection();

            var layersInDoc = imageDocument.Metadata.Layers.FindLayers(layerUsage); //统一存储在ImageDocument中的Layer

            var layersInSubset = GetSubsetLayers(imageDocument, layerUsage, null);//保存在ImageMetadataNode中的Layer


            result.Merge(layersInDoc);
            result.Merge(layersInSubset);
            return result;
        }
        /// <summary>
        /// Guards every link of the metadata chain and returns null if any is missing, before
        /// delegating to the node-collection overload.
        /// </summary>
        public static GraphicLayerCollection GetSubsetLayers(ImageDocument imageDocument, string layerUsage, SubsetBounds bounds)
        {
            if (imageDocument == null || imageDocument.Metadata == null
                || imageDocument.Metadata.MetadataNodes == null) return null;

            return GetSubsetLayers(imageDocument.Metadata.MetadataNodes, layerUsage, bounds);
        }

        /// <summary>
        /// Returns null when no visited node has any layers at all, but an empty collection when
        /// some node has layers and none has the usage; callers must handle both.
        /// </summary>
        public static GraphicLayerCollection GetSubsetLayers(ImageMetadataNodeCollection metadataNodes, string layerUsage, SubsetBounds bounds = null)
        {
            if (metadataNodes == null) return null;

            var result = (GraphicLayerCollection)null;

            // A null bounds argument means every node is visited; otherwise only the nodes
            // GetSubset returns for those bounds.
            var nodes = bounds == null ? metadataNodes : metadataNodes.GetSubset(bounds);

            foreach (var node in nodes)
            {
                if (node.HasLayers)
                {
                    if (result == null)
                    {
                        result = new GraphicLayerCollection();
                    }

                    foreach (var layer in node.Layers)
                    {
                        // Usage is compared as an exact, case-sensitive string match.
                        if (layer.Usage == layerUsage)
                        {
                            result.Merge(layer);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Merges the single-usage results in list order; unlike that overload, it returns a
        /// non-null collection once its arguments pass the guard, even when nothing matched.
        /// </summary>
        public static GraphicLayerCollection GetSubsetLayers(ImageMetadataNodeCollection metadataNodes, IList<string> layerUsages, SubsetBounds bounds = null)
        {
            if (metadataNodes == null || layerUsages == null || layerUsages.Count < 1) return null;

            var result = new GraphicLayerCollection();

            foreach (var usage in layerUsages)
            {
                var layers = GetSubsetLayers(metadataNodes, usage, bounds);
                result.Merge(layers);
            }
            return result;
        }
        /// <summary>
        /// Flattens the matching layers into one element list, or null when the lookup found no
        /// layered nodes.
        /// </summary>
        public static List<GraphicElement> GetElementsFromSubsetLayers(ImageMetadataNodeCollection metadataNodes, string layerUsage, SubsetBounds bounds = null)
        {
            var layers = GetSubsetLayers(metadataNodes, layerUsage, bounds);

            if (layers != null)
            {
                return layers.GetAllElements();
            }
            return null;
        }

        public static List<GraphicElement> GetElementsFromSubsetLayers(ImageMetadataNodeCollection metadataNodes, IList<string> layerUsages, SubsetBounds bounds = null)
        {
            var layers = GetSubsetLayers(metadataNodes, layerUsages, bounds);
            if (layers != null)
            {
                return layers.GetAllElements();
            }
            return null;
        }

        /// <summary>
        /// Filters an existing layer collection down to measure layers followed by background
        /// layers; other usages are dropped.
        /// </summary>
        public static GraphicLayerCollection GetInterestLayersFrom(GraphicLayerCollection layers)
        {
            if (layers == null) return null;

            var result = new GraphicLayerCollection();

            var measureLayers = layers.FindLayers(MeasureLayerUsage);
            var backgroundLayers = layers.FindLayers(BackgroundLayerUsage);

            result.Merge(measureLayers);
            result.Merge(backgroundLayers);
            return result;
        }

        public static List<GraphicElement> GetElementsFromInterestLayers(GraphicLayerCollection layers)
        {
            var interestLayers = GetInterestLayersFrom(layers);

            if (interestLayers == null) return null;

            return interestLayers.GetAllElements();
        }

        /// <summary>
        /// Gathers all region elements in a fixed order: measure elements from nodes, background
        /// elements from nodes, then both kinds from the document-level layers. Duplicates across
        /// these sources are kept.
        /// </summary>
        public static List<GraphicElement> GetElementsFromInterestLayers(ImageDocument imageDocument)
        {
            if (imageDocument == null) return null;

            var result = new List<GraphicElement>();

            // Passing null bounds makes the lookup scan every metadata node.
            var elements = GetElementsFromSubsetLayers(imageDocument.Metadata.MetadataNodes, MeasureLayerUsage, null);//null, 说明access all layers
            if (elements != null)
            {
                result.AddRange(elements);
            }
            elements = GetElementsFromSubsetLayers(imageDocument.Metadata.MetadataNodes, BackgroundLayerUsage, null);
            if (elements != null)
            {
                result.AddRange(elements);
            }
            elements = GetElementsFromInterestLayers(imageDocument.Metadata.Layers);
            if (elements != null)
            {
                result.AddRange(elements);
            }
            return result;
        }

        /// <summary>
        /// Returns the elements of the background-usage layers only; null when the input is null.
        /// </summary>
        public static List<GraphicElement> GetBackgroundElementsFrom(GraphicLayerCollection layers)
        {
            if (layers == null) return null;

            var bgLayers = layers.FindLayers(BackgroundLayerUsage);
            if (bgLayers != null)
            {
                return bgLayers.GetAllElements();
            }

            return null;
        }
        /// <summary>
        /// Distinct UniqueNames of the background elements, in first-seen order.
        /// </summary>
        public static List<string> GetBackgroundElementsNamesFrom(GraphicLayerCollection layers)
        {
            var roisElements = GetBackgroundElementsFrom(layers);

            return GetElementsNames(roisElements);
        }

        /// <summary>
        /// Scans all nodes for background layers, drops names found in the invalid list and returns
        /// the rest. When no node has layers the result is null and the removal step does nothing.
        /// </summary>
        public static List<string> GetValidBackgroundElementsNamesFromSubsetLayers(ImageMetadataNodeCollection metadataNodes, IList<string> invalidElementNames)
        {
            var elementNames = GetBackgroundElementsNamesFrom(GetSubsetLayers(metadataNodes, BackgroundLayerUsage, null));
            RemoveInvalidRois(invalidElementNames, elementNames);

            return elementNames;
        }

        /// <summary>
        /// Same filtering as above but returns elements of the given usage; the returned list is
        /// newly built, so removing from it leaves the layers untouched.
        /// </summary>
        public static List<GraphicElement> GetValidElementsFromSubsetLayers(ImageMetadataNodeCollection metadataNodes, string layerUsage, IList<string> invalidElementNames)
        {
            var elements = GetElementsFromSubsetLayers(metadataNodes, layerUsage, null);
            RemoveInvalidRois(invalidElementNames, elements);

            return elements;
        }

        /// <summary>
        /// get child elements from graphicLayers, and remove invalid roi from this output
        /// </summary>
        public static List<GraphicElement> GetValidElementsFromLayers(GraphicLayerCollection layers, string layerUsage, IList<string> invalidElementNames)
        {
            // Null input layers or no usage match both give null rather than an empty list.
            if (layers != null)
            {
                var usageLayers = layers.FindLayers(layerUsage);
                if (usageLayers != null)
                {
                    var elements = usageLayers.GetAllElements();
                    RemoveInvalidRois(invalidElementNames, elements);
                    return elements;
                }
            }
            return null;
        }

        public static List<string> GetValidBackgroundElementsNamesFromLayers(GraphicLayerCollection layers, IList<string> invalidElementNames)
        {
            if (layers != null)
            {
                var bgLayers = layers.FindLayers(BackgroundLayerUsage);
                if (bgLayers != null)
                {
                    // GetBackgroundElementsNamesFrom filters by background usage again, which
                    // leaves the already filtered collection unchanged.
                    var elementNames = GetBackgroundElementsNamesFrom(bgLayers);
                    RemoveInvalidRois(invalidElementNames, elementNames);

                    return elementNames;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps one entry per UniqueName in first-seen order, e.g. elements named A, B, A give [A,
        /// B]. Null input gives null.
        /// </summary>
        public static List<string> GetElementsNames(IList<GraphicElement> elements)
        {
            if (elements == null) return null;

            var elementNames = new List<string>();
            foreach (var element in elements)
            {
                if (!elementNames.Contains(element.UniqueName))
                {
                    elementNames.Add(element.UniqueName);
                }
            }
            return elementNames;
        }

        /// <summary>
        /// Compares element counts first, then the distinct name sets in both directions. Because
        /// the sets are deduplicated, lists named A, A, B and A, B, B both have count 3 and set {A,
        /// B}, so they count as the same.
        /// </summary>
        public static bool HasSameRoisNames(IList<GraphicElement> referenceRois1, IList<GraphicElement> referenceRois2)
        {
            if (referenceRois1 == referenceRois2 || (referenceRois1 == null && referenceRois2 == null)) return true;
            if (referenceRois1 == null && referenceRois2 != null) return false;
            if (referenceRois1 != null && referenceRois2 == null) return false;

            if (referenceRois1.Count != referenceRois2.Count) return false;

            var names1 = GetElementsNames(referenceRois1);
            var names2 = GetElementsNames(referenceRois2);
            foreach (var name in names1)
            {
                if (!names2.Contains(name)) return false;
            }
            foreach (var name in names2)
            {
                if (!names1.Contains(name)) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the first node, in collection order, that has any element with the same
        /// UniqueName in any of its layers, whatever the layer usage.
        /// </summary>
        public static ImageMetadataNode FindImageMetadataNode(ImageMetadataNodeCollection metadataNodes, GraphicElement element)
        {
            if (metadataNodes == null || element == null) return null;

            foreach (var node in metadataNodes)
            {
                if (node.HasLayers)
                {
                    foreach (var layer in node.Layers)
                    {
                        foreach (var gel in layer.Elements)
                        {
                            if (string.Equals(element.UniqueName, gel.UniqueName))
                                return node;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Narrows the search to nodes inside the bounds before matching by name.
        /// </summary>
        public static ImageMetadataNode FindImageMetadataNode(ImageMetadataNodeCollection metadataNodes, SubsetBounds bounds, GraphicElement element)
        {
            if (metadataNodes == null || bounds == null || element == null) return null;

            return FindImageMetadataNode(metadataNodes.GetSubset(bounds), element);
        }

        /// <summary>
        /// Builds a detached copy of every node that has layers, rebuilding each layer and cloning
        /// its elements. Nodes without layers are left out of the result.
        /// </summary>
        public static ImageMetadataNodeCollection CloneImageMetadataNodesWithLayers(ImageMetadataNodeCollection metadataNodes)
        {
            if (metadataNodes == null) return null;

            ImageMetadataNodeCollection clonedNodes = new ImageMetadataNodeCollection();

            foreach (var node in metadataNodes)
            {
                if (node.HasLayers)
                {
                    ImageMetadataNode cloneNode = node.Clone();
                    //清空Layer
                    cloneNode.Layers.Clear();
                    foreach (var layer in node.Layers)
                    {
                        // Only Name, Opacity, IsProtected and Usage carry over to the new layer;
                        // other layer properties keep the GraphicLayer defaults.
                        GraphicLayer clonedLayer = new GraphicLayer
                        {
                            Name = layer.Name,
                            Opacity = layer.Opacity,
                            IsProtected = layer.IsProtected,
                            Usage = layer.Usage
                        };
                        cloneNode.Layers.Add(clonedLayer);

                        foreach (var element in layer.Elements)
                        {
                            var clonedElement = element.Clone();
                            //!!!uniquename should return the same value for each run as the step of gettting cloned element is earlier
                            if (string.IsNullOrEmpty(element.UniqueName))
                            {
                                // The source element is modified here: an empty name gets a new
                                // GUID on the original, so this clone and later clones of it share
                                // one name.
                                element.UniqueName = Guid.NewGuid().ToString();
                            }
                            // Copying the name keeps name-based lookups, such as the
                            // invalid-region lists and measurement keys, working on the clone.
                            clonedElement.UniqueName = element.UniqueName;
                            clonedLayer.Elements.Add(clonedElement);
                        }
                    }

                    clonedNodes.Add(cloneNode);
                }
            }
            return clonedNodes;
        }
        #endregion

        #region "Custom Storage"

        /// <summary>
        /// Returns the existing storage of that name when it is a SubsetRoisStorage. Otherwise it
        /// creates one, attaches it to the document only when affectData is true, and initializes
        /// it from the document. An item of a different type under that name fails the cast, so a
        /// new storage is created.
        /// </summary>
        public static SubsetRoisStorage CreateSubsetRoisStorage(ImageDocument imageDocument, string storageName, bool affectData)
        {
            // With a null document the conditional access gives null, so a detached storage is
            // created and InitializeFrom receives null.
            SubsetRoisStorage storage = imageDocument?.CustomStorage.StorageItems.Find(storageName) as SubsetRoisStorage;
            if (storage == null)
            {
                storage = new SubsetRoisStorage(storageName);
                if (affectData && imageDocument != null)
                {
                    imageDocument.CustomStorage.StorageItems.Add(storage);
                }
                // InitializeFrom runs only for newly created storage; an existing one is returned
                // as it is.
                storage.InitializeFrom(imageDocument);
            }
            return storage;
        }

        /// <summary>
        /// Records the storage file name under the given custom attribute, overwriting any earlier
        /// value.
        /// </summary>
        public static void AddStoragePathToMetadata(ImageDocument imageDocument, string customAttributeName, string storageFileName)
        {
            if (imageDocument == null) return;

            imageDocument.Metadata.CustomAttributes[customAttributeName] = storageFileName;
        }

        /// <summary>
        /// Same find-or-create pattern as CreateSubsetRoisStorage, for the per-channel measurement
        /// storage.
        /// </summary>
        public static ChannelRoisMeasurementsStorage CreateTimeSeriesMeasurementsStorage(ImageDocument imageDocument, string storageName, bool affectData)
        {
            ChannelRoisMeasurementsStorage storage = imageDocument?.CustomStorage.StorageItems.Find(storageName) as ChannelRoisMeasurementsStorage;
            if (storage == null)
            {
                storage = new ChannelRoisMeasurementsStorage(storageName);
                if (affectData && imageDocument != null)
                {
                    imageDocument.CustomStorage.StorageItems.Add(storage);
                }
                storage.InitializeFrom(imageDocument);
            }
            return storage;
        }

        /// <summary>
        /// Removes both a custom storage item and an attachment that share the given name; each is
        /// removed independently, so a missing one does not stop the other.
        /// </summary>
        public static void RemoveCustomStorageFromDocument(ImageDocument imageDocument, string storageName)
        {
            if (imageDocument == null) return;

            {
                var storage = imageDocument.CustomStorage.StorageItems.Find(storageName);
                if (storage != null)
                {
                    // Only the first item Find returns is removed.
                    imageDocument.CustomStorage.StorageItems.Remove(storage);
                }
            }
            {
                var attachment = imageDocument.Attachments.Find(storageName);
                if (attachment != null)
                {
                    imageDocument.Attachments.Remove(attachment);
                }
            }
        }
        #endregion

        #region "Others"
        /// <summary>
        /// Adds the specified image metadata nodes. 
        /// </summary>
        /// <param name="imageMetadataNodes">
        /// A collection of <see cref="Zenlelio.Micro.Metadata.ImageMetadataNode"/> to add.
        /// </param>
        public static void AddImageMetadataNodes(ImageDocument imageDocument, ImageMetadataNodeCollection imageMetadataNodes)
        {
            // Each node is appended to the document's metadata as given, in order.
            if (imageDocument == null || imageMetadataNodes == null) return;
            foreach (var node in imageMetadataNodes)
            {
                imageDocument.Metadata.MetadataNodes.Add(node);
            }
        }

        /// <summary>
        /// Hidden layers are set to Collapsed rather than Hidden; the change covers document-level
        /// and node-level layers alike.
        /// </summary>
        public static void ShowLayers(ImageDocument imageDocument, string layerUsage, bool visible)
        {
            var measureDocLayers = GetAllLayers(imageDocument, layerUsage);
            if (measureDocLayers != null)
            {
                foreach (var layer in measureDocLayers)
                {
                    layer.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Replaces the whole flag value on each layer rather than combining it with existing
        /// flags.
        /// </summary>
        public static void SetLayerFlags(ImageDocument imageDocument, string layerUsage, GraphicLayerFlags flags)
        {
            var layers = GetAllLayers(imageDocument, layerUsage);
            if (layers != null)
            {
                foreach (var layer in layers)
                {
                    layer.LayerFlags = flags;
                }
            }
        }

        public static bool IsImageReopenedAfterExperiment(ImageDocument imageDocument)
        {
            if (imageDocument != null)
            {
                if (imageDocument.Metadata.CustomAttributes.Contains(ExperimentID)
                    && string.Equals(imageDocument.Metadata.CustomAttributes[ExperimentID], ExperimentID.ToString()))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds an attachment only when none with that name exists, so calling again with new
        /// content leaves the old content in place. Each new attachment gets a fresh GUID.
        /// </summary>
        public static void AddAttachment(ImageDocument imageDocument, string attachmentName, string attachmentContent)
        {
            if (imageDocument == null) return;

            var exist = imageDocument.Attachments.Any(delegate (BinaryData attachment)
                                                            {
                                                               return string.Equals(attachment.Name, attachmentName);
                                                            });

            if (!exist)
            {
                BinaryData data = new BinaryData();
                data.Name = attachmentName;
                data.Guid = Guid.NewGuid();
                data.SetData(attachmentContent);
                imageDocument.Attachments.Add(data);
             }
        }

        public static void RemoveAttachment(ImageDocument imageDocument, string attachmentName)
        {
            if (imageDocument == null) return;

            // ToList materializes the matches first, so removing from Attachments does not disturb
            // the enumeration.
            var attachments = imageDocument.Attachments.Where(delegate (BinaryData attachment)
                        {
                            return string.Equals(attachment.Name, attachmentName);
                        }).ToList();

            foreach (var attachment in attachments)
            {
                imageDocument.Attachments.Remove(attachment);
            }
        }

        /// <summary>
        /// An empty or null attribute name is ignored; a null value is still written.
        /// </summary>
        public static void SetCustomAttribute(ImageDocument imageDocument, string customAttributeName, string customAttributeValue)
        {
            if (imageDocument == null || string.IsNullOrEmpty(customAttributeName)) return;

            imageDocument.Metadata.CustomAttributes[customAttributeName] = customAttributeValue;
        }

        /// <summary>
        /// Finds the first subblock, in collection order, that covers exactly this one time point
        /// and starts at the document's first channel. Null when none matches.
        /// </summary>
        public static ImageSubBlock GetImageSubBlock(ImageDocument imageDocument, int timePoint)
        {
            if (imageDocument == null) return null;

            // Cloning keeps the document's own bounds unchanged while the time range is narrowed
            // to a single point.
            var range = imageDocument.Bounds.Clone();
            range.StartT = timePoint;
            range.SizeT = 1;

            ImageSubBlock result = null;
            var count = imageDocument.SubBlocks.Count;
            for (int i = 0; i < count; i++)
            {
                SubsetBounds subBlockRange = imageDocument.SubBlocks[i].Bounds;
                if (subBlockRange.StartT == range.StartT
                    && subBlockRange.SizeT == range.SizeT
                    && subBlockRange.StartC == range.StartC)
                {
                    result = imageDocument.SubBlocks[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Matches on a single channel and single time point; the scan runs backwards, so when
        /// several subblocks match, the last one in the collection is returned.
        /// </summary>
        public static ImageSubBlock GetImageSubBlock(ImageDocument imageDocument, int channelId, int timePoint)
        {
            if (imageDocument == null) return null;

            var range = imageDocument.Bounds.Clone();
            range.StartT = timePoint;
            range.SizeT = 1;
            range.StartC = channelId;
            range.SizeC = 1;

            ImageSubBlock result = null;
            int count = imageDocument.SubBlocks.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                SubsetBounds subBlockRange = imageDocument.SubBlocks[i].Bounds;
                if (subBlockRange.StartT == range.StartT
                    && subBlockRange.SizeT == range.SizeT
                    && subBlockRange.StartC == range.StartC
                    && subBlockRange.SizeC == range.SizeC)
                {
                    result = imageDocument.SubBlocks[i];
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// True only if every index in the dimension range has its own subblock of size 1 there at
        /// the given time point. For a channel range starting at 0 with size 3 and time point 5,
        /// subblocks for channels 0, 1 and 2 at time 5 must all exist. A range of size 0 returns
        /// true.
        /// </summary>
        public static bool IsImageSubblockAvailable(ImageDocument imageDocument, ImageDimensionRange dimensionRange, int timePoint)
        {
            if (imageDocument == null || dimensionRange == null)
                return false;


            var count = imageDocument.SubBlocks.Count;
            var validCount = 0;
            for (int rangeStart = dimensionRange.Start; rangeStart < dimensionRange.Start + dimensionRange.Size; rangeStart++)
            {
                for (int i = count - 1; i >= 0; i--)
                {
                    SubsetBounds subBlockRange = imageDocument.SubBlocks[i].Bounds;
                    var subblockStart = subBlockRange.GetStart(dimensionRange.Dimension);
                    var subblockSize = subBlockRange.GetSize(dimensionRange.Dimension);
                    if (subblockStart == rangeStart 
                        && subblockSize == 1
                        && subBlockRange.StartT == timePoint
                        && subBlockRange.SizeT == 1)
                    {
                        validCount++;
                        // One match per index is enough; extra subblocks at the same index are not
                        // counted twice.
                        break;
                    }
                }
            }

            return validCount == dimensionRange.Size;
        }
        /// <summary>
        /// Reads the acquisition time of the first-channel subblock at this time point, and falls
        /// back to the time dimension metadata when there is no such subblock or it reports
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime GetAcquisitionTime(ImageDocument imageDocument, int timePoint)
        {
            DateTime relativeTime = DateTime.MinValue;
            var timedMetadataNode = GetImageSubBlock(imageDocument, timePoint);
            if (timedMetadataNode != null)
            {
                // The subblock's Metadata is read only after BeginImageMetadataAccess has been
                // called on it.
                timedMetadataNode.BeginImageMetadataAccess();
                relativeTime = timedMetadataNode.Metadata.AcquisitionTime;
            }

            if (relativeTime == DateTime.MinValue)
            {
                // The fallback dereferences the document without a null check, so a null document
                // reaches this line when no subblock was found.
                var dimentionMetadata = imageDocument.Metadata.Information.Image.Dimensions;
                relativeTime = dimentionMetadata.T.GetDateTime(timePoint);
            }
            return relativeTime;
        }

        /// <summary>
        /// Time point 0 is used as the base, whatever the document's StartT is.
        /// </summary>
        public static DateTime GetBaseTime(ImageDocument imageDocument)
        {
            return GetAcquisitionTime(imageDocument, 0);
        }

        /// <summary>
        /// Acquisition time of the time point minus the given base; negative when the time point
        /// was acquired before the base.
        /// </summary>
        public static TimeSpan GetRelativeTimeSpan(ImageDocument imageDocument, int timePoint, DateTime baseTime)
        {
            var timespan = GetAcquisitionTime(imageDocument, timePoint);
            return GetAcquisitionTime(imageDocument, timePoint) - baseTime;

        }
        /// <summary>
        /// Returns 0 for a null document or bounds, and otherwise the span converted into the
        /// requested unit.
        /// </summary>
        public static double GetRelativeTime(ImageDocument imageDocument, int timePoint, DateTime baseTime, TimeUnit timeUnit)
        {
            if (imageDocument == null || imageDocument.Bounds == null) return 0;

            var timeSpan = GetRelativeTimeSpan(imageDocument, timePoint, baseTime);
            return ConverTimeSpan(timeSpan, timeUnit);
        }

        /// <summary>
        /// Returns Double.MinValue as a not-available marker when either time point has no
        /// first-channel subblock; GetTimeIndex depends on this marker to skip such points.
        /// </summary>
        public static double GetRelativeTime(ImageDocument imageDocument, int startTimePoint, int endTimePoint, TimeUnit timeUnit)
        {
            if (imageDocument == null || imageDocument.Bounds == null) return Double.MinValue;

            var startSubBlock = GetImageSubBlock(imageDocument, startTimePoint);
            if (startSubBlock == null) return Double.MinValue;

            var endSubBlock = GetImageSubBlock(imageDocument, endTimePoint);
            if (endSubBlock == null) return Double.MinValue;

            var timeSpan = GetAcquisitionTime(imageDocument, endTimePoint) - GetAcquisitionTime(imageDocument, startTimePoint);
            return ConverTimeSpan(timeSpan, timeUnit);
        }
        /// <summary>
        /// Finds the time point whose time relative to time point 0 is closest to the requested
        /// value. For times of 0, 2.0 and 4.1 s and a target of 3.0 s, the offsets are 3.0, 1.0 and
        /// 1.1, so index 1 is returned. Ties keep the earlier point because the comparison is
        /// strict. Returns -1 when no time point could be measured.
        /// </summary>
        public static int GetTimeIndex(ImageDocument imageDocument, double relativeTime, TimeUnit timeUnit)
        {
            if (imageDocument == null) return -1;

            double relativeTimeOffset = Double.MaxValue;
            int timePointIndex = -1;
            int endTimePoint = imageDocument.Bounds.StartT + imageDocument.Bounds.SizeT;
            for (int tp = imageDocument.Bounds.StartT; tp < endTimePoint; tp++)
            {
                // Each step looks up both subblocks and both acquisition times again, so the cost
                // grows with the number of time points times the number of subblocks.
                var time = GetRelativeTime(imageDocument, 0, tp, timeUnit);
                if (time != Double.MinValue)
                {
                    var timeOffset = Math.Abs(relativeTime - time);
                    if (relativeTimeOffset > timeOffset)
                    {
                        relativeTimeOffset = timeOffset;
                        timePointIndex = tp;
                    }

                    // An exact match cannot be beaten, so the scan stops early.
                    if (relativeTimeOffset == 0d) break;
                }
            }
            return timePointIndex;
        }
        /// <summary>
        /// The end time point is exclusive: start 2 and end 5 give three spans, for points 2, 3 and
        /// 4.
        /// </summary>
        public static List<TimeSpan> GetRelativeTimeSpans(ImageDocument imageDocument, int startTimePoint, int endTimePoint, DateTime baseTime)
        {
            if (imageDocument == null || imageDocument.SubBlocks == null) return null;

            var  times = new List<TimeSpan>();

            for (int i = startTimePoint; i < endTimePoint; i++)
            {              
                times.Add(GetRelativeTimeSpan(imageDocument, i, baseTime));
            }
            return times;
        }
        /// <summary>
        /// Converts to a fractional value in the requested unit, e.g. 90 seconds as Minute gives
        /// 1.5. A unit not listed returns 0.
        /// </summary>
        public static double ConverTimeSpan(TimeSpan timeSpan, TimeUnit timeUnit)
        {
            switch (timeUnit)
            {
                case TimeUnit.ms:
                    return timeSpan.TotalMilliseconds;

                case TimeUnit.s:
                    return timeSpan.TotalSeconds;

                case TimeUnit.min:
                    return timeSpan.TotalMinutes;

                case TimeUnit.h:
                    return timeSpan.TotalHours;

                case TimeUnit.days:
                    return timeSpan.TotalDays;
            }
            return 0;
        }
        /// <summary>
        /// Inverse of ConverTimeSpan. An unlisted unit is treated as milliseconds, and any
        /// exception from the TimeSpan factory, such as for NaN or out-of-range values, yields a
        /// zero span.
        /// </summary>
        public static TimeSpan ConvertToTimeSpan(double timeValue, TimeUnit timeUnit)
        {
            TimeSpan timeSpan = TimeSpan.MinValue;
            try
            {
                switch (timeUnit)
                {
                    case TimeUnit.ms:
                        timeSpan = TimeSpan.FromMilliseconds(timeValue);
                        break;

                    case TimeUnit.s:
                        timeSpan = TimeSpan.FromSeconds(timeValue);
                        break;

                    case TimeUnit.min:
                        timeSpan = TimeSpan.FromMinutes(timeValue);
                        break;

                    case TimeUnit.h:
                        timeSpan = TimeSpan.FromHours(timeValue);
                        break;

                    case TimeUnit.days:
                        timeSpan = TimeSpan.FromDays(timeValue);
                        break;
                    default:
                        timeSpan = TimeSpan.FromMilliseconds(timeValue);
                        break;
                }
            }
            catch(Exception)
            {
                timeSpan = TimeSpan.FromMilliseconds(0);
            }

            return timeSpan;
        }

        /// <summary>
        /// Clears the output list first, then fills it with one boxed double per span in the same
        /// order.
        /// </summary>
        public static void ConvertTimeSpan(List<TimeSpan> timeSpans, TimeUnit newTimeUnit, IList<object> timeValues)
        {
            if (timeSpans == null || timeValues == null) return;

            timeValues.Clear();

            foreach (var timeSpan in timeSpans)
            {
                timeValues.Add(ConverTimeSpan(timeSpan, newTimeUnit));
            }
        }

        /// <summary>
        /// Removes every element sharing the UniqueName from all layers of the node. The removal
        /// loops over a copied array because the live collection is changed during the loop.
        /// </summary>
        public static void RemoveSameNameElement(GraphicElement element, ImageMetadataNode imageMetadataNode)
        {
            if (element == null || imageMetadataNode == null || !imageMetadataNode.HasLayers) return;

            foreach (var layer in imageMetadataNode.Layers)
            {
                var elementsCopy = new GraphicElement[layer.Elements.Count];
                layer.Elements.CopyTo(elementsCopy, 0);
                // Collection change events are held back while removing and released afterwards,
                // so listeners see the batch as one change rather than one per element.
                layer.Elements.FreezeEvents(true);

                foreach (var gel in elementsCopy.Where(gel => string.Equals(element.UniqueName, gel.UniqueName)))
                {
                    layer.Elements.Remove(gel);
                }

                layer.Elements.FreezeEvents(false);
            }
        }

        /// <summary>
        /// First element with the same name across the node's layers, in layer order; null when
        /// none matches.
        /// </summary>
        public static GraphicElement FindSameNameElement(GraphicElement element, ImageMetadataNode imageMetadataNode)
        {
            if (element == null || imageMetadataNode == null || !imageMetadataNode.HasLayers) return null;

            var gel = imageMetadataNode.Layers.SelectMany(layer => layer.Elements).FirstOrDefault(delegate (GraphicElement gelement)
                                                                            {
                                                                               return string.Equals(element.UniqueName, gelement.UniqueName);
                                                                            });
            return gel;
        }

        /// <summary>
        /// Gathers every same-named element across all nodes and layers, including the passed
        /// element itself if it sits in one of them.
        /// </summary>
        public static List<GraphicElement> FindSameNameElements(GraphicElement element, ImageMetadataNodeCollection imageMetadataNodes)
        {
            if (element == null || imageMetadataNodes == null) return null;

            var result = new List<GraphicElement>();

            foreach (var node in imageMetadataNodes)
            {
                if (node.HasLayers)
                {
                    foreach (var layer in node.Layers)
                    {
                        foreach (var gel in layer.Elements)
                        {
                            if (string.Equals(element.UniqueName, gel.UniqueName))
                                result.Add(gel);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Existence check across all nodes; stops at the first node holding a same-named element.
        /// </summary>
        public static bool FindSameNameElement(GraphicElement element, ImageMetadataNodeCollection imageMetadataNodes)
        {
            if (element == null || imageMetadataNodes == null) return false;

            foreach (var node in imageMetadataNodes)
            {
                if (node.HasLayers)
                {
                    var contain = node.Layers.SelectMany(layer => layer.Elements).Any(delegate (GraphicElement gel)
                                                                                      {
                                                                                         return string.Equals(gel.UniqueName, element.UniqueName);
                                                                                      });
                    if (contain) return true;
                }
            }

            return false;
        }

        public static string GetRoiDisplayNameFromId(int displayId)
        {
            // Display id 3 becomes "R3".
            return "R" + displayId.ToString();
        }

        /// <summary>
        /// Returns true only when cancellation is pending, so callers can stop their loop. Progress
        /// is reported every reportInterval items, with 0 treated as 1. With current 20, total 50
        /// and interval 10, it reports 40. A total of 0 reports 100.
        /// </summary>
        public static bool ReportProgress(BackgroundWorker worker, int currentCount, int totalCount, int reportInterval)
        {
            if (worker == null) return false;

            if (worker.CancellationPending) return true;

            if (worker.WorkerReportsProgress)
            {
                var interval = (reportInterval == 0) ? 1 : reportInterval;
                if (currentCount % interval == 0)
                {
                    double progressPercentage = 1;
                    if (totalCount != 0)
                    {
                        progressPercentage = (currentCount / (double)totalCount);
                    }

                    worker.ReportProgress((int)(progressPercentage * 100));
                 }
            }

            return false;
        }
        /// <summary>
        /// With a non-empty reference list, keeps only regions whose names appear among the
        /// references and are not invalid; an empty or null reference list falls back to removing
        /// invalid names only. For example, with references {A, B}, invalid {B} and regions A, B,
        /// C, only A stays.
        /// </summary>
        public static void RemoveInvalidRois(IList<string> invalidRois, IList<GraphicElement> referenceRois, IList<GraphicElement> rois)
        {
            if (rois == null || invalidRois == null) return;

            if (referenceRois == null || referenceRois.Count < 1)
            {
                RemoveInvalidRois(invalidRois, rois);
            }
            else
            {
                var uniqNames = new List<string>();
                foreach (var gel in referenceRois)
                {
                    uniqNames.Add(gel.UniqueName);
                }

                // The loop runs over a copy because regions are removed from the caller's list
                // during it.
                var arr = new GraphicElement[rois.Count];
                rois.CopyTo(arr, 0);

                foreach (var gel in arr)
                {
                    if(!uniqNames.Contains(gel.UniqueName) || invalidRois.Contains(gel.UniqueName))
                    {
                        rois.Remove(gel);
                    }
                }
            }
        }

        /// <summary>
        /// Removes, in place, every region whose UniqueName is in the invalid list.
        /// </summary>
        public static void RemoveInvalidRois(IList<string> invalidRois, IList<GraphicElement> rois)
        {
            if (rois == null || invalidRois == null) return;

            var arr = new GraphicElement[rois.Count];
            rois.CopyTo(arr, 0);

            foreach (var gel in arr)
            {
                if(invalidRois.Contains(gel.UniqueName))
                {
                    rois.Remove(gel);
                }
            }
        }

        /// <summary>
        /// String version of the removal. IList.Remove drops only the first equal entry per loop
        /// step, but duplicate names are visited once each, so all of them go.
        /// </summary>
        public static void RemoveInvalidRois(IList<string> invalidRois, IList<string> rois)
        {
            if (rois == null || invalidRois == null) return;

            var arr = new string[rois.Count];
            rois.CopyTo(arr, 0);

            foreach (var roi in arr)
            {
                if(invalidRois.Contains(roi))
                {
                    rois.Remove(roi);
                }
            }
        }

        /// <summary>
        /// Removes the invalid regions from the layers of the metadata itself, changing the
        /// document. An empty invalid list returns at once.
        /// </summary>
        public static void RemoveInvalidRois(IList<string> invalidRois, ImageMetadataNodeCollection metadataNodes)
        {
            if (metadataNodes == null || invalidRois == null || invalidRois.Count < 1) return;

            foreach (var node in metadataNodes)
            {
                if (node.HasLayers)
                {
                    foreach (var layer in node.Layers)
                    {
                        if (!layer.IsEmpty)
                        {
                            //遍历时不能修改，所以需要再添加一层数组
                            var arr = new GraphicElement[layer.Elements.Count];
                            layer.Elements.CopyTo(arr, 0);

                            foreach (var element in arr)
                            {
                                if (invalidRois.Contains(element.UniqueName))
                                {
                                    layer.Elements.Remove(element);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up a localized string under "S_" plus the channel's display name, with the raw
        /// name as fallback. An out-of-range channel or missing display settings gives an empty
        /// string.
        /// </summary>
        public static string GetLocalizedChannelName(ImageDocument imageDocument, int channelId)
        {
            if (imageDocument != null && imageDocument.Metadata.HasDisplaySetting 
                && channelId >= 0 && imageDocument.Metadata.DisplaySetting.Channels.Count > channelId)
            {
                return Localizer.Instance.GetString("S_"+ imageDocument.Metadata.DisplaySetting.Channels[channelId].Name,
                    imageDocument.Metadata.DisplaySetting.Channels[channelId].Name);
            }
            return string.Empty;
        }

        /// <summary>
        /// Channel 2 with region name "abc" gives "Channel_2_abc".
        /// </summary>
        public static string GetChannelRoiKey(int channelId, string roiUniqueName)
        {
            return "Channel_"+channelId +"_"+ roiUniqueName;
        }

        /// <summary>
        /// Does nothing when a column with that name exists, so caption and unit are not updated.
        /// The unit is set through TableConfigView by column name, which requires that view to list
        /// the column right after it is added.
        /// </summary>
        public static void AddTableColumn(TableDocument tableDocument, string columnName, string columnCaption, Type columnDataType, string columnUnit)
        {
            if (tableDocument != null && !tableDocument.Columns.Contains(columnName))
            {
                var column = tableDocument.Columns.Add(columnName, columnDataType);
                column.Caption = columnCaption;
                tableDocument.TableConfigView.Columns[columnName].ColumnUnit = columnUnit;
            }
        }

        /// <summary>
        /// Returns the value to subtract for background at one channel, feature and time point,
        /// depending on the correction mode. Only Constant and LocalRoi return non-zero values.
        /// </summary>
        public static double GetCurrentBackgroundValue(PhysiologyCorrectionMode backgroundCorrectionMode, ChannelRoisMeasurementsStorage timeSeriesMeasurementsStorage, 
                                                       int channelId, string featureName, int currentTimePoint, IList<string> backgroundElementsNames,
                                                       double constantBackgroundValue)
        {
            switch (backgroundCorrectionMode)
            {
                case PhysiologyCorrectionMode.None:
                    return 0;

                case PhysiologyCorrectionMode.Camera:
                case PhysiologyCorrectionMode.Series:
                    return 0; // now camera and series correction is handled in analyzing process by tools.

                case PhysiologyCorrectionMode.Constant:
                    return constantBackgroundValue;

                // LocalRoi averages the stored values of the background regions and skips missing
                // ones: values 100, missing and 120 give 110. When no value is found, the break
                // leads to the final return of 0.
                case PhysiologyCorrectionMode.LocalRoi:
                    if (timeSeriesMeasurementsStorage == null || backgroundElementsNames == null || backgroundElementsNames.Count < 1) return 0;

                    double sumBgValue = 0;
                    int validCount = 0;
                    foreach (var bgROI in backgroundElementsNames)
                    {
                        var value = timeSeriesMeasurementsStorage.GetMeasurementValue(channelId, bgROI, featureName, currentTimePoint);
                        if (value != null)
                        {
                            sumBgValue += (double)value;
                            validCount++;
                        }
                    }
                    if (validCount != 0)
                    {
                        return sumBgValue / validCount;
                    }
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Applies the same feature list to each region in turn; null regions in the list are
        /// skipped by the single-region overload.
        /// </summary>
        public static void SetMeasurementFeatures(IList<GraphicElement> rois, IList<string> featureNames)
        {
            if (rois == null || featureNames == null || featureNames.Count < 1) return;

            foreach (var roi in rois)
            {
                SetMeasurementFeatures(roi, featureNames);
            }
        }

        /// <summary>
        /// Selects the features on the region, then turns off display for every selected feature,
        /// including any that were selected before this call.
        /// </summary>
        public static void SetMeasurementFeatures(GraphicElement roi, IList<string> featureNames)
        {
            if (roi == null || featureNames == null || featureNames.Count < 1) return;

            FeatureSelectionManager.SelectFeatures(roi, featureNames);
            if (roi.Metadata.ElementInfo != null && roi.Metadata.ElementInfo.SelectedFeatures != null)
            {
                foreach (FeatureItem item in roi.Metadata.ElementInfo.SelectedFeatures)
                {
                    item.IsDisplayEnabled = false;
                }
            }
        }

        /// <summary>
        /// Clones each subblock's bounds in the document's subblock order; CreateImageAccessor
        /// depends on that order because it uses the same index into SubBlocks.
        /// </summary>
        public static List<SubsetBounds> GetImageSubBlocksBounds(ImageDocument imageDocument)
        {
            if (imageDocument == null) return null;

            var subBlocks = imageDocument.SubBlocks;
            var subblockCount = subBlocks.Count;
            var subblockBounds = new List<SubsetBounds>();
            for (var j = 0; j < subblockCount; j++)
            {
                subblockBounds.Add(imageDocument.SubBlocks[j].Bounds.Clone());
            }
            return subblockBounds;
        }

        /// <summary>
        /// Accessor over the whole document narrowed to one channel when the document has a channel
        /// dimension; otherwise the full bounds are used.
        /// </summary>
        public static ImageAccessor CreateImageAccessor(ImageDocument imageDocument, int currentChannelId)
        {
            if (imageDocument == null) return null;

            var bounds = imageDocument.Bounds.Clone();
            if (bounds.GetValid(ImageDimension.C))
            {
                bounds.SetStart(ImageDimension.C, currentChannelId);
                bounds.SetSize(ImageDimension.C, 1);
            }
            return imageDocument.CreateAccessor(bounds);
        }

        /// <summary>
        /// Narrows the subset to one channel and one time point, then opens an accessor on the
        /// first subblock whose bounds intersect it. The accessor covers that subblock's full
        /// bounds, not the narrowed ones. Returns null when nothing intersects.
        /// </summary>
        public static ImageAccessor CreateImageAccessor(ImageDocument imageDocument, int currentChannelId, int currentTimePoint, List<SubsetBounds> imageSubblocksBounds, SubsetBounds currentSubsetBounds)
        {
            var bounds = currentSubsetBounds.Clone();
            if (bounds.GetValid(ImageDimension.C))
            {
                bounds.SetStart(ImageDimension.C, currentChannelId);
                bounds.SetSize(ImageDimension.C, 1);
            }

            if (bounds.GetValid(ImageDimension.T))
            {
                bounds.SetStart(ImageDimension.T, currentTimePoint);
                bounds.SetSize(ImageDimension.T, 1);
            }

            ImageSubBlock subBlock = null;
            int count;
            for (count = 0; count < imageSubblocksBounds.Count; count++)
            {
                // The bounds list and the document's SubBlocks are read with the same index; the
                // count check skips indices the document no longer has.
                if (bounds.IntersectsWith(imageSubblocksBounds[count]) && imageDocument.SubBlocks.Count > count)
                {
                    subBlock = imageDocument.SubBlocks[count];
                    break;
                }
            }
            if (subBlock == null)
            {
                return null;
            }

            return imageDocument.CreateAccessor(subBlock.Bounds);
        }

        /// <summary>
        /// Keeps the first region for each UniqueName in input order and drops later regions with
        /// the same name, whether they are the same object or clones.
        /// </summary>
        public static List<GraphicElement> GroupRoisInUniqueName(IList<GraphicElement> rois)
        {
            if (rois == null) return null;

            var groupRois = new List<GraphicElement>();
            foreach (var roi in rois)
            {
                //Assume that the clone roi has the same uniquename as the origin roi for the roi-based measurement
                if (!groupRois.Contains(roi))
                {
                    var foundRoi = groupRois.Any(gel => string.Equals(gel.UniqueName, roi.UniqueName));
                   if (!foundRoi)
                    {
                        groupRois.Add(roi);
                    }
                }
            }

            return groupRois;
        }

        /// <summary>
        /// Always builds a new timer, stores the tag, attaches the handler and starts it at once.
        /// Whatever the variable held before is replaced, and this method does not stop it.
        /// </summary>
        public static void SetTimer(ref System.Windows.Threading.DispatcherTimer timer, double secondInterval, System.EventHandler tickEventHandler, object args)
        {
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(secondInterval);
            timer.Tag = args;
            timer.Tick += tickEventHandler;
            timer.Start();
        }

        /// <summary>
        /// Returns 0 for a null document or fewer than two time points. Otherwise the span from
        /// time point 0 to the last time point, in the requested unit, is divided by the number of
        /// intervals, one less than the time point count.
        /// </summary>
        public static double GetAverageTimeInterval(ImageDocument imageDocument, TimeUnit timeUnit)
        {
            if (imageDocument == null || imageDocument.Bounds.SizeT < 2) return 0;

            var lastTimeSpan = GetRelativeTimeSpan(imageDocument, imageDocument.Bounds.StartT + imageDocument.Bounds.SizeT - 1, GetBaseTime(imageDocument));
            var everageTimeValue = ConverTimeSpan(lastTimeSpan, timeUnit);

            return everageTimeValue/(imageDocument.Bounds.SizeT - 1);
        }

        /// <summary>
        /// Same as the other SetTimer overload with the parameters in a different order; it too
        /// starts the timer immediately.
        /// </summary>
        public static void SetTimer(ref DispatcherTimer timer, object tag, double secondInterval, EventHandler tickEventHandler)
        {
            timer = new DispatcherTimer();
            timer.Tag = tag;
            timer.Interval = TimeSpan.FromSeconds(secondInterval);
            timer.Tick += tickEventHandler;
            timer.Start();
        }
        #endregion
    }
}
